using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using QuaneniaSoftware.UI.Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes a <see cref="BarSplitToggleButton"/> to UI automation.
/// </summary>
public class BarSplitToggleButtonAutomationPeer : BarSplitButtonAutomationPeer, IToggleProvider {

	/// <summary>
	/// Initializes a new instance of the <see cref="BarSplitToggleButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="BarSplitToggleButton"/>.</param>
	public BarSplitToggleButtonAutomationPeer(BarSplitToggleButton owner) : base(owner) { }

	/// <summary>
	/// Gets a value indicating the toggle state of the element that is associated with the IToggleProvider implementation.
	/// </summary>
	ToggleState IToggleProvider.ToggleState {
		get {
			// The button itself yields only On or Off. Indeterminate is reported only when the
			// owner is not a BarSplitToggleButton.
			if (Owner is BarSplitToggleButton splitToggleButton) {
				if (splitToggleButton.IsChecked)
					return ToggleState.On;

				return ToggleState.Off;
			}

			return ToggleState.Indeterminate;
		}
	}

	/// <summary>
	/// Cycles through the available toggle states. Cycle order depends on whether or not the ToggleProvider has a 3-state toggle.
	/// </summary>
	void IToggleProvider.Toggle() {
		// Disabled buttons throw before the owner type is checked.
		if (!IsEnabled())
			throw new ElementNotEnabledException();

		if (Owner is not BarSplitToggleButton splitToggleButton)
			return;

		// Flipping the state is left to the button. This peer raises no toggle-state change event
		// itself.
		splitToggleButton.Toggle();
	}

	/// <summary>
	/// Gets the value that represents the type of control for the associated <see cref="BarSplitToggleButton"/>.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "bar split toggle button";

}
