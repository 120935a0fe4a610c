using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Images;

/// <summary>
/// Represents a missing icon for use by an image that did not load, as a <see cref="DrawingImage"/>.
/// </summary>
public class MissingIcon32 : DrawingImage
{
	/// <summary>
	/// Initializes a new instance of the <see cref="MissingIcon32"/> class.
	/// </summary>
	/// <param name="serviceProvider">The <see cref="global::System.IServiceProvider" />.</param>
	public MissingIcon32(global::System.IServiceProvider? serviceProvider = null)
	{
		// Fills this drawing from its paired AXAML file; the optional service provider is passed
		// straight through to the loader.
		AvaloniaXamlLoader.Load(serviceProvider, this);
	}
}
