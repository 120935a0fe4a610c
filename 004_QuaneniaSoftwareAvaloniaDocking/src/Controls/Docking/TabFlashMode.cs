namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Specifies whether an <see cref="AdvancedTabItem"/> flashes in its <see cref="AdvancedTabItem.FlashColor"/> to draw attention.
/// </summary>
public enum TabFlashMode
{
	/// <summary>The tab does not flash.</summary>
	None,

	/// <summary>The tab flashes until the mode is reset.</summary>
	Flash,
}
