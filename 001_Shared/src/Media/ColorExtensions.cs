using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Media;

/// <summary>
/// Provides extension methods for <see cref="Color"/> values.
/// </summary>
public static class ColorExtensions
{
	/// <summary>
	/// Converts the colour to a <see cref="UIColor"/>.
	/// </summary>
	public static UIColor ToUIColor(this Color color) => (UIColor)color;
}
