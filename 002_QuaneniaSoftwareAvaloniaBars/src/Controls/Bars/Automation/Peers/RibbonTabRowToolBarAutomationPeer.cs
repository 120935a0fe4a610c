namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation.Peers;

/// <summary>
/// Represents a UI Automation peer for <see cref="RibbonTabRowToolBar"/>.
/// </summary>
public class RibbonTabRowToolBarAutomationPeer : ControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonTabRowToolBarAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="AvaloniaObject"/> instance that owns this <see cref="AutomationPeer"/>.</param>
	public RibbonTabRowToolBarAutomationPeer(RibbonTabRowToolBar owner) : base(owner)
	{
	}

	/// <inheritdoc />
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.ToolBar;

	/// <inheritdoc />
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "ribbon tab row toolbar";
}
