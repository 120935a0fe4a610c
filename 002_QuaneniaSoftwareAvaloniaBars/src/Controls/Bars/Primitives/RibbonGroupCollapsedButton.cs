namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Threading;
using global::Avalonia.Controls.Primitives;
using System;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a bar button for a <see cref="RibbonGroup"/> that is collapsed.
/// </summary>
[System.ComponentModel.ToolboxItem(false)]
public class RibbonGroupCollapsedButton : BarButton, IHasNestedKeyTipElements {

	private Control screenTipPlacementTarget;
	
	/// <summary>
	/// Identifies the <see cref="IsPopupOpen"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<Boolean> IsPopupOpenProperty = AvaloniaProperty.Register<RibbonGroupCollapsedButton, Boolean>(
		"IsPopupOpen",
		false
	);
	
	static RibbonGroupCollapsedButton() {
		ScreenTipService.ConfigureScreenTipProperties<RibbonGroupCollapsedButton>();
		RibbonGroupCollapsedButton.IsPopupOpenProperty.Changed.AddClassHandler<RibbonGroupCollapsedButton>((x, e) => x.OnIsPopupOpenChanged());
	}

	InputElement IHasNestedKeyTipElements.GetNestedKeyTipScope() {
		return this.GetNestedKeyTipScope();
	}
	/// <summary>
	/// Detaches from the previous target first, so the handler is never attached twice. Passing
	/// null only detaches.
	/// </summary>
	private void SetScreenTipPlacementTarget(Control? target = null) {
		if (this.screenTipPlacementTarget != null)
			this.screenTipPlacementTarget.ContextRequested -= this.OnPopupContextRequested;
		this.screenTipPlacementTarget = null;
		if (target == null)
			return;
		this.screenTipPlacementTarget = target;
		this.screenTipPlacementTarget.ContextRequested += this.OnPopupContextRequested;
	}
	internal InputElement? GetNestedKeyTipScope() {
		// Only a Flyout whose content is a Control provides a scope. Otherwise this returns null.
		if (this.Flyout is Flyout flyout && flyout.Content as Control is Control popupRoot && popupRoot != null)
			return popupRoot;
		
		return null;
	}
	/// <summary>
	/// Context requests inside the popup are forwarded to the root Ribbon. Nothing happens if the
	/// button is not templated in a RibbonGroup or the root is not a Ribbon.
	/// </summary>
	private void OnPopupContextRequested(Object? sender, ContextRequestedEventArgs e) {
		if (!(this.TemplatedParent is RibbonGroup group))
			return;
		if (!(BarControlService.GetRootBarControl(group) is Ribbon ribbon))
			return;
		
		ribbon.NotifyContextRequested(e);
	}
	private void OnIsPopupOpenChanged() {
		var flyout = this.Flyout;
		if (flyout == null)
			return;
		// The opened and closed handlers write IsPopupOpen back. This check keeps those writes
		// from opening or hiding the flyout again.
		if (flyout.IsOpen == this.IsPopupOpen)
			return;
		
		if (this.IsPopupOpen)
			flyout.ShowAt(this);
		else
			flyout.Hide();
	}
	/// <summary>
	/// Gets or sets whether the popup is open.
	/// </summary>
	public Boolean IsPopupOpen {
		get {
			return this.GetValue<Boolean>(IsPopupOpenProperty);
		}
		set {
			this.SetValue<Boolean>(IsPopupOpenProperty, value);
		}
	}
	/// <summary>
	/// Creates an automation peer for this control.
	/// </summary>
	/// <returns>The automation peer for this control.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new RibbonGroupCollapsedButtonAutomationPeer(this);
	}
	/// <summary>
	/// Occurs when the flyout is closed.
	/// </summary>
	protected override void OnFlyoutClosed() {
		base.OnFlyoutClosed();
		
		this.SetScreenTipPlacementTarget(null);
		// SetCurrentValue keeps any binding on IsPopupOpen instead of replacing it.
		this.SetCurrentValue<Boolean>(IsPopupOpenProperty, false);
	}
	/// <summary>
	/// Occurs when the flyout is opened.
	/// </summary>
	protected override void OnFlyoutOpened() {
		base.OnFlyoutOpened();
		
		this.SetCurrentValue<Boolean>(IsPopupOpenProperty, true);
		if (this.Flyout is Flyout flyout && flyout.Content is Control popupRoot) {
			popupRoot.Focus();
			this.SetScreenTipPlacementTarget(popupRoot);
		}
		
		// Deferred to Loaded priority, so the opened popup content exists before the automation
		// peer drops its cached children.
		Dispatcher.UIThread.InvokeAsync(this.ResetAutomationChildrenCache, DispatcherPriority.Loaded);
	}
	/// <summary>
	/// Invoked when an unhandled <see cref="Input.KeyDown"/> routed event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
	/// </summary>
	/// <param name="e">The <see cref="Input.KeyEventArgs"/> that contains the event data.</param>
	protected override void OnKeyDown(KeyEventArgs e) {
		switch (e.Key) {
			case (global::Avalonia.Input.Key.Up):
				// Only Alt+Up and Alt+Down are handled. Alt+Up closes the popup and Alt+Down opens
				// it.
				if ((e.KeyModifiers & KeyModifiers.Alt) != KeyModifiers.Alt)
					break;
				if (this.IsPopupOpen) {
					this.WasPopupOpenedWithKeyboard = true;
					this.CloseFlyout();
					e.Handled = true;
				}
				break;
			case (global::Avalonia.Input.Key.Down):
				if ((e.KeyModifiers & KeyModifiers.Alt) != KeyModifiers.Alt)
					break;
				if (!this.IsPopupOpen) {
					this.WasPopupOpenedWithKeyboard = true;
					this.OpenFlyout();
					e.Handled = true;
				}
				break;
		}
		// The base handler still runs even when the key was handled above.
		base.OnKeyDown(e);
	}
	/// <summary>
	/// Invoked whenever an unhandled <see cref="KeyTip.KeyTipOpeningEvent"/> attached event reaches this element in its route.
	/// </summary>
	/// <param name="e">The <see cref="KeyTipOpeningEventArgs"/> that contains the event data.</param>
	protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
		// Only this button's own key tip is handled here. Key tips from other sources continue
		// unchanged.
		if (e.Source == this)
		{
			// Only validate visibility of single self
			e.IsVisible = ScrollableOverflowPresenter.IsDescendantVisibleWithin(this);
			e.Handled = true;
		}
		base.OnKeyTipOpening(e);
	}
	private void ResetAutomationChildrenCache() {
		if (ControlAutomationPeer.FromElement(this) is RibbonGroupCollapsedButtonAutomationPeer peer)
			peer.ResetChildrenCache();
	}
}
