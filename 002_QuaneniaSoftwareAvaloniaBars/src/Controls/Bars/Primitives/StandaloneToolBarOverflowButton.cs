/*
 * Overflow button of a standalone tool bar that shows its items in a Flyout. While the flyout is
 * open, its content is registered with KeyTipService for key-tip input, and it is unregistered
 * when the flyout closes. Invoking the button's key tip opens the flyout and makes the flyout
 * content the new key-tip scope. When that scope is popped, the flyout closes and focus returns to
 * the button.
 */
using Avalonia.Controls;
using Avalonia.Automation.Peers;
using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
///   Represents the overflow button of a standalone tool bar.
/// </summary>
/// <remarks>
///   For usage, see <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.Bars.ToolBar" />.
/// </remarks>
public class StandaloneToolBarOverflowButton : BarButton
{
	/// <summary>
	/// Remembers the exact control that was attached on open, so the same control is detached on
	/// close even if Flyout.Content has changed in between.
	/// </summary>
	private Control flyoutContent;
	internal bool IsPopupOpen
	{
		get
		{
			return base.Flyout?.IsOpen ?? false;
		}
		set
		{
			// Only a Flyout can be shown or hidden here; with any other flyout type, setting this
			// does nothing.
			if (base.Flyout is Flyout flyout)
			{
				if (value)
				{
					flyout.ShowAt(this);
				}
				else
				{
					flyout.Hide();
				}
			}
		}
	}

	static StandaloneToolBarOverflowButton()
	{
		ScreenTipService.ConfigureScreenTipProperties<StandaloneToolBarOverflowButton>();
	}

	protected override AutomationPeer OnCreateAutomationPeer()
	{
		return new StandaloneToolBarOverflowButtonAutomationPeer(this);
	}

	protected override void OnFlyoutClosed()
	{
		base.OnFlyoutClosed();
		if (flyoutContent != null)
		{
			KeyTipService.Current.UpdateAttachedInputEvents(flyoutContent, attach: false);
			flyoutContent = null;
		}
	}

	protected override void OnFlyoutOpened()
	{
		base.OnFlyoutOpened();
		if (base.Flyout is Flyout { Content: Control control })
		{
			flyoutContent = control;
			KeyTipService.Current.UpdateAttachedInputEvents(flyoutContent, attach: true);
		}
	}

	protected override void OnKeyTipInvoked(KeyTipInvokedEventArgs e)
	{
		// Key tips from descendants bubble through here and are left for their own handlers.
		if (e.Source != this)
		{
			return;
		}
		this.GetFirstFocusableVisualDescendant()?.Focus();
		OpenFlyout();
		e.Handled = true;
		// Null when the flyout has no Control content, so no nested key-tip scope is entered.
		e.TargetScope = (base.Flyout as Flyout)?.Content as Control;
		e.PopScopeAction = OnKeyTipScopePopped;
	}

	protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e)
	{
		if (e.Source == this)
		{
			// A disabled button hides its key tip instead of showing one that cannot act.
			e.IsVisible = base.IsEnabled;
		}
		base.OnKeyTipOpening(e);
	}

	private void OnKeyTipScopePopped()
	{
		if (this.GetFirstFocusableVisualDescendant() is InputElement inputElement)
		{
			inputElement.Focus();
		}
		CloseFlyout();
		base.Focus();
	}
}
