using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CompiledAvaloniaXaml;

/// <summary>The service context of this assembly's compiled XAML builders (parents, target property, name scope).</summary>
internal static class XamlIlContext
{
	/// <summary>The context of a builder run.</summary>
	internal sealed class Context<TTarget>(IServiceProvider? parentServices) : IServiceProvider, IProvideValueTarget
	{
		private readonly Stack<object> parents = new();

		/// <summary>The object being built.</summary>
		public object? IntermediateRoot { get; set; }

		/// <summary>The property whose value is provided.</summary>
		public object? ProvideTargetProperty { get; set; }

		/// <summary>The name scope of the template being built.</summary>
		public INameScope AvaloniaNameScope => parentServices?.GetService(typeof(INameScope)) as INameScope ?? (this.nameScope ??= new NameScope());

		private INameScope? nameScope;

		/// <summary>Pushes the parent object.</summary>
		public void PushParent(object parent) => this.parents.Push(parent);

		/// <summary>Pops the parent object.</summary>
		public void PopParent() => this.parents.Pop();

		/// <inheritdoc />
		object IProvideValueTarget.TargetObject => this.parents.Count != 0 ? this.parents.Peek() : this.IntermediateRoot!;

		/// <inheritdoc />
		object IProvideValueTarget.TargetProperty => this.ProvideTargetProperty!;

		/// <inheritdoc />
		public object? GetService(Type serviceType)
			=> serviceType == typeof(IProvideValueTarget) ? this : serviceType == typeof(INameScope) ? this.AvaloniaNameScope : parentServices?.GetService(serviceType);
	}
}
