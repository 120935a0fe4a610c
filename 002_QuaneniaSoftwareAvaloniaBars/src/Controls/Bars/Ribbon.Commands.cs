using System;
using System.ComponentModel;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents ribbon user interface.
/// </summary>
public partial class Ribbon: SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl {

	/// <summary>
	/// Handles the ContextRequestedEvent event of the Ribbon instance.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">An <see cref="ContextRequestedEventArgs"/> instance containing the event data.</param>
	private void HandleRibbonContextRequestedEvent(Object? sender, ContextRequestedEventArgs e) {
		// An event another handler already handled is skipped, so a second context menu is never
		// opened.
		if (e.Handled) return;
		// Handled is set only when a menu actually opened, so an unserved request keeps routing. A
		// source that isn't a Control is ignored.
		if (e.Source is Control ctrl) e.Handled = OpenContextMenuForElement(ctrl);
	}

	/// <summary>
	/// Handles the KeyDownEvent routed event that occurs on the ribbon.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">A <see cref="KeyEventArgs"/> that contains the event data.</param>
	private void HandleRibbonKeyDownEvent(Object? sender, KeyEventArgs e) => OnRibbonKeyDown(e);

	/// <summary>
	/// Updates the active state of the Quick Access Toolbar when it is shown in the window title bar.
	/// </summary>
	private void OnRibbonIsWindowActiveChanged() {
		var qat = this.QuickAccessToolBar;
		// Only a toolbar hosted in the window title bar mirrors window activation. Otherwise its
		// active state is left as is.
		if (qat is not { IsInWindowTitleBar: true }) return;

		// The cast yields null for a top level that isn't a window, and that case is treated as
		// inactive.
		var window = this.AncestorTopLevel as WindowBase;

		// NOTE: The value will always be false if the TopLevel is not a WindowBase
		ThemeProperties.SetIsActive(qat, window == null ? false : window.IsActive);
	}

	/// <summary>
	/// Clears the ribbon footer content.
	/// </summary>
	/// <param name="parameter">The command parameter.</param>
	private void CloseFooter(Object? parameter) {
		this.FooterContent = null;
	}

	/// <summary>
	/// Resets the keyboard focus state of the ribbon.
	/// </summary>
	private void ResetFocusState() {
		this.ResetKeyboardMode();
		hasKeyboardFocusState = false;
	}

	/// <summary>
	/// Updates the ancestor top level of the ribbon.
	/// </summary>
	private void UpdateAncestorTopLevel() {
		this.AncestorTopLevel = TopLevel.GetTopLevel(this);
	}

	/// <summary>
	/// Clears the ancestor top level of the ribbon.
	/// </summary>
	private void ClearAncestorTopLevel() {
		this.AncestorTopLevel = null;
	}

	/// <summary>
	/// Sets the layout mode of the ribbon contents.
	/// </summary>
	/// <param name="layoutMode">The layout mode.</param>
	private void SetLayoutMode(RibbonLayoutMode layoutMode) {
		this.LayoutMode = layoutMode;
	}

	/// <summary>
	/// Sets whether the ribbon is minimized.
	/// </summary>
	/// <param name="isMinimized">Whether the ribbon is minimized.</param>
	private void SetIsMinimized(Boolean isMinimized) {
		this.IsMinimized = isMinimized;
	}

	/// <summary>
	/// Adds the specified item to the Quick Access Toolbar.
	/// </summary>
	/// <param name="item">The item to add.</param>
	private void ExecuteAddToQuickAccessToolBar(AvaloniaObject item) {
		this.AddToQuickAccessToolBar(item);
	}

	/// <summary>
	/// Gets whether the specified item can be added to the Quick Access Toolbar.
	/// </summary>
	/// <param name="item">The item to examine.</param>
	/// <returns><c>true</c> if the item can be added; otherwise, <c>false</c>.</returns>
	private Boolean CanExecuteAddToQuickAccessToolBar(AvaloniaObject item) {
		// An item that is already pinned to the toolbar can't be added again, so duplicates are
		// rejected even when the item is otherwise eligible.
		if (!this.CanAddToQuickAccessToolBar(item))
			return false;
		return !this.IsPinned(item);
	}

	/// <summary>
	/// Removes the specified item from the Quick Access Toolbar.
	/// </summary>
	/// <param name="item">The item to remove.</param>
	private void ExecuteRemoveFromQuickAccessToolBar(AvaloniaObject item) {
		this.RemoveFromQuickAccessToolBar(item);
	}

	/// <summary>
	/// Gets whether the specified item can be removed from the Quick Access Toolbar.
	/// </summary>
	/// <param name="item">The item to examine.</param>
	/// <returns><c>true</c> if the item can be removed; otherwise, <c>false</c>.</returns>
	private Boolean CanExecuteRemoveFromQuickAccessToolBar(AvaloniaObject item) => this.CanRemoveFromQuickAccessToolBar(item);

