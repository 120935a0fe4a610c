using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents the footer bar shown below a <see cref="Ribbon"/> (its <see cref="Ribbon.FooterContent"/>).
/// </summary>
public class RibbonFooterControl : ContentControl
{
	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonFooterControlAutomationPeer(this);
}
