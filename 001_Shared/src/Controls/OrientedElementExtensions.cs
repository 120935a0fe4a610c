using Avalonia;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides extension methods that work in the primary (along the orientation) and secondary (across it) axes of an <see cref="IOrientedElement"/>.
/// </summary>
public static class OrientedElementExtensions
{
	/// <summary>
	/// Creates a rectangle from primary and secondary axis values.
	/// </summary>
	public static Rect CreateRect(this IOrientedElement element, double primaryOffset, double secondaryOffset, double primaryLength, double secondaryLength)
		=> element.Orientation == Orientation.Horizontal
			? new Rect(primaryOffset, secondaryOffset, primaryLength, secondaryLength)
			: new Rect(secondaryOffset, primaryOffset, secondaryLength, primaryLength);

	/// <summary>
	/// Creates a size from primary and secondary axis lengths.
	/// </summary>
	public static Size CreateSize(this IOrientedElement element, double primary, double secondary)
		=> element.Orientation == Orientation.Horizontal ? new Size(primary, secondary) : new Size(secondary, primary);

	/// <summary>
	/// Gets the length of a size across the orientation (secondary axis).
	/// </summary>
	public static double GetSizeAscent(this IOrientedElement element, Size size)
		=> element.Orientation == Orientation.Horizontal ? size.Height : size.Width;

	/// <summary>
	/// Gets the length of a size along the orientation (primary axis).
	/// </summary>
	public static double GetSizeExtent(this IOrientedElement element, Size size)
		=> element.Orientation == Orientation.Horizontal ? size.Width : size.Height;

	/// <summary>
	/// Gets the length of a rectangle's size along the orientation (primary axis).
	/// </summary>
	public static double GetSizeExtent(this IOrientedElement element, Rect rect)
		=> element.GetSizeExtent(rect.Size);
}
