using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes a <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.BarPopupButton"/> to UI automation.
/// </summary>
public class BarPopupButtonAutomationPeer : BarPopupButtonBaseAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="BarPopupButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.BarPopupButton"/>.</param>
	public BarPopupButtonAutomationPeer(BarPopupButton owner) : base(owner) { }

	/// <summary>
	/// Gets the value that represents the type of control for the associated <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.BarPopupButton"/>.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "bar popup button";

}
