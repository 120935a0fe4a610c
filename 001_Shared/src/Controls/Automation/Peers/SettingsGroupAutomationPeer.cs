using Avalonia.Automation.Peers;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents the automation peer for the <see cref="SettingsGroup"/> control.
/// </summary>
public class SettingsGroupAutomationPeer : ItemsControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SettingsGroupAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="SettingsGroup"/> to create the peer for.</param>
	public SettingsGroupAutomationPeer(SettingsGroup owner)
		: base(owner)
    {
	}
        
	/// <summary>
	/// Gets the AutomationControlType for the peer (Group).
	/// </summary>
	/// <returns>The <see cref="AutomationControlType"/> for the peer.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore() => 
		AutomationControlType.Group;

	/// <summary>
	/// Gets the localized control type that is associated with this SettingsGroupAutomationPeer.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() =>
		"settings group";
}
