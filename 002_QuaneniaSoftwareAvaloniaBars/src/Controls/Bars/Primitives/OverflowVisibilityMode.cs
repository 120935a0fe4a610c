namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Specifies when a child of an overflowing inline panel is visible.
/// </summary>
public enum OverflowVisibilityMode
{
	/// <summary>Always visible.</summary>
	Default,

	/// <summary>Visible only when the items control is overflowed (e.g. the overflow button).</summary>
	VisibleWhenOverflowed,

	/// <summary>Collapsed when the items control is overflowed.</summary>
	CollapsedWhenOverflowed,

	/// <summary>Never visible.</summary>
	NeverVisible,
}
