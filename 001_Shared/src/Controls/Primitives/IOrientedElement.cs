using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents an element that lays out along an orientation.
/// </summary>
public interface IOrientedElement
{
	/// <summary>
	/// Gets the orientation of the element.
	/// </summary>
	Orientation Orientation { get; }
}
