using Avalonia.Automation;
using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes a <see cref="BarMainMenu"/> to UI automation.
/// </summary>
public class BarMainMenuAutomationPeer : ItemsControlAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMainMenuAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="BarMainMenu"/>.</param>
	public BarMainMenuAutomationPeer(BarMainMenu owner) : base(owner) { }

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
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Menu;

	/// <summary>
	/// Gets the class name for this <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>The class name.</returns>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <summary>
	/// Gets the value that represents the type of control for the associated <see cref="BarMainMenu"/>.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "main menu";

}
