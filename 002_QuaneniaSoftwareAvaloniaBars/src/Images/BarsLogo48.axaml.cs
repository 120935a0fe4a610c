using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Images;

/// <summary>
/// Represents the Quanenia BARS logo at 48 pixels as a <see cref="DrawingImage"/>.
/// </summary>
public class BarsLogo48 : DrawingImage
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BarsLogo48"/> class.
	/// </summary>
	/// <param name="serviceProvider">The <see cref="global::System.IServiceProvider" />.</param>
	public BarsLogo48(global::System.IServiceProvider? serviceProvider = null)
	{
		// Fills this drawing from its paired AXAML file; the service provider may be null when
		// constructed directly in code.
		AvaloniaXamlLoader.Load(serviceProvider, this);
	}
}
