using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia;
using Avalonia.Automation.Provider;
using Avalonia.Automation;
using Avalonia.Input.Raw;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes a <see cref="BarToggleButton"/> to UI automation.
/// </summary>
public class BarToggleButtonAutomationPeer : BarButtonAutomationPeer, IToggleProvider {

	/// <summary>
	/// Initializes a new instance of the <see cref="BarToggleButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="BarToggleButton"/>.</param>
	public BarToggleButtonAutomationPeer(BarToggleButton owner) : base(owner) { }

	/// <summary>
	/// Gets a value indicating the toggle state of the element that is associated with the IToggleProvider implementation.
	/// </summary>
	ToggleState IToggleProvider.ToggleState {
		get {
            // The button itself yields only On or Off. Indeterminate is reported only when the
            // owner is not a BarToggleButton.
            if (Owner is BarToggleButton toggleButton)
            {
                if (!toggleButton.IsChecked)
                    return ToggleState.Off;

                return ToggleState.On;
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

		// An owner of another type is ignored without error. Flipping the state and any
		// notification are left to the button.
		if (Owner is BarToggleButton toggleButton)
			toggleButton.Toggle();
	}

	/// <summary>
	/// Gets the value that represents the type of control for the associated <see cref="BarToggleButton"/>.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "bar toggle button";

}
