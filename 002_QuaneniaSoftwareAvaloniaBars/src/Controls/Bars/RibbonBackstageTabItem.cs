using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a tab of a <see cref="RibbonBackstage"/>.
/// </summary>
public class RibbonBackstageTabItem : TabItem
{
	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonBackstageTabItemAutomationPeer(this);
}
