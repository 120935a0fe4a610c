/*
 * Builds an XamlIlContext.Context<Styles> from the given service provider.
 */
using System;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml;

partial class cf
{
	partial class XamlClosure_1
	{
		private static XamlIlContext.Context<Styles> CreateContext(IServiceProvider serviceProvider) => new(serviceProvider);
	}
}
