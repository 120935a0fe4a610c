using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents the dialog launcher button in the label row of a <see cref="RibbonGroup"/>.
/// </summary>
public class RibbonGroupLauncherButton : Button
{
	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonGroupLauncherButtonAutomationPeer(this);
}
