namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {

	using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
	using global::Avalonia.Automation.Peers;

	/// <summary>
	/// Represents the button that appears in the primitives when a <see cref="RibbonGallery"/> is collapsed.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class RibbonGalleryCollapsedButton : BarPopupButton {

		/// <summary>
		/// Creates automation peer for the button.
		/// </summary>
		/// <returns></returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			// A dedicated peer lets automation clients tell the collapsed gallery button apart
			// from a generic popup button.
			return new RibbonGalleryCollapsedButtonAutomationPeer(this);
		}
	}
}
