namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents the automation peer for the <see cref="StandaloneToolBarOverflowButton"/> control.
/// </summary>
public class StandaloneToolBarOverflowButtonAutomationPeer : BarButtonAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="StandaloneToolBarOverflowButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner.</param>
	public StandaloneToolBarOverflowButtonAutomationPeer(
		StandaloneToolBarOverflowButton owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the control type as a localized string.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "overflow button";
}
