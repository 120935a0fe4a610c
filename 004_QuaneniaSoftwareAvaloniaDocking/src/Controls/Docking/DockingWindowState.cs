namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>The state of a docking window.</summary>
public enum DockingWindowState
{
	/// <summary>Docked in a tool container.</summary>
	Docked,
	/// <summary>A document in an MDI host.</summary>
	Document,
	/// <summary>Auto-hidden on a dock host edge.</summary>
	AutoHide,
}
