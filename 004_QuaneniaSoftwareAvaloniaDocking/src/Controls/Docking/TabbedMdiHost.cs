/*
 * Keeps the workspace's documents in tab groups under a single child: one TabbedMdiContainer or a
 * split of them. The dock host comes from a Workspace parent when there is one, otherwise from the
 * assigned value. The primary window is the dock site's primary document if this host holds it,
 * else the most recently active document. Restoring a window reuses the primary window's tab group
 * or the first one found, and creates a group only when the host has no child at all. Selecting
 * and removing act only on windows whose parent is a TabbedMdiContainer.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Metadata;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>The tabbed MDI host of a workspace: tab groups of documents, alone or in splits.</summary>
public class TabbedMdiHost : TemplatedControl, DockTabGroup
{
	private DockHost assignedDockHost;

	/// <summary>Identifies the <see cref="Child"/> property.</summary>
	public static readonly StyledProperty<Control> ChildProperty = AvaloniaProperty.Register<TabbedMdiHost, Control>(nameof(Child));

	/// <summary>The child: a <see cref="TabbedMdiContainer"/> or a <see cref="SplitContainer"/> of them.</summary>
	[Content]
	public Control Child
	{
		get => this.GetValue(ChildProperty);
		set => this.SetValue(ChildProperty, value);
	}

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
			var documents = this.GetDocuments();
			var primary = this.DockHost?.DockSite?.PrimaryDocument;
			// With no documents, the fallback ordering yields null.
			return primary is not null && documents.Contains(primary) ? primary : documents.OrderByDescending(x => x.LastActiveDateTime).FirstOrDefault();
		}
	}

	/// <inheritdoc />
	IEnumerable<IDockNode> IDockNode.ChildNodes => this.Child is IDockNode node ? [node] : [];

	/// <summary>Returns the open documents.</summary>
	public IList<DockingWindow> GetDocuments()
		=> DockTreeHelper.GetDescendantNodes<DockingWindow>(this).Select(x => x.GetNode()).ToList();

	/// <summary>Suspends the processing of <see cref="Child"/> changes (only the logical tree follows them here, so nothing waits).</summary>
	internal void SetChildChangeSuppressed(bool value) { }

	/// <inheritdoc />
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);
		// Keeps LogicalChildren in step with Child, so the old child leaves the logical tree and
		// the new one joins it.
		if (change.Property == ChildProperty)
			DockHost.ReplaceLogicalChild(this.LogicalChildren, change);
	}

	/// <inheritdoc />
	public bool RestoreToDefaultLocation(DockingWindow window)
	{
		// Prefers the tab group the user last worked in; otherwise the first tab group anywhere
		// under the host.
		var container = (this.PrimaryWindow?.ParentContainer as TabbedMdiContainer)
			?? DockTreeHelper.GetDescendantNodes<TabbedMdiContainer>(this).Select(x => x.GetNode()).FirstOrDefault();
		if (container is null)
		{
			// A child with no tab group under it is not replaced; the caller gets false instead.
			if (this.Child is not null)
				return false;

			container = this.DockHost?.DockSite?.CreateTabbedMdiContainer(this.DockHost) ?? new TabbedMdiContainer();
			this.Child = container;
		}

		// Example: with three tabs, the window goes to index 0 when the site inserts new tabs
		// first, otherwise to index 3.
		container.Windows.Insert(this.DockHost?.DockSite?.AreNewTabsInsertedBeforeExistingTabs == true ? 0 : container.Windows.Count, window);
		return true;
	}

	/// <inheritdoc />
	public void NotifyDockHostInvalidated() => this.InvalidateMeasure();

	/// <inheritdoc />
	public void BringToFront(DockingWindow window)
	{
		if (window.ParentContainer is TabbedMdiContainer container)
			container.SelectedWindow = window;
	}

	/// <inheritdoc />
	public void Remove(DockingWindow window, bool leaveBreadcrumb)
	{
		// Windows outside a tab group are ignored.
		if (window.ParentContainer is not TabbedMdiContainer container)
			return;

		if (leaveBreadcrumb)
			container.RemoveWindowLeavingBreadcrumb(window);
		else
			container.RemoveWindow(window);
	}

	/// <inheritdoc />
	public void AddRange(IEnumerable<DockingWindow> windows)
	{
		// ToArray snapshots the input so that restoring windows cannot change the sequence while
		// it is being enumerated.
		foreach (var window in windows.ToArray())
			this.RestoreToDefaultLocation(window);
	}

	/// <inheritdoc />
	public object CloneForFloatingDockHost() => new TabbedMdiHost();
}
