using System;
using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents a tab item of a docking window container, whose content is a docking window.
/// </summary>
public class DockingWindowContainerTabItem : AdvancedTabItem
{
	/// <inheritdoc/>
	protected override Type StyleKeyOverride => typeof(AdvancedTabItem);

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new DockingWindowContainerTabItemAutomationPeer(this);
}
