using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents the close <see cref="Button"/> of a <see cref="RibbonBackstage"/> control.
/// </summary>
[System.ComponentModel.ToolboxItem(false)]
public class RibbonBackstageCloseButton : Button
{
	/// <summary>
	/// Returns type-specific <see cref="AutomationPeer"/> implementation to be used by the automation system.
	/// </summary>
	/// <returns>An automation peer for this control.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonBackstageCloseButtonAutomationPeer(this);
}
