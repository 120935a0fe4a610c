using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Styling;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Mvvm;

namespace QuaneniaSoftware.UI.Avalonia.Themes.Bars.Mvvm
{
	/// <summary>
	/// Implements the resources for MVVM-integration for the Bars UI library.
	/// </summary>
	public partial class BarsMvvmResources : Styles
	{
		/// <summary>
		/// Creates the data template that displays a <see cref="BarGalleryViewModel"/>.
		/// </summary>
		/// <returns>The data template.</returns>
		private DataTemplate CreateBarGalleryViewModelTemplate()
		{
			// Each realization of the template runs the factory again, giving a new gallery
			// control with its own NameScope. Names are therefore never shared between gallery
			// instances.
			return new DataTemplate
			{
				DataType = typeof(BarGalleryViewModel),
				Content = new Func<IServiceProvider, object>(serviceProvider =>
				{
					var nameScope = new NameScope();
					var control = CreateBarGalleryViewModelContent(serviceProvider);
					return new TemplateResult<Control>(control, nameScope);
				})
			};
		}
	}
}
