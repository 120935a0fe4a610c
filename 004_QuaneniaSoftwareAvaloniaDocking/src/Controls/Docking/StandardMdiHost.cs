using System.Collections.Generic;
using System.Linq;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// A classic MDI host: its documents show as windows inside the workspace (a <see cref="StandardMdiItemsControl"/> on a
/// <see cref="StandardMdiPanel"/>). The documents belong to one document container that is not shown (it keeps their
/// state and breadcrumbs), so the layout operations treat them as any document.
/// </summary>
public class StandardMdiHost : TemplatedControl, DockTabGroup
{
	/// <summary>
	/// The hidden container owns every document and is added as a logical child, so it sits in the
	/// logical tree even though nothing shows it.
	/// </summary>
	private readonly TabbedMdiContainer container = new();
	private DockHost assignedDockHost;
	private StandardMdiItemsControl itemsControl;

	/// <summary>Initializes a new instance of the <see cref="StandardMdiHost"/> class.</summary>
	public StandardMdiHost() => this.LogicalChildren.Add(this.container);

	/// <summary>The documents.</summary>
	public IEnumerable<DockingWindow> Windows => this.container.Windows;

	/// <inheritdoc />
	public DockHost DockHost
	{
		get => (this.Parent as Workspace)?.DockHost ?? this.assignedDockHost;
		set => this.assignedDockHost = value;
	}

	/// <inheritdoc />
	public DockingWindow PrimaryWindow
	{
		get
		{
			// The site's primary document wins only if it is one of these documents; otherwise the
			// most recently active one, or null with no documents.
			var primary = this.DockHost?.DockSite?.PrimaryDocument;
			return primary is not null && this.container.Windows.Contains(primary) ? primary : this.container.Windows.OrderByDescending(x => x.LastActiveDateTime).FirstOrDefault();
		}
	}

	/// <inheritdoc />
	IEnumerable<IDockNode> IDockNode.ChildNodes => [this.container];

	/// <inheritdoc />
	public bool RestoreToDefaultLocation(DockingWindow window)
	{
		// There is only one place to restore to, so this always appends and always succeeds.
		this.container.Windows.Add(window);
		return true;
	}

	/// <inheritdoc />
	public void NotifyDockHostInvalidated() => this.InvalidateMeasure();

	/// <inheritdoc />
	public void BringToFront(DockingWindow window)
	{
		this.container.SelectedWindow = window;
		if (this.itemsControl?.ContainerFromItem(window) is { } windowControl)
			windowControl.ZIndex = this.itemsControl.GetRealizedContainers().Max(x => x.ZIndex) + 1;
	}

	/// <inheritdoc />
	public void Remove(DockingWindow window, bool leaveBreadcrumb)
	{
		if (leaveBreadcrumb)
			this.container.RemoveWindowLeavingBreadcrumb(window);
		else
			this.container.RemoveWindow(window);
	}

	/// <inheritdoc />
	public void AddRange(IEnumerable<DockingWindow> windows)
	{
		// The input is snapshotted so the loop never enumerates a collection that restoring might
		// change.
		foreach (var window in windows.ToArray())
			this.RestoreToDefaultLocation(window);
	}

	/// <inheritdoc />
	public object CloneForFloatingDockHost() => new StandardMdiHost();

	/// <inheritdoc />
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);
		this.itemsControl = e.NameScope.Find<StandardMdiItemsControl>("PART_ItemsControl");
		// The items control shows the hidden container's collection directly, so adds and removes
		// show without further syncing.
		if (this.itemsControl is not null)
			this.itemsControl.ItemsSource = this.container.Windows;
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new StandardMdiHostAutomationPeer(this);
}
