using Avalonia.Automation.Peers;
using Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a separator in the header column of a <see cref="RibbonBackstage"/>.
/// </summary>
public class RibbonBackstageHeaderSeparator : TemplatedControl
{
	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonBackstageHeaderSeparatorAutomationPeer(this);
}
