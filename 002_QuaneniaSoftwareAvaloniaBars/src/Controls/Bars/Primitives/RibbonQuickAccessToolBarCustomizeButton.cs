using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {
	/// <summary>Represents the button displayed at the end of a <see cref="RibbonQuickAccessToolBar"/> that provides a menu to customize the toolbar.</summary>
	public class RibbonQuickAccessToolBarCustomizeButton : BarPopupButtonBase, ISupportsCoerceKeyTipText  {

		/// <summary>
		/// Instances count as being in a quick access toolbar by default, with no need to set the
		/// property on each button.
		/// </summary>
		static RibbonQuickAccessToolBarCustomizeButton() {
			// Configure dependency property values
			BarControlService.IsInRibbonQuickAccessToolBarProperty.OverrideDefaultValue<RibbonQuickAccessToolBarCustomizeButton>(true);

			// Configure any DependencyProperty values
			ScreenTipService.ConfigureScreenTipProperties<RibbonQuickAccessToolBarCustomizeButton>();
		}


		/// <summary>Handles the Click event.</summary>
		protected override void OnClick() {
			// If is not open, try to open it
			if (!this.IsOpen)
				this.Open();

			// Always raise click event
			base.OnClick();
		}

		
		/// <summary>
		/// Gets the <see cref="Ribbon"/> this button is a part of.
		/// </summary>
		/// <value>The <see cref="Ribbon" /> this button is a part of.</value>
		private Ribbon Ribbon {
			// Null when the root bar control is not a Ribbon; OnOpening and OnKeyTipOpening both
			// allow for that.
			get { return BarControlService.GetRootBarControl(this) as Ribbon; }
		}

		/// <summary>
		/// Returns an automation peer for use by the automation infrastructure.
		/// </summary>
		/// <returns>An automation peer for use by the automation infrastructure.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers.RibbonQuickAccessToolBarCustomizeButtonAutomationPeer(this);
		}

		
		/// <summary>
		/// Raises the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.BarPopupButtonBase.Opening"/> event.
		/// </summary>
		/// <param name="e">A <see cref="CancelRoutedEventArgs"/> that contains the event data.</param>
		protected override void OnOpening(CancelRoutedEventArgs e) {
			// The base call raises Opening first, so a handler that marks it handled keeps the
			// customize menu from being populated.
			base.OnOpening(e);

			if ((e != null) && !e.Handled) {
				// Ensure the context menu's items are populated based on it's owning Ribbon
				var ribbon = this.Ribbon;
				// Without an owning Ribbon the menu items are left as they are.
				if (ribbon != null) {
					ribbon.InitializeQuickAccessToolBarCustomizeButtonMenu(this);
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="E:KeyTipOpening" /> event.
		/// </summary>
		/// <param name="e">KeyTipOpeningEventArgs that contains the event data.</param>
		protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
			// Check for source
			if (e.Source != this)
				return;

			// Set visibility based on whether we are enabled and our Ribbon's QuickAccessToolBar has the customize button visible
			e.IsVisible = (this.IsEnabled && (this.Ribbon?.QuickAccessToolBar?.IsCustomizeButtonVisible == true));
		}

	}
}
