/*
 * Gives the converter builders a service context rooted at a Styles object.
 */
using System;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml;

public partial class ConverterBuilders
{
	private static XamlIlContext.Context<Styles> CreateContext(IServiceProvider serviceProvider) => new(serviceProvider);
}
