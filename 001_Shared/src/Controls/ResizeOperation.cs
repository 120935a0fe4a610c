namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the kind of a window move or resize operation.
/// </summary>
public enum ResizeOperation
{
	/// <summary>No operation.</summary>
	None,

	/// <summary>Resizes from the left edge.</summary>
	Left,

	/// <summary>Resizes from the top edge.</summary>
	Top,

	/// <summary>Resizes from the right edge.</summary>
	Right,

	/// <summary>Resizes from the bottom edge.</summary>
	Bottom,

	/// <summary>Resizes from the top-left corner.</summary>
	TopLeft,

	/// <summary>Resizes from the top-right corner.</summary>
	TopRight,

	/// <summary>Resizes from the bottom-left corner.</summary>
	BottomLeft,

	/// <summary>Resizes from the bottom-right corner.</summary>
	BottomRight,

	/// <summary>Moves the window.</summary>
	Move,

	/// <summary>Same as <see cref="Left"/>.</summary>
	ResizeLeft = Left,

	/// <summary>Same as <see cref="Top"/>.</summary>
	ResizeTop = Top,

	/// <summary>Same as <see cref="Right"/>.</summary>
	ResizeRight = Right,

	/// <summary>Same as <see cref="Bottom"/>.</summary>
	ResizeBottom = Bottom,

	/// <summary>Same as <see cref="TopLeft"/>.</summary>
	ResizeTopLeft = TopLeft,

	/// <summary>Same as <see cref="TopRight"/>.</summary>
	ResizeTopRight = TopRight,

	/// <summary>Same as <see cref="BottomLeft"/>.</summary>
	ResizeBottomLeft = BottomLeft,

	/// <summary>Same as <see cref="BottomRight"/>.</summary>
	ResizeBottomRight = BottomRight,
}
