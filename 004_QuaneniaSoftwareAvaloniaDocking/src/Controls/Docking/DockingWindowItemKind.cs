namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>The kind of a docking window.</summary>
public enum DockingWindowItemKind
{
	/// <summary>A tool window.</summary>
	Tool,
	/// <summary>A document window.</summary>
	Document,
}
