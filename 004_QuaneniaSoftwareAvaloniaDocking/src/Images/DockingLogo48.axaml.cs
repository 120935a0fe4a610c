/*
 * Drawing image whose content is loaded from its paired XAML markup.
 */
namespace QuaneniaSoftware.UI.Avalonia.Images
{
	
	public class DockingLogo48 : global::Avalonia.Media.DrawingImage
	{
		
		public DockingLogo48(global::System.IServiceProvider serviceProvider = null)
		{
			global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(serviceProvider, this);
		}

	}
	
}
