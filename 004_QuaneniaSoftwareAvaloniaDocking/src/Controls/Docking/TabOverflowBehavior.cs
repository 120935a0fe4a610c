namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Specifies how tabs overflow when an <see cref="AdvancedTabControl"/> is not large enough to display them all.
/// </summary>
public enum TabOverflowBehavior
{
	/// <summary>Tabs shrink down to the minimum tab extent.</summary>
	Shrink,

	/// <summary>Tabs shrink, and a menu button lists all tabs.</summary>
	ShrinkWithMenu,

	/// <summary>Tabs scroll with scroll buttons.</summary>
	Scroll,

	/// <summary>Tabs scroll with scroll buttons, and a menu button lists all tabs.</summary>
	ScrollWithMenu,

	/// <summary>Tabs are cut off, and a menu button lists all tabs.</summary>
	Menu,
}
