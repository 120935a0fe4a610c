namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation.Peers;

/// <summary>
/// Represents a UI Automation peer for <see cref="RibbonWindow"/>.
/// </summary>
public class RibbonWindowAutomationPeer : WindowAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonWindowAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The window that owns this <see cref="RibbonWindowAutomationPeer"/>.</param>
	public RibbonWindowAutomationPeer(RibbonWindow owner) : base(owner)
	{
	}

	/// <inheritdoc />
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "ribbon window";
}
