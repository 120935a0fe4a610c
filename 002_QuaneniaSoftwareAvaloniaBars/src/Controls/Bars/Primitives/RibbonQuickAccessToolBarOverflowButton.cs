using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Automation.Peers;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {
	/// <summary>Represents a simple presentation-free overflow control within a quick access toolbar.</summary>
	public class RibbonQuickAccessToolBarOverflowButton : BarButton {
		/// <summary>
		/// Holds the flyout content whose input events were attached on open, so close detaches
		/// that same control even if the flyout content has changed since.
		/// </summary>
		private Control _lastInputEventsControl;  // Keep track of the control root event hookups

		/// <summary>Initialize static members of the <see cref="RibbonQuickAccessToolBarOverflowButton"/> class.</summary>
		static RibbonQuickAccessToolBarOverflowButton() {
			// Configure dependency property values
			BarControlService.IsInRibbonQuickAccessToolBarProperty.OverrideDefaultValue<RibbonQuickAccessToolBarOverflowButton>(true);

			// Configure any DependencyProperty values
			ScreenTipService.ConfigureScreenTipProperties<RibbonQuickAccessToolBarOverflowButton>();
		}


		/// <summary>
		/// Returns an automation peer for use by the automation infrastructure.
		/// </summary>
		/// <returns>An automation peer for use by the automation infrastructure.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers.RibbonQuickAccessToolBarOverflowButtonAutomationPeer(this);
		}


		/// <summary>Called when the flyout is closed.</summary>
		protected override void OnFlyoutClosed() {
			base.OnFlyoutClosed();

			if (_lastInputEventsControl != null) {
				// Disable the event hookup between control root and this button
				KeyTipService.Current.UpdateAttachedInputEvents(_lastInputEventsControl, false);

				// Cleared so that a second close does not detach the events again.
				_lastInputEventsControl = null;
			}
		}

		/// <summary>Raises the <see cref="FlyoutOpened"/> event.</summary>
		protected override void OnFlyoutOpened() {
			base.OnFlyoutOpened();

			// Only a Flyout whose content is a Control gets the hookup; otherwise nothing is
			// recorded and close does nothing.
			var flyout = this.Flyout as Flyout;
			if (flyout != null) {
				// Gets the content of the flyout
				var flyoutInputEventsControl = flyout.Content as Control;
				if (flyoutInputEventsControl != null) {
					// Adjust the event hookups from the control root to this button, to the flyout
					_lastInputEventsControl = flyoutInputEventsControl;
					KeyTipService.Current.UpdateAttachedInputEvents(flyoutInputEventsControl, true);
				}
			}
		}

		/// <summary>Occurs when any unhandled key is pressed.</summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnKeyDown(KeyEventArgs e) {
			// Alt+Up closes and Alt+Down opens the flyout, marking the key handled; base handling
			// still runs in every case.
			switch (e.Key) {

				case global::Avalonia.Input.Key.Up:

					// Close flyout when alt pressed
					if (e.KeyModifiers.HasFlag(KeyModifiers.Alt)) {
						this.CloseFlyout();
						e.Handled = true;
					}

					break;

				case global::Avalonia.Input.Key.Down:

					// Open flyout when in this state
					if (e.KeyModifiers.HasFlag(KeyModifiers.Alt)) {
						this.OpenFlyout();
						e.Handled = true;
					}

					break;
			}

			// Continue default KeyDown handling
			base.OnKeyDown(e);
		}

		/// <summary>Raises the <see cref="KeyTipInvoked"/> event.</summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
			// Check for source being this
			if (e.Source == this) {
				// Set scope to popup content so that the child KeyTips shown are for the popup content only

				var flyout = this.Flyout as Flyout;
				// Null when the flyout is not a Flyout or its content is not a Control.
				e.TargetScope = flyout?.Content as Control;

				// Open flyout if not already
				this.OpenFlyout();

				// Focus the first focusable child
				var firstFocusableVisualDescendant = this.GetFirstFocusableVisualDescendant();
				if (firstFocusableVisualDescendant != null)
					firstFocusableVisualDescendant.Focus();
				else {

					// Close back, focus self, and cancel if no focusable element exists in the popup
					// This can happen when all items in the overflow are of contextual scope like BarContextualButton
					e.PopScopeAction = () => {
						// Looked up again when the scope pops, because the flyout content may hold
						// a focusable element by then even though it had none earlier.
						var firstVisualDescendant = this.GetFirstFocusableVisualDescendant();
						if (firstVisualDescendant != null)
							firstVisualDescendant.Focus();
						else {
							// Close the flyout
							this.CloseFlyout();

							// Focus back on this button
							this.Focus();
						}
					};
				}

				// Marked handled in both branches, whether or not a focusable child was found.
				e.Handled = true;
			}
		}

		/// <summary>Raises the <see cref="E:KeyTipOpening" /> event.</summary>
		/// <param name="e">KeyTipOpeningEventArgs that contains the event data.</param>
		protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
			// Check for source being this
			if (e.Source == this) {
				// The KeyTip shows only while the button is enabled; the base method still runs
				// after the event is marked handled.
				e.IsVisible = this.IsEnabled;
				e.Handled = true;
			}

			base.OnKeyTipOpening(e);
		}

	}
}
