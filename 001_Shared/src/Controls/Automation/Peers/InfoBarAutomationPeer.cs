using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents a <see cref="ContentControlAutomationPeer" /> implementation for <see cref="InfoBar" /> controls.
/// </summary>
public class InfoBarAutomationPeer : ContentControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="InfoBarAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">The owner.</param>
	public InfoBarAutomationPeer(InfoBar owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the control type of the element that is associated with this object.
	/// </summary>
	/// <returns>The <see cref="T:Avalonia.Automation.Peers.AutomationControlType" />.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.StatusBar;

	/// <summary>
	/// Gets the name of the class of the item that is associated with this object.
	/// </summary>
	/// <returns>The class name.</returns>
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <summary>
	/// Gets the UIA localized control type name for the type.
	/// </summary>
	/// <returns>The control name.</returns>
	protected override string GetLocalizedControlTypeCore()
		=> "info bar";
}
