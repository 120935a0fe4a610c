namespace QuaneniaSoftware.UI.Avalonia.Media;

/// <summary>
/// Specifies the colour space in which two colours are mixed.
/// </summary>
public enum ColorInterpolationMode
{
	/// <summary>Hue, saturation and lightness are mixed; the hue goes the short way round.</summary>
	Hsl,
}
