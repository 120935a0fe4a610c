using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Exposes <see cref="AdvancedTabItem"/> types to UI Automation as a selectable tab item.
/// </summary>
public class AdvancedTabItemAutomationPeer : ListItemAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="AdvancedTabItemAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner <see cref="AdvancedTabItem"/>.</param>
	public AdvancedTabItemAutomationPeer(AdvancedTabItem owner)
		: base(owner)
	{
	}

	/// <inheritdoc/>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.TabItem;

	/// <inheritdoc/>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <inheritdoc/>
	protected override string? GetNameCore()
	{
		// If the header of the tab item is a string, then use it as Name
		if ((Owner is AdvancedTabItem tabItem) && (tabItem.Header is string str) && !string.IsNullOrEmpty(str))
			return str;
		return base.GetNameCore();
	}
}
