namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies the kind of bar menu that is opening.
/// </summary>
public enum BarMenuKind
{
	/// <summary>The context menu of a control.</summary>
	ControlContextMenu,

	/// <summary>The submenu of a menu item.</summary>
	MenuItemSubmenu,

	/// <summary>The menu of a popup button.</summary>
	PopupButtonMenu,

	/// <summary>The context menu of a recent document item.</summary>
	RecentDocumentItemContextMenu,

	/// <summary>The menu of a ribbon group overflow button.</summary>
	RibbonGroupOverflowButtonMenu,

	/// <summary>The menu of the ribbon options button.</summary>
	RibbonOptionsButtonMenu,

	/// <summary>The menu of the quick access toolbar customize button.</summary>
	RibbonQuickAccessToolBarCustomizeButtonMenu,

	/// <summary>The menu of a ribbon tab item overflow button.</summary>
	RibbonTabItemOverflowButtonMenu,
}
