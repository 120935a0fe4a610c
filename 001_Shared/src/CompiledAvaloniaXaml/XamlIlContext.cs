using System;

namespace CompiledAvaloniaXaml;

/// <summary>
/// Holds the service context of the decompiled XAML builders (Avalonia's own copy is internal to Avalonia).
/// </summary>
internal static class XamlIlContext
{
	/// <summary>
	/// The service context of a builder whose XAML root is a <typeparamref name="TTarget"/>; it passes service requests to the parent provider.
	/// </summary>
	internal sealed class Context<TTarget>(IServiceProvider? parentServices) : IServiceProvider
	{
		/// <summary>
		/// Gets or sets the object that a builder is creating.
		/// </summary>
		public object? IntermediateRoot { get; set; }

		/// <inheritdoc/>
		public object? GetService(Type serviceType) => parentServices?.GetService(serviceType);
	}
}
