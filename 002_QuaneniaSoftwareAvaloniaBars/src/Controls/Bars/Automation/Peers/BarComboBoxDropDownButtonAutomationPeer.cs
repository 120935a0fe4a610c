using Avalonia.Automation;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes a <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.BarComboBoxDropDownButton"/> to UI automation.
/// </summary>
public class BarComboBoxDropDownButtonAutomationPeer : BarPopupButtonBaseAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="BarComboBoxDropDownButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.BarComboBoxDropDownButton"/>.</param>
	public BarComboBoxDropDownButtonAutomationPeer(BarComboBoxDropDownButton owner) : base(owner) { }

	/// <summary>
	/// Gets the value that represents the type of control for the associated <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.BarComboBoxDropDownButton"/>.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "bar combobox drop-down button";

}
