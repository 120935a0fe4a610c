namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using global::Avalonia.Automation.Peers;

/// <summary>
/// Represents the automation peer for the <see cref="RibbonGroupOverflowButton"/> control.
/// </summary>
public class RibbonGroupOverflowButtonAutomationPeer : BarPopupButtonBaseAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonGroupOverflowButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner.</param>
	public RibbonGroupOverflowButtonAutomationPeer(
		RibbonGroupOverflowButton owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the control type as a localized string.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "ribbon group overflow button";
}
