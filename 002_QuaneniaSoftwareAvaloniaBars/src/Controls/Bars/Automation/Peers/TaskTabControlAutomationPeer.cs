namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation.Peers;

/// <summary>
/// Represents an automation peer of <see cref="TaskTabControl"/>.
/// </summary>
public class TaskTabControlAutomationPeer : SelectingItemsControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="TaskTabControlAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The element associated with this automation peer.</param>
	public TaskTabControlAutomationPeer(TaskTabControl owner) : base(owner)
	{
	}

	/// <inheritdoc/>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Tab;

	/// <inheritdoc/>
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <inheritdoc/>
	protected override string GetLocalizedControlTypeCore() => "task tabs";
}
