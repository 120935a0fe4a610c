namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using global::Avalonia.Automation.Peers;

/// <summary>
/// Represents the automation peer for the <see cref="RibbonQuickAccessToolBarOverflowButton"/> control.
/// </summary>
public class RibbonQuickAccessToolBarOverflowButtonAutomationPeer : BarButtonAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonQuickAccessToolBarOverflowButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner.</param>
	public RibbonQuickAccessToolBarOverflowButtonAutomationPeer(
		RibbonQuickAccessToolBarOverflowButton owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the control type as a localized string.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "overflow button";
}
