using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a bar items control (e.g. a toolbar) whose items overflow into a menu when space runs short.
/// </summary>
public interface IOverflowingBarItemsControl : IOverflowingItemsControl, IOrientedElement
{
	/// <summary>
	/// Gets whether some items are overflowed.
	/// </summary>
	bool IsOverflowed { get; }

	/// <summary>
	/// Gets the spacing between items.
	/// </summary>
	double ItemSpacing { get; }
}
