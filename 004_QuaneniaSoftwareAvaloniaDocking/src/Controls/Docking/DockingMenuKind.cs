namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>The kind of a docking menu.</summary>
public enum DockingMenuKind
{
	/// <summary>The context menu of a tool tab or title bar.</summary>
	ToolWindowContainerTabContextMenu,
	/// <summary>The overflow menu of a tool container's tabs.</summary>
	ToolWindowContainerOverflowMenu,
	/// <summary>The context menu of a document tab.</summary>
	DocumentWindowTabContextMenu,
}
