namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>What a double-click on a floating title bar does.</summary>
public enum FloatingWindowTitleBarDoubleClickMode
{
	/// <summary>Toggles between maximized and normal.</summary>
	ToggleMaximize,
	/// <summary>Docks the windows back.</summary>
	Dock,
	/// <summary>Nothing.</summary>
	None,
}
