namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies how a gallery item is laid out among its neighbours.
/// </summary>
public enum BarGalleryItemLayoutBehavior
{
	/// <summary>A stand-alone item.</summary>
	Default,

	/// <summary>An item that looks like a menu item.</summary>
	MenuItem,

	/// <summary>The first item of a group of joined items.</summary>
	GroupStart,

	/// <summary>An inner item of a group of joined items.</summary>
	GroupInner,

	/// <summary>The last item of a group of joined items.</summary>
	GroupEnd,
}
