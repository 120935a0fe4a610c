using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;

namespace CompiledAvaloniaXaml;

/// <summary>The service context of this assembly's compiled XAML builders (root, parents, target property, name scope).</summary>
internal static class XamlIlContext
{
	/// <summary>The context of a builder run; what it does not know it asks of the parent provider.</summary>
	internal sealed class Context<TTarget>(IServiceProvider? parentServices)
		: IServiceProvider, IProvideValueTarget, IRootObjectProvider, IAvaloniaXamlIlParentStackProvider
	{
		private readonly Stack<object> parents = new();

		/// <summary>The root object of the XAML file, or <c>null</c> to take the parent provider's.</summary>
		public TTarget? RootObject { get; set; }

		/// <summary>The object being built.</summary>
		public object? IntermediateRoot { get; set; }

		/// <summary>The property whose value is provided.</summary>
		public object? ProvideTargetProperty { get; set; }

		/// <summary>Pushes the parent object.</summary>
		public void PushParent(object parent) => this.parents.Push(parent);

		/// <summary>Pops the parent object.</summary>
		public void PopParent() => this.parents.Pop();

		private T? Parent<T>() where T : class => parentServices?.GetService(typeof(T)) as T;

		/// <inheritdoc />
		object IProvideValueTarget.TargetObject => this.parents.Count != 0 ? this.parents.Peek() : this.IntermediateRoot!;

		/// <inheritdoc />
		object IProvideValueTarget.TargetProperty => this.ProvideTargetProperty!;

		/// <inheritdoc />
		object IRootObjectProvider.RootObject => (object?)this.RootObject ?? this.Parent<IRootObjectProvider>()?.RootObject!;

		/// <inheritdoc />
		object IRootObjectProvider.IntermediateRootObject => this.IntermediateRoot ?? ((IRootObjectProvider)this).RootObject;

		/// <inheritdoc />
		IEnumerable<object> IAvaloniaXamlIlParentStackProvider.Parents
			=> this.parents.Concat(this.Parent<IAvaloniaXamlIlParentStackProvider>()?.Parents ?? []);

		/// <inheritdoc />
		public object? GetService(Type serviceType)
			=> serviceType == typeof(IProvideValueTarget) || serviceType == typeof(IRootObjectProvider) || serviceType == typeof(IAvaloniaXamlIlParentStackProvider)
				? this
				: parentServices?.GetService(serviceType);
	}
}
