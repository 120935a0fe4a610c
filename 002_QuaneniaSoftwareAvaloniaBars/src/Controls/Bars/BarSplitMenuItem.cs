using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{

	/// <summary>
	/// Represents a menu with built-in split action capabilities.
	/// </summary>
	[TemplatePart("PART_PopupToggle", typeof(IInputElement))]
	[PseudoClasses(":pressed")]
	[ToolboxItem(false)]
	public class BarSplitMenuItem : BarMenuItem
	{

		private bool isPressed;
		private Visual? popupToggle;

		/// <summary>
		/// Bubbles an action throughout the visual tree until it encounters a <see cref="MenuBase"/> element,
		///	at which point the menu will be closed.
		/// </summary>
		private static void BubbleCloseOfMenu(StyledElement? element) {
			// Walks the Parent chain and closes only the first MenuBase it reaches, so an outer
			// menu above it stays open. If no MenuBase is found, nothing is closed.
			while (element != null) {
				// Close?
				if (element is MenuBase menu) {
					menu.Close();
					break;
				}

				element = element.Parent;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the current pointer is pressed.
		/// </summary>
		private bool IsCurrentPointerPressed(PointerEventArgs e) {
			// The action half is the item minus the popup toggle. A pointer over the toggle, or
			// off the item entirely, is never a split-action press.
			if (e.IsPointerOver(this))
				return !IsCurrentPointerSubitemPressed(e);
			return false;
		}

		/// <summary>
		/// Gets a value indicating whether the current pointer is pressed on the submenu action portion of the item.
		/// </summary>
		private bool IsCurrentPointerSubitemPressed(PointerEventArgs e) {
			var popupToggle = this.popupToggle;
			// Before the template is applied there is no toggle, so the whole item counts as the
			// action region.
			if (popupToggle == null)
				return false;

			return e.IsPointerOver(popupToggle);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the item is pressed.
		/// </summary>
		private bool IsPressed {
			get {
				return isPressed;
			}
			set {
				// Skips unchanged values so the pseudo-class is only touched on a real transition.
				if (isPressed == value)
					return;

				isPressed = value;

				PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":pressed", isPressed);
			}
		}

		/// <summary>
		/// Gets the visual for the popup toggle region of the menu item.
		/// </summary>
		private Visual? PopupToggle
			=> this.popupToggle;

		/// <summary>
		/// Called to determine if the popup can explicitly be toggled on a click.
		/// </summary>
		protected override bool CanExplicitlyToggleOnClick
			=> ItemsView.Count > 0;

		/// <summary>
		/// Called when the <see cref="TemplatedControl.ApplyTemplate"/> method is called.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
			base.OnApplyTemplate(e);

			// This part is what divides pointer input between the action region and the submenu
			// region. It is re-read on every template application.
			this.popupToggle = e.NameScope.Get<Visual>("PART_PopupToggle");
		}

		/// <summary>
		/// An object that is equivalent to the current object but derived from <see cref="AutomationPeer"/> deriving<br/>
		/// class appropriate for automation.
		/// </summary>
		/// <returns>The class-specific subclass of <see cref="AutomationPeer"/>.</returns>
		protected override AutomationPeer OnCreateAutomationPeer()
			=> new QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers.BarSplitMenuItemAutomationPeer(this);

		/// <summary>
		/// Called before the <see cref="InputElement.KeyDown"/> event occurs.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnKeyDown(KeyEventArgs e) {
			// Check for Enter
			if (e.Key == global::Avalonia.Input.Key.Enter) {
				// Enter is marked handled and runs the click action, but it still reaches the base
				// handler afterwards.
				e.Handled = true;
				OnClick(e);
			}

			base.OnKeyDown(e);
		}

		/// <summary>
		/// Called before the <see cref="InputElement.PointerPressed"/> event occurs.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnPointerPressed(PointerPressedEventArgs e) {
			// Check for split action
			if (IsCurrentPointerPressed(e)) {
				var properties = e.GetCurrentPoint(this).Properties;

				// Check for left button
				if (properties.IsLeftButtonPressed) {
					// A left press on the action region only arms the click, which fires on
					// release. The submenu is closed and base handling is skipped so the press
					// does not act on the submenu.
					IsPressed = true;
					IsSubMenuOpen = false;
					e.Handled = true;
					return;
				}
			}

			base.OnPointerPressed(e);
		}

		/// <summary>
		/// Called before the <see cref="InputElement.PointerReleased"/> event occurs.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnPointerReleased(PointerReleasedEventArgs e) {
			// A click needs both a press that started in the action region and a left-button
			// release still over it. Releasing elsewhere only clears the pressed state and falls
			// through to base.
			if (IsPressed) {
				IsPressed = false;

				if (IsCurrentPointerPressed(e) && (e.InitialPressMouseButton == MouseButton.Left)) {
					OnClick(e);
					// Menus set to stay open on click are left open. Otherwise the nearest
					// enclosing menu is closed.
					if (!StaysOpenOnClick)
						BubbleCloseOfMenu(this);

					e.Handled = true;
					return;
				}
			}

			base.OnPointerReleased(e);
		}

		/// <summary>
		/// Updates the enabled properties.
		/// </summary>
		protected override void UpdateEnabledProperties() {
			// With no command, the action is always treated as executable.
			if (Command != null)
				CanEffectivelyExecute = CommandHelper.CanExecute(Command, CommandParameter);
			else
				CanEffectivelyExecute = true;

			// A separate opening command governs the popup on its own. Without one, the popup
			// follows the main command. Either way it also needs a submenu, and CommandParameter
			// is passed to both checks.
			if (PopupOpeningCommand != null)
				CanEffectivelyOpenPopup = CommandHelper.CanExecute(PopupOpeningCommand, CommandParameter) && HasSubMenu;
			else
				CanEffectivelyOpenPopup = CanEffectivelyExecute && HasSubMenu;
		}

	}

}
