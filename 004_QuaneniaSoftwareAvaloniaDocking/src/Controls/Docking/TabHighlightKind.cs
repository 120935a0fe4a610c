namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Specifies which set of brushes an <see cref="AdvancedTabItem"/> draws with.
/// </summary>
public enum TabHighlightKind
{
	/// <summary>Not highlighted.</summary>
	None,

	/// <summary>Selected in an active tab control.</summary>
	ActiveSelected,

	/// <summary>Selected in an inactive tab control.</summary>
	InactiveSelected,

	/// <summary>Pointed over.</summary>
	PointerOver,

	/// <summary>A preview tab that is not highlighted otherwise.</summary>
	Preview,

	/// <summary>A preview tab selected in an active tab control.</summary>
	PreviewActiveSelected,

	/// <summary>A preview tab that is pointed over.</summary>
	PreviewPointerOver,
}
