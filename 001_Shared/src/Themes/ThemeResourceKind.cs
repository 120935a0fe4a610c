namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Specifies a theme resource; <see cref="ThemeResourceKindExtensions.ToResourceKey"/> gives its resource key.
/// </summary>
public enum ThemeResourceKind
{
	/// <summary>The thickness (<see cref="double"/>) of a scroll bar.</summary>
	ScrollBarThickness,

	/// <summary>The same as <see cref="ScrollBarThickness"/>.</summary>
	ScrollBarSize = ScrollBarThickness,

	/// <summary>The brush of a disabled bar item.</summary>
	BarItemBrushDisabled,

	/// <summary>Whether the overlay of a bar menu flyout passes the dismissing pointer event through (<see cref="bool"/>).</summary>
	BarMenuFlyoutOverlayDismissEventPassThrough,
}
