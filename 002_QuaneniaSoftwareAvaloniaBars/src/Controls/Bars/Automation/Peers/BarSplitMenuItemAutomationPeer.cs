using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes a <see cref="BarSplitMenuItem"/> to UI automation.
/// </summary>
public class BarSplitMenuItemAutomationPeer : MenuItemAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="BarSplitMenuItemAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="BarSplitMenuItem"/>.</param>
	public BarSplitMenuItemAutomationPeer(BarSplitMenuItem owner) : base(owner) { }

	/// <summary>
	/// Gets the value that represents the type of control for the associated <see cref="BarSplitMenuItem"/>.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "bar split menu item";

}
