namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {
	/// <summary>
	/// Represents the panel within a <see cref="RibbonQuickAccessToolBar"/>.
	/// </summary>
	public class RibbonQuickAccessToolBarPanel : OverflowingItemsControlPanel {
	}
}
