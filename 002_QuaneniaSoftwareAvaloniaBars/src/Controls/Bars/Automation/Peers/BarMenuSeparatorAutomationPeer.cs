using Avalonia.Automation;
using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes a <see cref="BarMenuSeparator"/> to UI automation.
/// </summary>
public class BarMenuSeparatorAutomationPeer : ControlAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuSeparatorAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="BarMenuSeparator"/>.</param>
	public BarMenuSeparatorAutomationPeer(BarMenuSeparator owner) : base(owner) { }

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
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Separator;

	/// <summary>
	/// Gets the class name for this <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>The class name.</returns>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <summary>
	/// Gets the value that represents the type of control for the associated <see cref="BarMenuSeparator"/>.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "bar menu separator";

	/// <summary>
	/// Called by <see cref="AutomationPeer.IsContentElement" /> on this
	/// automation peer.
	/// </summary>
	/// <returns>
	/// True if the element is a content element; otherwise, false.
	/// </returns>
	protected override bool IsContentElementCore() => false;

}
