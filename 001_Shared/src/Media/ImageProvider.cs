using Avalonia;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Media;

/// <summary>
/// Provides the images that controls show, e.g. the status icons of info bars and prompts.
/// </summary>
public class ImageProvider
{
	/// <summary>
	/// Identifies the <c>CanAdapt</c> attached property, which tells whether an image may be adapted to the theme (e.g. recoloured); <see langword="true"/> by default.
	/// </summary>
	public static readonly AttachedProperty<bool> CanAdaptProperty =
		AvaloniaProperty.RegisterAttached<ImageProvider, AvaloniaObject, bool>("CanAdapt", true);

	/// <summary>
	/// Gets the default instance.
	/// </summary>
	public static ImageProvider Default { get; } = new();

	/// <summary>
	/// Gets the value of the <see cref="CanAdaptProperty"/> attached property.
	/// </summary>
	public static bool GetCanAdapt(AvaloniaObject obj) => obj.GetValue(CanAdaptProperty);

	/// <summary>
	/// Sets the value of the <see cref="CanAdaptProperty"/> attached property.
	/// </summary>
	public static void SetCanAdapt(AvaloniaObject obj, bool value) => obj.SetValue(CanAdaptProperty, value);

	/// <summary>
	/// Gets the image with the specified resource key: the application resource of that key if it is an image, otherwise the built-in image.
	/// </summary>
	/// <param name="key">The resource key, e.g. <c>QuaneniaSharedImageSourceWarning</c>.</param>
	/// <returns>The image, or <see langword="null"/> if none is known by that key.</returns>
	public IImage? GetImageSource(string key)
	{
		var app = Application.Current;
		if (app is not null && app.TryGetResource(key, app.ActualThemeVariant, out var resource) && resource is IImage image)
			return image;

		// Built-in icons in a 16x16 box: a coloured circle with a white glyph (stroked, plus an optional dot)
		return key switch
		{
			"QuaneniaSharedImageSourceInformation" or "QuaneniaSharedImageSourceInfoBarInformation" => CreateStatusIcon(0xFF0078D4, "M8,7 V12", new Point(8, 4.5)),
			"QuaneniaSharedImageSourceInfoBarSuccess" => CreateStatusIcon(0xFF107C10, "M4.5,8.5 L7,11 L11.5,5.5", null),
			"QuaneniaSharedImageSourceWarning" or "QuaneniaSharedImageSourceInfoBarWarning" => CreateStatusIcon(0xFFF7630C, "M8,4 V9", new Point(8, 11.75)),
			"QuaneniaSharedImageSourceError" or "QuaneniaSharedImageSourceInfoBarError" => CreateStatusIcon(0xFFC42B1C, "M5.5,5.5 L10.5,10.5 M10.5,5.5 L5.5,10.5", null),
			"QuaneniaSharedImageSourceQuestion" => CreateStatusIcon(0xFF0078D4, "M6,6.25 A2,2 0 1 1 9,8 C8.3,8.4 8,8.8 8,9.5", new Point(8, 11.75)),
			_ => null,
		};
	}

	private static DrawingImage CreateStatusIcon(uint color, string glyph, Point? dot)
	{
		var drawing = new DrawingGroup();
		drawing.Children.Add(new GeometryDrawing { Brush = new SolidColorBrush(color), Geometry = new EllipseGeometry(new Rect(0, 0, 16, 16)) });
		drawing.Children.Add(new GeometryDrawing { Pen = new Pen(Brushes.White, 1.75, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round), Geometry = Geometry.Parse(glyph) });
		if (dot is { } center)
			drawing.Children.Add(new GeometryDrawing { Brush = Brushes.White, Geometry = new EllipseGeometry { Center = center, RadiusX = 1.1, RadiusY = 1.1 } });
		return new DrawingImage(drawing);
	}
}
