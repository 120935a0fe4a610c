using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Exposes <see cref="AdvancedTabControl"/> types to UI Automation as a tab control with a selection.
/// </summary>
public class AdvancedTabControlAutomationPeer : SelectingItemsControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="AdvancedTabControlAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner <see cref="AdvancedTabControl"/>.</param>
	public AdvancedTabControlAutomationPeer(AdvancedTabControl owner)
		: base(owner)
	{
	}

	/// <inheritdoc/>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Tab;

	/// <inheritdoc/>
	protected override string GetClassNameCore() => Owner.GetType().Name;
}
