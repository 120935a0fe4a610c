using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>The document area of a dock site: its content is the MDI host; it takes the space the tool windows leave.</summary>
public class Workspace : ContentControl, ContainerDockNode
{
	private DockHost assignedDockHost;

	/// <inheritdoc />
	public DockHost DockHost => this.FindLogicalAncestorOfType<DockHost>() ?? this.assignedDockHost;

	/// <inheritdoc />
	public Size DockedSize { get; set; } = new Size(400, 300);

	/// <inheritdoc />
	public Size MinSize => new Size(50, 50);

	/// <inheritdoc />
	public Size MaxSize => new Size(double.PositiveInfinity, double.PositiveInfinity);

	/// <inheritdoc />
	public bool ContainsDockingWindows => this.Content is IDockNode node && DockTreeHelper.GetDescendantNodes<DockingWindow>(node).Count != 0;

	/// <inheritdoc />
	public bool ContainsWorkspace => true;

	/// <inheritdoc />
	IEnumerable<IDockNode> IDockNode.ChildNodes => this.Content is IDockNode node ? [node] : [];

	/// <summary>Assigns the dock host of a new workspace.</summary>
	internal void SetDockHost(DockHost dockHost) => this.assignedDockHost = dockHost;

	/// <inheritdoc />
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		// Swapping the MDI host moves the documents to the new one
		if (change.Property == ContentProperty && change.OldValue is DockTabGroup source && change.NewValue is DockTabGroup target && this.DockHost?.DockSite is { } dockSite)
			dockSite.GetLayoutManager().TransferWindows(this.DockHost, source, target);
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new WorkspaceAutomationPeer(this);
}
