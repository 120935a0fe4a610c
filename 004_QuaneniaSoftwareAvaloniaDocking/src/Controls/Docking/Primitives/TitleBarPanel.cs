using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>Lays out a title bar: docked items (icon, buttons) at the edges and the last child (the title) filling the rest.</summary>
public class TitleBarPanel : DockPanel
{
	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new TitleBarPanelAutomationPeer(this);
}
