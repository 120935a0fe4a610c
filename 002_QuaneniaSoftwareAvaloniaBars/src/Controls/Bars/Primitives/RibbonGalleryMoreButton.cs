namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {

	using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

	using global::Avalonia;
	using global::Avalonia.Automation.Peers;
	using global::Avalonia.Controls;
	using global::Avalonia.Controls.Primitives.PopupPositioning;

	/// <summary>
	/// Represents the button that appears at the bottom of a gallery to display items that have been scrolled out of view.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class RibbonGalleryMoreButton : BarPopupButtonBase {

		/// <summary>
		/// Performs static initialization for the class.
		/// </summary>
		static RibbonGalleryMoreButton() {
			ScreenTipService.ConfigureScreenTipProperties<RibbonGalleryMoreButton>();
		}

		/// <summary>
		/// Gets the current gallery.
		/// </summary>
		private RibbonGallery? CurrentGallery => this.TemplatedParent as RibbonGallery;

		/// <summary>
		/// Returns the expanded element if it is shown; otherwise returns the default element.
		/// </summary>
		private Control? DefaultOrExpandedElement => this.CurrentGallery?.ExpandedElement ?? this.CurrentGallery;

		/// <summary>
		/// Creates automation peer for the button.
		/// </summary>
		/// <returns></returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new RibbonGalleryMoreButtonAutomationPeer(this);
		}

		/// <summary>
		/// Updates the current popup placement.
		/// </summary>
		protected override void UpdatePopupPlacement() {
			var target = this.DefaultOrExpandedElement;
			var popup = this.Popup;
			if (target != null && popup != null) {
				// Offsets are reset to zero each time so an offset set by an earlier call does not
				// remain when no ShadowChrome is found.
				popup.HorizontalOffset = 0;
				popup.PlacementTarget = target;
				popup.Placement = PlacementMode.AnchorAndGravity;
				// A top-left anchor with bottom-right gravity opens the popup over the target
				// rather than below it.
				popup.PlacementAnchor = PopupAnchor.TopLeft;
				popup.PlacementGravity = PopupGravity.BottomRight;
				popup.VerticalOffset = 0;

				var popupElement = popup?.Child as Decorator;
				if (popupElement != null) {
					var popupElementChrome = popupElement.Child as ShadowChrome;
					if (popupElementChrome != null) {
						var margin = popupElementChrome.Margin;
						// Shifts the popup back by the chrome's left and top margin so the chrome
						// itself, not its outer margin, lines up with the target's top-left
						// corner.
						popup!.HorizontalOffset = -margin.Left;
						popup!.VerticalOffset = -margin.Top;
					}
				}

				if (target?.Bounds.Width is double size)
					this.ParentGalleryMinWidth = size;
			}
		}
	}
}
