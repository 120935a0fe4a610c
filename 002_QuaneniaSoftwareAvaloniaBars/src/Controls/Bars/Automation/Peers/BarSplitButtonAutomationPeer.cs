using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia;
using Avalonia.Input.Raw;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes a <see cref="BarSplitButton"/> to UI automation.
/// </summary>
public class BarSplitButtonAutomationPeer : BarPopupButtonAutomationPeer, IInvokeProvider {

	/// <summary>
	/// Initializes a new instance of the <see cref="BarSplitButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="BarSplitButton"/>.</param>
	public BarSplitButtonAutomationPeer(BarSplitButton owner) : base(owner) { }

	/// <summary>
	/// Sends a request to activate the control and initiate its single, unambiguous action.
	/// </summary>
	void IInvokeProvider.Invoke() {
		// Disabled buttons throw before any click is scheduled.
		if (!IsEnabled())
			throw new ElementNotEnabledException();

		// The click is queued on the UI thread at Input priority instead of being raised inline.
		// Invoke therefore returns before click handlers run, even when called on the UI thread.
		if (Owner is BarSplitButton splitButton) {
			// Raise the click event asynchronously at input priority
			Dispatcher.UIThread.InvokeAsync(() => {
				splitButton.RaiseClickEvent();
			}, DispatcherPriority.Input);
		}
	}

	/// <summary>
	/// When overridden in a derived class, is called by
	/// <see cref="AutomationPeer.GetAutomationControlType" />
	/// .
	/// </summary>
	/// <returns>
	/// The <see cref="AutomationControlType" />
	/// that is returned by <see cref="AutomationPeer.GetAutomationControlType" />
	/// .
	/// </returns>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.SplitButton;

	/// <summary>
	/// Gets the value that represents the type of control for the associated <see cref="BarSplitButton"/>.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "bar split button";

}
