namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>Whether the tab strip shows for a single tab.</summary>
public enum SingleTabLayoutBehavior
{
	/// <summary>The tab strip shows.</summary>
	Show,
	/// <summary>The tab strip hides.</summary>
	Hide,
}