	/// <summary>
	/// Sets the location of the Quick Access Toolbar.
	/// </summary>
	/// <param name="location">The location.</param>
	private void SetQuickAccessToolBarLocation(RibbonQuickAccessToolBarLocation location) {
		// SetCurrentValue changes the value without replacing a binding or style on the property,
		// so they remain in place.
		this.SetCurrentValue(Ribbon.QuickAccessToolBarLocationProperty, location);
	}

	/// <summary>
	/// Sets the mode of the Quick Access Toolbar.
	/// </summary>
	/// <param name="mode">The mode.</param>
	private void SetQuickAccessToolBarMode(RibbonQuickAccessToolBarMode mode) {
		this.SetCurrentValue(Ribbon.QuickAccessToolBarModeProperty, mode);
	}

	/// <summary>
	/// Toggles whether to show the labels of buttons in the Quick Access Toolbar.
	/// </summary>
	/// <param name="parameter">The command parameter.</param>
	private void ToggleAllowLabelsOnQuickAccessToolBar(Object? parameter) {
		// Flips the current value. It uses SetCurrentValue for the same reason as the toolbar
		// location and mode setters.
		this.SetCurrentValue(Ribbon.AllowLabelsOnQuickAccessToolBarProperty, !this.AllowLabelsOnQuickAccessToolBar);
	}
}

#region RibbonApplicationButton

/// <summary>
/// Represents a ribbon application button.
/// </summary>
[ToolboxItem(false)]
public class RibbonApplicationButton: BarButton, ISupportsCoerceKeyTipText {
	/// <summary>
	/// Initializes static members of the <see cref="RibbonApplicationButton"/> class.
	/// </summary>
	static RibbonApplicationButton() {
		ScreenTipService.ConfigureScreenTipProperties<RibbonApplicationButton>();
		// The localized label is read once. The default label and the default key tip text are
		// then both derived from this same string and stay consistent.
		var label = SR.GetString(SRName.UIApplicationButtonText);

		BarButton.LabelProperty.OverrideDefaultValue<RibbonApplicationButton>(label);
		// The key tip text is generated from the label, and its result is asserted to be non-null.
		BarButton.KeyTipTextProperty.OverrideDefaultValue<RibbonApplicationButton>(BarControlService.KeyTipTextGenerator.FromLabel(label)!);
	}

	/// <summary>
	/// Hides the backstage.
	/// </summary>
	private void HideBackstage() {
		var ribbon = this.Ribbon;
		// Does nothing when the button isn't inside a Ribbon.
		if (ribbon != null) ribbon.IsBackstageOpen = false;
	}

	/// <summary>
	/// Gets whether the application button has a backstage.
	/// </summary>
	/// <value>Whether the application button has a backstage.</value>
	internal Boolean HasBackstage => this.Ribbon?.Backstage != null;

	/// <summary>
	/// Gets the ribbon.
	/// </summary>
	/// <value>The ribbon.</value>
	private Ribbon? Ribbon => this.FindAncestorOfType<Ribbon>();

	/// <summary>
	/// Shows the backstage.
	/// </summary>
	private void ShowBackstage() {
		var ribbon = this.Ribbon;
		if (ribbon != null)
			ribbon.IsBackstageOpen = true;
	}

	/// <summary>
	/// Invoked whenever an unhandled Click routed event reaches this class in its route. Implement this method to add class handling for this event. 
	/// </summary>
	protected override void OnClick() {
		// Base is not called. A click only opens the backstage, and it does nothing when no
		// backstage exists.
		if (this.HasBackstage)
			this.ShowBackstage();
	}

	/// <summary>
	/// Returns class-specific <see cref="AutomationPeer"/> implementations for the automation infrastructure.
	/// </summary>
	/// <returns>The class-specific subclass of <see cref="AutomationPeer"/>.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() => new Automation.Peers.RibbonApplicationButtonAutomationPeer(this);

	/// <summary>
	/// Invoked whenever a key tip is invoked for the bar button.
	/// </summary>
	/// <param name="e">The event data for the event.</param>
	protected override void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
		if ((e.Source == this) && this.HasBackstage) {
			this.ShowBackstage();
			var ribbon = this.Ribbon;
			// The backstage is read again after it opens, and the key tip scope moves only when it
			// is present.
			var backstage = ribbon?.Backstage;
			if (backstage != null) {
				e.TargetScope = backstage; // Move all futures key tip presses to the backstage
				// Popping the scope closes the backstage and then focuses the button again. This
				// is needed because base was skipped and focus was never moved here.
				e.PopScopeAction = () => {
					this.HideBackstage();
					this.Focus(NavigationMethod.Tab);
				};
			}
		}

		// NOTE: We do NOT call base because we don't want to move the keyboard focus after the click has occurred
		//       This means that we will need to focus the application button again when the key tip scope is popped
	}

	/// <summary>
	/// Invoked whenever a key tip is opening for the bar button.
	/// </summary>
	/// <param name="e">The event data for the event.</param>
	protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
		if (e.Source == this)
			e.VerticalOffset = 2.0; // Add an additional margin because the application button's ribbon margin messes things up plus we want a bit more space in the backstage case
	}
}

#endregion
