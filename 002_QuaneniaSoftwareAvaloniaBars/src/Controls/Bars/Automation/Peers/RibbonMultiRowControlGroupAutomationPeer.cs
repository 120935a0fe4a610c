namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation.Peers;

/// <summary>
/// Represents a UI Automation peer for <see cref="RibbonMultiRowControlGroup"/>.
/// </summary>
public class RibbonMultiRowControlGroupAutomationPeer : ControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonMultiRowControlGroupAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner control.</param>
	public RibbonMultiRowControlGroupAutomationPeer(RibbonMultiRowControlGroup owner) : base(owner)
	{
	}

	/// <summary>
	/// When implemented by a class, returns the <see cref="AutomationControlType"/>.
	/// </summary>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Group;

	/// <summary>
	/// When implemented by a class, gets the class name that is associated with the automation peer.
	/// </summary>
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <summary>
	/// When overridden in a derived class, gets the human-readable control type string.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "ribbon multi-row control group";

	/// <summary>
	/// When implemented by a class, gets the name of the control that is represented by the associated automation peer.
	/// </summary>
	protected override string? GetNameCore() => null;
}
