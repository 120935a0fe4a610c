using System;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml.Templates;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Mvvm;

namespace QuaneniaSoftware.UI.Avalonia.Themes.Bars.Mvvm;

public partial class BarsMvvmResources
{
	/// <summary>
	/// Initializes a new instance: its resources hold one data template per bar view model, keyed by the view model's type.
	/// </summary>
	public BarsMvvmResources()
	{
		var context = CreateContext(null);
		context.RootObject = this;
		context.PushParent(this);
		foreach (var template in new[] {
			(DataTemplate)XamlClosure_1.Build_31(context), (DataTemplate)XamlClosure_1.Build_33(context),
			(DataTemplate)XamlClosure_1.Build_35(context), (DataTemplate)XamlClosure_1.Build_92(context),
			this.CreateBarGalleryViewModelTemplate() })
			this.Resources[template.DataType!] = template;
		context.PopParent();
	}

	/// <summary>Creates the service context of a builder, on top of the given parent services.</summary>
	private static CompiledAvaloniaXaml.XamlIlContext.Context<BarsMvvmResources> CreateContext(IServiceProvider? serviceProvider) => new(serviceProvider);

	/// <summary>Creates the control that displays a <see cref="BarGalleryViewModel"/>: a menu gallery of its items, whose choice goes back to it.</summary>
	private static Control CreateBarGalleryViewModelContent(IServiceProvider serviceProvider) => new BarMenuGallery
	{
		[!ItemsControl.ItemsSourceProperty] = new Binding(nameof(BarGalleryViewModel.Items)),
		[!BarMenuGallery.SelectedItemProperty] = new Binding(nameof(BarGalleryViewModel.SelectedItem), BindingMode.TwoWay),
	};
}
