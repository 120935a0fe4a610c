using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents an items control whose items panel moves the items that do not fit into an overflow panel.
/// </summary>
public interface IOverflowingItemsControl
{
	/// <summary>
	/// Gets whether items may overflow.
	/// </summary>
	bool CanOverflow { get; }

	/// <summary>
	/// Gets the panel that hosts the items that fit.
	/// </summary>
	Panel ItemsHostPanel { get; }

	/// <summary>
	/// Gets the panel that hosts the overflowed items, if any.
	/// </summary>
	Panel? OverflowPanel { get; }
}
