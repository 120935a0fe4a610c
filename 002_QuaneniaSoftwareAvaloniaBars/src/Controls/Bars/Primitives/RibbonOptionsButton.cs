using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {
	/// <summary>Represents the options button in a <see cref="Ribbon"/>.</summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class RibbonOptionsButton : BarPopupButtonBase, ISupportsCoerceKeyTipText  {

		static RibbonOptionsButton() {
			// Configure any DependencyProperty values
			ScreenTipService.ConfigureScreenTipProperties<RibbonOptionsButton>();
		}

		
		/// <summary>
		/// Gets the <see cref="Ribbon"/> this button is a part of.
		/// </summary>
		/// <value>The <see cref="Ribbon"/> this button is a part of.</value>
		private Ribbon Ribbon {
			// Null when the root bar control is not a Ribbon, so callers must check before use.
			get { return BarControlService.GetRootBarControl(this) as Ribbon; }
		}


		/// <summary>
		/// Returns an automation peer for use by the automation infrastructure.
		/// </summary>
		/// <returns>An automation peer for use by the automation infrastructure.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers.RibbonOptionsButtonAutomationPeer(this);
		}


		/// <summary>
		/// Raises the <see cref="E:KeyTipOpening" /> event.
		/// </summary>
		/// <param name="e">KeyTipOpeningEventArgs that contains the event data.</param>
		protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
			// Check for source being this
			if (e.Source == this) {
				// Put KeyTip below the button instead
				e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipTopAtTargetBottom;
			}
		}


		/// <summary>
		/// Raises the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.BarPopupButtonBase.Opening"/> event.
		/// </summary>
		/// <param name="e">A <see cref="CancelRoutedEventArgs"/> that contains the event data.</param>
		protected override void OnOpening(CancelRoutedEventArgs e) {
			// The base call raises Opening first, so a handler that marks it handled keeps the
			// menu from being populated.
			base.OnOpening(e);

			if ((e != null) && !e.Handled) {
				// Ensure the context menu's items are populated based on it's owning Ribbon
				var ribbon = this.Ribbon;
				// Without an owning Ribbon the menu is left as it is and the popup still opens.
				if (ribbon != null) {
					ribbon.InitializeOptionsButtonMenu(this);
				}
			}
		}


	}
}
