using System.Collections.ObjectModel;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.LogicalTree;
using Avalonia.Metadata;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>A tab group of documents in a <see cref="TabbedMdiHost"/>.</summary>
public class TabbedMdiContainer : DockingWindowContainerBase, DockGroupContainer, IDockTabStripTarget
{
	/// <summary>Initializes a new instance of the <see cref="TabbedMdiContainer"/> class.</summary>
	public TabbedMdiContainer()
	{
		this.State = DockingWindowState.Document;
		this.SingleTabLayoutBehavior = SingleTabLayoutBehavior.Show;
	}

	/// <summary>The documents.</summary>
	[Content]
	public ObservableCollection<DockingWindow> Windows => this.WindowsCore;

	/// <summary>The MDI host of the container (tabbed, or a classic host whose documents it keeps).</summary>
	internal DockTabGroup MdiHost => this.GetLogicalAncestors().OfType<DockTabGroup>().FirstOrDefault();

	/// <inheritdoc />
	DockTabGroup DockGroupContainer.MdiHost => this.MdiHost;

	/// <inheritdoc />
	protected override void UpdateIsTabStripVisible() => this.IsTabStripVisible = true;

	/// <inheritdoc />
	protected override void OnTabControlMenuOpening(AdvancedTabControlMenuEventArgs e)
	{
		// A document tab's context menu is the docking menu of its window (a tool window docked as a document too)
		if (this.DockSite is not { } dockSite || e.TabItem?.Content is not DockingWindow window)
			return;

		var args = new DockingMenuEventArgs(DockingMenuKind.DocumentWindowTabContextMenu) { Menu = dockSite.CreateDockingMenu(window), Window = window };
		dockSite.RaiseDockingMenu(args);
		e.Menu = args.Cancel ? null : args.Menu;
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new TabbedMdiContainerAutomationPeer(this);

	#region DockGuide

	bool DockGuide.HasDockGuides => true;

	bool DockGuide.RequiresReverseOrderInsertion => false;

	bool DockGuide.SupportsAttach(DockHost draggedDockHost) => draggedDockHost is not null;

	bool DockGuide.SupportsInnerSideDock(DockHost draggedDockHost) => draggedDockHost is not null;

	bool DockGuide.SupportsOuterSideDock(DockHost draggedDockHost) => false;

	bool IDockTabStripTarget.IsOverTabStrip(Point location) => this.IsOverTabStripCore(location);

	bool IDockTabStripTarget.IsOverTitleBar(Point location) => false;

	Size IDockTabStripTarget.TabPanelSize => this.GetTabPanelSize();

	#endregion // DockGuide
}
