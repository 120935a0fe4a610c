using System.ComponentModel;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents a panel containing the tab control buttons.
/// </summary>
[ToolboxItem(false)]
public class AdvancedTabControlButtonPanel : StackPanel
{
	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new AdvancedTabControlButtonPanelAutomationPeer(this);
}
