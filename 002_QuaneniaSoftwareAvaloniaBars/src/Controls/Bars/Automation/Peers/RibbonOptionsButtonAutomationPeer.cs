namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using global::Avalonia.Automation.Peers;

/// <summary>
/// Represents the automation peer for the <see cref="RibbonOptionsButton"/> control.
/// </summary>
public class RibbonOptionsButtonAutomationPeer : BarPopupButtonBaseAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonOptionsButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner.</param>
	public RibbonOptionsButtonAutomationPeer(
		RibbonOptionsButton owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the control type as a localized string.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "ribbon options button";
}
