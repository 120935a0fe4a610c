using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
///   Exposes <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.Bars.BarCheckBox" /> types to UI automation.
/// </summary>
public class BarCheckBoxAutomationPeer : BarToggleButtonAutomationPeer
{
	/// <summary>
	///   Initializes a new instance of the BarCheckBoxAutomationPeer class.
	/// </summary>
	/// <param name="owner">The owner control.</param>
	public BarCheckBoxAutomationPeer(BarCheckBox owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Returns this peer's own type name, so assistive tools announce the control as a bar checkbox
	/// rather than through the base peer.
	/// </summary>
	protected override string GetLocalizedControlTypeCore()
	{
		return "bar checkbox";
	}
}
