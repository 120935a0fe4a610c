using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Exposes <see cref="AdvancedTabControlButtonPanel"/> types to UI Automation as a group of buttons.
/// </summary>
public class AdvancedTabControlButtonPanelAutomationPeer : ControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="AdvancedTabControlButtonPanelAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner <see cref="AdvancedTabControlButtonPanel"/>.</param>
	public AdvancedTabControlButtonPanelAutomationPeer(AdvancedTabControlButtonPanel owner)
		: base(owner)
	{
	}

	/// <inheritdoc/>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Group;

	/// <inheritdoc/>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <inheritdoc/>
	protected override bool IsContentElementCore() => false;
}
