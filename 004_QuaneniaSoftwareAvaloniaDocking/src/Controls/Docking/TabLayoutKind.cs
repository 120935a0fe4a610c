namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Specifies how a tab is laid out within an <see cref="AdvancedTabControl"/>: pinned tabs come first, preview tabs last.
/// </summary>
public enum TabLayoutKind
{
	/// <summary>A normal tab.</summary>
	Normal,

	/// <summary>A pinned tab, placed before the normal tabs.</summary>
	Pinned,

	/// <summary>A preview tab, placed after the normal tabs and drawn with the preview brushes.</summary>
	Preview,
}
