using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents a <see cref="ButtonAutomationPeer" /> implementation for <see cref="SettingsCard" /> controls.
/// </summary>
public class SettingsCardAutomationPeer : ButtonAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SettingsCardAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">The owner.</param>
	public SettingsCardAutomationPeer(SettingsCard owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the control type of the element that is associated with this object.
	/// </summary>
	/// <returns>The <see cref="T:Avalonia.Automation.Peers.AutomationControlType" />.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Group;

	/// <summary>
	/// Gets the UIA localized control type name for the type.
	/// </summary>
	/// <returns>The control name.</returns>
	protected override string GetLocalizedControlTypeCore()
		=> "settings card";
}
