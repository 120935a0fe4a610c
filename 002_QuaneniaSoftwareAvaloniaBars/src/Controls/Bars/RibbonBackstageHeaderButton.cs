using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a command button in the header column of a <see cref="RibbonBackstage"/>.
/// </summary>
public class RibbonBackstageHeaderButton : Button
{
	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonBackstageHeaderButtonAutomationPeer(this);
}
