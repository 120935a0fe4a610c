/*
 * Carries out the layout changes of one dock site: opening, closing, placing, docking,
 * auto-hiding, floating, dragging, reordering and arranging windows. Most public operations first
 * snapshot the windows they touch and then route them through a few private steps:
 * RemoveFromLayout, PlaceWindow, TryAttachToTarget, TryRestoreFromBreadcrumbs,
 * PlaceAtDefaultLocation, DockToTarget, InsertNode and FloatWindows. They then finish with
 * CompleteOperation. Breadcrumbs left in containers record where a removed window sat, so a later
 * restore can put it back there. Dock hosts touched along the way are gathered in a set, flagged
 * as pending and flushed once at the end, after empty containers are dropped and redundant split
 * containers collapsed. State and dock-host change events come from comparing each snapshotted
 * window with its recorded values.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.Internal;

#pragma warning disable 1591

/// <summary>Contains methods for interacting with a <see cref="DockSite"/>.</summary>
[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
internal class DockLayoutManager
{
	private readonly DockSite dockSite;
	/// <summary>
	/// Dock hosts touched by the running operation. HashSet.Add returns false for a host already
	/// present, so ProcessDockHost flags each host as pending only once. FlushDockHostUpdates
	/// resets the flag on every entry and then empties the set.
	/// </summary>
	private readonly HashSet<DockHost> dockHostsThatNeedCollapseCheck = new HashSet<DockHost>();

	// Snapshots of windows taken before they take part in an operation
	private readonly Dictionary<DockingWindow, WindowSnapshot> dockingWindowRecords = new Dictionary<DockingWindow, WindowSnapshot>();

	/// <summary>Initializes a new instance of the <see cref="DockLayoutManager"/> class.</summary>
	/// <param name="dockSite">The dock site to process.</param>
	/// <exception cref="ArgumentNullException"><paramref name="dockSite"/> is <see langword="null"/>.</exception>
	public DockLayoutManager(DockSite dockSite)
	{
		// The manager is bound to one site for its whole life, and every tree search and event
		// below goes through this reference.
		this.dockSite = dockSite ?? throw new ArgumentNullException(nameof(dockSite));
	}

	/// <summary>Tries to attach a window as a tab next to the specified target.</summary>
	/// <param name="window">The <see cref="DockingWindow"/> to attach.</param>
	/// <param name="target">The target for the attach operation.</param>
	/// <param name="index">The zero-based index for the insertion.</param>
	/// <returns><see langword="true"/> if the window was attached; otherwise, <see langword="false"/>.</returns>
	private bool TryAttachToTarget(DockingWindow window, IDockTarget target, int index)
	{
		// Null input is reported as "not attached" rather than thrown, so callers such as
		// PlaceWindow fall through to breadcrumbs or the default location.
		if (window is null || target is null)
			return false;

		// A tab group target bypasses index handling entirely and lets the group choose the slot.
		if (target is DockTabGroup tabGroup)
			return tabGroup.RestoreToDefaultLocation(window);

		// Attach to a document tab container
		var targetWindow = target is DockingWindow dockingWindowTarget
			? dockingWindowTarget
			: (target as TabbedMdiContainer)?.Windows.FirstOrDefault();
		// Attaching only works beside a window that is open and sits in a document tab container.
		// A closed target or one in another container type falls through to the tool branch.
		if (targetWindow is not null && targetWindow.IsCurrentlyOpen && targetWindow.ParentContainer is TabbedMdiContainer tabbedMdiContainer)
		{
			// The new tab adopts the container's docked size, so that it keeps that size if it is
			// later split out on its own.
			window.ContainerDockedSize = tabbedMdiContainer.DockedSize;
			// Index 0 is the default that callers pass. When the site appends new tabs, 0 becomes
			// the current count. For example, with 3 tabs it becomes 3, so the window lands last.
			if (index == 0 && !dockSite.AreNewTabsInsertedBeforeExistingTabs)
				index = tabbedMdiContainer.Windows.Count;

			// The index is clamped to the valid insert range before Insert. With 3 tabs, index 7
			// becomes 3 and index -2 becomes 0.
			index = Math.Max(0, Math.Min(tabbedMdiContainer.Windows.Count, index));
			tabbedMdiContainer.Windows.Insert(index, window);

			var tabbedDockHost = tabbedMdiContainer.DockHost;
			// Any breadcrumb for this window in the same state and host is dropped, because the
			// window now has a live slot there and an old position must not be restored later.
			RemoveBreadcrumbs(window.UniqueId, window.GetStateValue(), tabbedDockHost);
			if (tabbedDockHost is not null)
				ProcessDockHost(tabbedDockHost);

			return true;
		}

		// Attach to a tool window container
		if (window is not ToolWindow toolWindow)
			return false;

		// The target may be a tool window or a tool container. For a container, its first window
		// stands in as the anchor, so an empty container cannot accept an attach.
		var targetToolWindow = target as ToolWindow
			?? (target as ToolWindowContainer)?.Windows.FirstOrDefault() as ToolWindow;
		if (targetToolWindow is null || !targetToolWindow.IsCurrentlyOpen)
			return false;

		var toolWindowContainer = targetToolWindow.ParentToolWindowContainer;
		if (toolWindowContainer is null)
			return false;

		// The steps below match the document branch: adopt the size, apply the append rule, clamp,
		// insert, drop stale breadcrumbs, and mark the host for the end-of-operation flush.
		window.ContainerDockedSize = toolWindowContainer.DockedSize;
		if (index == 0 && !dockSite.AreNewTabsInsertedBeforeExistingTabs)
			index = toolWindowContainer.Windows.Count;

		index = Math.Max(0, Math.Min(toolWindowContainer.Windows.Count, index));
		toolWindowContainer.Windows.Insert(index, toolWindow);

		var toolDockHost = toolWindowContainer.DockHost;
		RemoveBreadcrumbs(window.UniqueId, window.GetStateValue(), toolDockHost);
		if (toolDockHost is not null)
			ProcessDockHost(toolDockHost);

		return true;
	}

	/// <summary>Brings the specified window to the front of its container and optionally activates and focuses it.</summary>
	/// <param name="window">The window to process.</param>
	/// <param name="focus">Whether the window should be activated and focused.</param>
	private static void ActivateAndFocus(DockingWindow window, bool focus)
	{
		if (window is null)
			return;

		if (window.ParentContainer is DockGroupContainer groupContainer)
		{
			// Documents are brought to the front by their MDI host. Tool windows are handled next
			// by selecting their tab.
			groupContainer.MdiHost?.BringToFront(window);
		}
		else if (window is ToolWindow toolWindow && toolWindow.ParentToolWindowContainer is ToolWindowContainer toolWindowContainer)
		{
			var dockHost = toolWindowContainer.DockHost;
			// The selection change is posted to the UI dispatcher instead of being set inline, so
			// it runs after the current layout change has settled.
			if (toolWindowContainer.SelectedWindow != toolWindow)
				Dispatcher.UIThread.Post(() => toolWindowContainer.SelectedWindow = toolWindow);

			// A tool in an auto-hidden container is only visible through the popup. The popup is
			// opened unless it is already open for this exact window.
			if (toolWindowContainer.State == DockingWindowState.AutoHide
				&& dockHost is not null
				&& (!dockHost.IsAutoHidePopupOpen || dockHost.AutoHidePopupToolWindow != window))
			{
				dockHost.OpenAutoHidePopup(toolWindow);
			}
		}

		if (!focus)
			return;

		// Activation goes through the window's own dock site, which may differ from this manager's
		// site when the window is registered elsewhere.
		if (!window.IsActive && window.DockSite is DockSite windowDockSite)
			windowDockSite.ActiveWindow = window;

		// Make sure the hosting native window is active
		if (OperatingSystem.IsWindows())
			Dispatcher.UIThread.Post(() => (TopLevel.GetTopLevel(window) as WindowBase)?.Activate());

		FocusHelper.Focus(window);
	}

	/// <summary>Closes the specified windows.</summary>
	/// <param name="windows">The windows to close</param>
	/// <param name="closeReason">The reason the window is being closed.</param>
	/// <param name="force">
	/// <see langword="true"/> to force the close; otherwise, <see langword="false"/> if the closing event can cancel.
	/// </param>
	/// <param name="allowDocumentDestroy">
	/// <see langword="true"/> to allow documents to be destroyed if <see cref="DockSite.AreDocumentWindowsDestroyedOnClose"/> is true.
	/// </param>
	/// <returns><see langword="true"/> if the close was not canceled; otherwise, <see langword="false"/>.</returns>
	private bool CloseCore(IEnumerable<DockingWindow> windows, CloseOptions closeReason, bool force, bool allowDocumentDestroy)
	{
		// Closes in three phases: filter, ask, apply. The closing event covers the whole batch at
		// once, so one handler decision cancels or allows every window in it.
		if (windows is not null)
		{
			// Only windows that are open and hosted in this site are closed. An input with nothing
			// qualifying returns true without raising any event.
			var closingWindows = windows.Where(IsOpenInThisSite).ToArray();
			if (closingWindows.Length != 0)
			{
				// The single | makes RaiseWindowsClosing run even when force is true, so handlers
				// are always notified. A true result from it blocks the close unless force is set.
				if (!dockSite.RaiseWindowsClosing(closingWindows) | force)
				{
					// Destroying documents needs both the caller's permission and the site
					// setting.
					allowDocumentDestroy &= dockSite.AreDocumentWindowsDestroyedOnClose;

					foreach (var window in closingWindows)
					{
						window.SetCurrentValue(DockingWindow.CloseReasonProperty, closeReason);
						// Activation is moved before removal, while the window still has its dock
						// host. Passing the whole batch stops activation from jumping to another
						// window that is about to close.
						ActivateNextWindow(window, closingWindows);
						RemoveFromLayout(window);

						if (dockSite.PrimaryDocument == window)
						{
							// A closing primary document is replaced by the most recently active
							// open document outside the batch. The replacement is also marked
							// selected, or the primary is set to null when none remains.
							var nextDocument = dockSite.GetOpenDocuments()
								.Where(x => !closingWindows.Contains(x))
								.OrderByDescending(x => x.LastActiveDateTime)
								.FirstOrDefault();
							dockSite.PrimaryDocument = nextDocument;
							nextDocument?.SetCurrentValue(DockingWindow.IsSelectedProperty, true);
						}

						if (dockSite.ActiveWindow == window)
							dockSite.ActiveWindow = null;
					}

					// The closed event fires once, after every window in the batch has left the
					// layout.
					dockSite.RaiseWindowsClosed(closingWindows);

					if (allowDocumentDestroy)
					{
						foreach (var documentWindow in closingWindows.OfType<DocumentWindow>())
							UnregisterWindowCore(documentWindow);
					}
				}
				else
				{
					// On cancellation, windows whose IsOpen was already turned off are set back to
					// open without raising notifications, so the property matches the layout that
					// was kept.
					foreach (var window in closingWindows)
					{
						if (!window.IsOpen)
							window.SetIsOpenSilently(true);
					}

					return false;
				}
			}
		}

		return true;
	}

	/// <summary>Moves activation away from the specified window to the most recently active remaining window.</summary>
	/// <param name="window">The window that is losing activation.</param>
	/// <param name="windowsToIgnore">The windows that may not receive activation.</param>
	private void ActivateNextWindow(DockingWindow window, IEnumerable<DockingWindow> windowsToIgnore)
	{
		// Nothing happens unless the leaving window is the active one. Otherwise activation stays
		// where it is.
		if (!(window?.IsActive ?? false))
			return;

		var dockHost = window.DockHost;
		if (dockHost is null)
			return;

		var ignoredWindows = windowsToIgnore?.ToArray() ?? Array.Empty<DockingWindow>();

		// Candidates exclude the leaving window, the ignored batch and auto-hidden windows, so
		// activation never pops open an auto-hide flyout.
		bool IsCandidate(DockingWindow x)
			=> x != window && !ignoredWindows.Contains(x) && x.GetStateValue() != DockingWindowState.AutoHide;

		// The same dock host is searched first and the whole site only as a fallback, so focus
		// prefers to stay within one floating window or main area.
		var candidates = DockTreeHelper.GetDescendantNodes<DockingWindow>(dockHost, IsCandidate)
			.Select(x => x.GetNode())
			.OrderByDescending(x => x.LastActiveDateTime);
		var nextWindow = candidates.FirstOrDefault();
		if (nextWindow is null)
		{
			candidates = DockTreeHelper.GetDescendantNodes<DockingWindow>(dockSite, IsCandidate)
				.Select(x => x.GetNode())
				.OrderByDescending(x => x.LastActiveDateTime);
			nextWindow = candidates.FirstOrDefault();
		}

		if (nextWindow is not null)
		{
			// Resolve ties in last active time
			if (candidates.TakeWhile(x => x.LastActiveDateTime == nextWindow.LastActiveDateTime).ToArray().Length > 1)
			{
				var sameContainerWindows = candidates.Where(x => ReferenceEquals(x.ParentContainer, window.ParentContainer));
				if (sameContainerWindows.Any())
				{
					nextWindow = sameContainerWindows.FirstOrDefault();
				}
				else
				{
					var tabGroup = dockHost.GetMdiHost() ?? dockSite.PrimaryDockHost?.GetMdiHost();
					if (tabGroup is not null)
					{
						var primaryWindow = tabGroup.PrimaryWindow;
						if (primaryWindow is not null && candidates.Contains(primaryWindow))
							nextWindow = primaryWindow;
					}
				}
			}

			ActivateAndFocus(nextWindow, true);
			return;
		}

		// With no candidate left, keyboard focus goes to a dock host. An emptied floating host
		// passes it to the primary dock host instead, so focus does not stay in a floating window
		// with nothing to show.
		if (dockHost.IsFloating() && !candidates.Any() && dockSite.PrimaryDockHost is not null)
			dockHost = dockSite.PrimaryDockHost;

		dockHost.Focus(NavigationMethod.Unspecified, KeyModifiers.None);
	}

	/// <summary>Unregisters a window from the dock site.</summary>
	/// <param name="window">The <see cref="DockingWindow"/> to unregister.</param>
	private void UnregisterWindowCore(DockingWindow window)
	{
		if (window is not null)
		{
			// Every breadcrumb of the window in the site is removed, whatever its state or host,
			// before the window is detached from the site.
			RemoveBreadcrumbs(window.UniqueId, null, null);
			window.DockSite = null;
		}
	}

	/// <summary>Docks a window in a new container next to the specified target.</summary>
	/// <param name="window">The <see cref="DockingWindow"/> to dock.</param>
	/// <param name="target">The <see cref="IDockTarget"/> to dock the window to.</param>
	/// <param name="side">The side of the target at which to dock.</param>
	/// <returns><see langword="true"/> if successful; otherwise, <see langword="false"/>.</returns>
	private bool DockToTarget(DockingWindow window, IDockTarget target, Dock side)
	{
		if (window is null || target is null)
			return false;

		var dockHost = target.DockHost;
		if (dockHost is null)
			return false;

		// A tool window gets its own tool container unless the target is a document container, in
		// which case it is wrapped in a document container like any document.
		if (window is ToolWindow toolWindow && target is not TabbedMdiContainer)
		{
			var toolWindowContainer = dockSite.CreateToolWindowContainer(dockHost);
			toolWindowContainer.Windows.Add(toolWindow);
			// The new container becomes the node placed beside the target. InsertNode decides
			// whether that means a split beside a container or the outer edge of the host.
			InsertNode(toolWindowContainer, target, side);
		}
		else
		{
			var tabbedMdiContainer = dockSite.CreateTabbedMdiContainer(dockHost);
			tabbedMdiContainer.Windows.Add(window);
			InsertNode(tabbedMdiContainer, target, side);
		}

		return true;
	}

	/// <summary>Inserts a layout node next to the specified target.</summary>
	/// <param name="node">The node to insert.</param>
	/// <param name="target">The target of the insertion.</param>
	/// <param name="side">The side of the target at which to insert.</param>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private void InsertNode(IDockNode node, IDockTarget target, Dock side)
	{
		// Non-control nodes are ignored. Everything below works on the control, which may be
		// swapped for a fresh document container.
		if (node is not Control control)
			return;

		var handled = false;
		var dockHost = target as DockHost;
		if (dockHost is null)
		{
			// A window target is resolved to its parent container, so docking beside a window
			// means docking beside its whole tab container.
			var targetContainer = target as ContainerDockNode ?? (target as DockingWindow)?.ParentContainer as ContainerDockNode;
			if (targetContainer is not null)
			{
				dockHost = targetContainer.DockHost;
				if (dockHost is not null)
				{
					// Beside a document container, the inserted node is rebuilt as one new
					// document container. Each window found in the node is removed from its old
					// parent and added to the new one, and the moved windows take the node's
					// docked size.
					var isDocumentTarget = targetContainer is TabbedMdiContainer;
					if (isDocumentTarget)
					{
						// Documents are moved into a tabbed container
						var tabbedMdiContainer = dockSite.CreateTabbedMdiContainer(dockHost);
						var dockedSize = node is ContainerDockNode containerNode ? containerNode.DockedSize : tabbedMdiContainer.DockedSize;
						foreach (var window in DockTreeHelper.GetDescendantNodes<DockingWindow>(node, null).Select(x => x.GetNode()).ToArray())
						{
							if (window is not null && (window.ParentContainer?.RemoveWindow(window) ?? false))
							{
								window.ContainerDockedSize = dockedSize;
								tabbedMdiContainer.Windows.Add(window);
							}
						}
						control = tabbedMdiContainer;
					}

					// The common case: the target sits inside a split container, and the node
					// becomes a sibling right before or after it.
					var location = SplitContainer.FindSplitContainerAndChild(targetContainer as Control);
					if (location is not null)
					{
						var splitContainer = location.Item1;
						var child = location.Item2;
						if (splitContainer is not null && child is not null)
						{
							ProcessDockHost(dockHost);
							var index = splitContainer.Children.IndexOf(child);

							// Nest a new split container when the orientation doesn't match the side
							if ((splitContainer.Orientation == Orientation.Horizontal && side is Dock.Top or Dock.Bottom)
								|| (splitContainer.Orientation == Orientation.Vertical && side is Dock.Left or Dock.Right))
							{
								var nestedSplitContainer = DockSite.CreateSplitContainer(dockHost, side is Dock.Left or Dock.Right ? Orientation.Horizontal : Orientation.Vertical);
								splitContainer.ReplaceChild(index, nestedSplitContainer);
								nestedSplitContainer.Children.Add(child);
								nestedSplitContainer.ApplyTemplate();
								splitContainer = nestedSplitContainer;
								index = 0;
							}

							// Right and Bottom insert after the target, Left and Top before it, at
							// the target's own index.
							if (side is Dock.Right or Dock.Bottom)
								index++;

							splitContainer.InsertChild(index, control);
							handled = true;
						}
					}
					else if (isDocumentTarget)
					{
						// A document container that is the direct child of the MDI host has no
						// split parent. The host's child is replaced by a new split that holds the
						// old child and the node.
						var entry = DockTreeHelper.GetDescendantNodes<ContainerDockNode>(dockHost, x => ReferenceEquals(x, targetContainer)).FirstOrDefault();
						if (entry?.GetParentNode() is TabbedMdiHost tabbedMdiHost)
						{
							ProcessDockHost(dockHost);
							var existingChild = tabbedMdiHost.Child;
							if (existingChild is not null)
							{
								var splitContainer = DockSite.CreateSplitContainer(dockHost, side is Dock.Left or Dock.Right ? Orientation.Horizontal : Orientation.Vertical);
								try
								{
									// The host's child is swapped while its child-change handling
									// is switched off, and the finally clause switches it back
									// even if the assignment throws.
									tabbedMdiHost.SetChildChangeSuppressed(true);
									tabbedMdiHost.Child = splitContainer;
								}
								finally
								{
									tabbedMdiHost.SetChildChangeSuppressed(false);
								}

								splitContainer.Children.Add(existingChild);
								var index = 0;
								if (side is Dock.Right or Dock.Bottom)
									index++;

								splitContainer.InsertChild(index, control);
								splitContainer.ApplyTemplate();
							}
							else
								tabbedMdiHost.Child = control;

							handled = true;
						}
					}
				}
			}
			else if (target is not null)
				dockHost = target.DockHost;
		}

		// Any target that resolved to a dock host gets flagged and relaid out. The remaining steps
		// apply only when no sibling placement succeeded, and dock the node at the host's outer
		// edge.
		if (dockHost is not null)
		{
			ProcessDockHost(dockHost);
			InvalidateDockHost(dockHost);
			if (handled)
				return;

			// Dock at the outer edge of the dock host
			var existingChild = dockHost.Child;
			var rootSplitContainer = existingChild as SplitContainer;
			// A new root split is created when the host's child is not a split or has the wrong
			// orientation. The old child becomes its first item. For example, a vertical root with
			// side Left gets wrapped in a horizontal root.
			if (rootSplitContainer is null
				|| (rootSplitContainer.Orientation == Orientation.Horizontal && side is Dock.Top or Dock.Bottom)
				|| (rootSplitContainer.Orientation == Orientation.Vertical && side is Dock.Left or Dock.Right))
			{
				var newSplitContainer = DockSite.CreateSplitContainer(dockHost, side is Dock.Left or Dock.Right ? Orientation.Horizontal : Orientation.Vertical);
				try
				{
					dockHost.SetChildChangeSuppressed(true);
					dockHost.Child = newSplitContainer;
				}
				finally
				{
					dockHost.SetChildChangeSuppressed(false);
				}

				if (existingChild is not null)
					newSplitContainer.Children.Add(existingChild);

				newSplitContainer.ApplyTemplate();
				rootSplitContainer = newSplitContainer;
			}

			// Left and Top insert at the start of the root split and Right and Bottom at its end,
			// so the node hugs the outer edge of the host.
			var insertIndex = side is Dock.Left or Dock.Top ? 0 : rootSplitContainer.Children.Count;
			rootSplitContainer.InsertChild(insertIndex, control);
		}
	}

	/// <summary>Finishes an operation by cleaning up the layout and raising change notifications.</summary>
	private void CompleteOperation()
	{
		// The order is significant. Containers are pruned first, so that window state and events
		// reflect the final tree. Pending hosts are flushed before measuring. Activation and the
		// primary document are fixed last, once the windows have settled.
		CleanUpDockHosts();
		UpdateWindowStates();
		RaiseStateChanged();
		FlushDockHostUpdates();
		dockSite.InvalidateMeasure();
		EnsureActiveWindow();
		SyncPrimaryDocument();
		RaiseDockHostChanged();
	}

	/// <summary>Replaces an active window that no longer belongs to the dock site.</summary>
	private void EnsureActiveWindow()
	{
		var activeWindow = dockSite.ActiveWindow;
		// An active window that is still registered with this site is left alone. Only a window
		// whose DockSite changed, for example after an unregister, is replaced.
		if (activeWindow is null || activeWindow.DockSite == dockSite)
			return;

		DockingWindow replacementWindow = null;
		// When the orphaned window was the primary document, the most recent open document becomes
		// primary and is preferred as the new active window. Otherwise the most recently active
		// open window of any kind is used.
		if (activeWindow == dockSite.PrimaryDocument)
		{
			replacementWindow = dockSite.GetOpenDocuments().OrderByDescending(x => x.LastActiveDateTime).FirstOrDefault();
			dockSite.PrimaryDocument = replacementWindow;
		}

		replacementWindow ??= dockSite.GetOpenWindows().OrderByDescending(x => x.LastActiveDateTime).FirstOrDefault();

		dockSite.ActiveWindow = replacementWindow;
		if (replacementWindow is not null)
			ActivateAndFocus(replacementWindow, false);
	}

	/// <summary>
	/// Forces the host to recompute layout immediately. A null host is ignored so callers can pass
	/// possibly missing hosts.
	/// </summary>
	private static void InvalidateDockHost(DockHost dockHost)
	{
		if (dockHost is not null)
			dockHost.InvalidateLayout(true);
	}

	/// <summary>Floats the specified windows in a new floating dock host.</summary>
	/// <param name="windows">The windows to float.</param>
	/// <param name="locationOnScreen">The optional location of the floating window.</param>
	/// <param name="size">The optional size of the floating window.</param>
	/// <param name="asTools">Whether the windows are floated as tool windows; otherwise, in a floating workspace.</param>
	/// <returns><see langword="true"/> if the windows were floated; otherwise, <see langword="false"/>.</returns>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	private bool FloatWindows(IEnumerable<DockingWindow> windows, Point? locationOnScreen, Size? size, bool asTools)
	{
		// Floats a batch in one new floating host, or restores it into an existing floating host
		// found through a breadcrumb. Returns false without moving any window when no usable host
		// can be built.
		if (windows is null)
			return false;

		var windowArray = windows.ToArray();
		var firstWindow = windowArray.FirstOrDefault();
		// The selected window, or else the first one, decides the size and the auto-size rule. The
		// first window alone decides the restore lookup.
		var primaryWindow = windowArray.FirstOrDefault(x => x.IsSelected) ?? firstWindow;
		if (primaryWindow is null)
			return false;

		// Try to restore into an existing floating dock host
		if (!locationOnScreen.HasValue && !size.HasValue)
		{
			var uniqueId = firstWindow.UniqueId;
			var state = asTools ? DockingWindowState.Docked : DockingWindowState.Document;
			foreach (var entry in DockTreeHelper.GetDescendantNodesOfRoots<OrderedDockWindow>(dockSite.FloatingDockHosts, x => x.UniqueId == uniqueId))
			{
				if (entry.GetParentNode() is DockHostItem hostItem && hostItem.State == state)
				{
					var existingDockHost = hostItem.DockHost;
					if (existingDockHost is not null)
					{
						RemoveFromLayout(firstWindow);
						if (TryRestoreFromBreadcrumbs(firstWindow, existingDockHost, state, null))
						{
							RemoveBreadcrumbs(firstWindow.UniqueId, null, firstWindow.DockHost);

							// The other windows follow the first one at increasing indices, and
							// the first window consumes index 0. For [A, B, C], B is placed at
							// index 1 and C at index 2 beside A.
							var index = 0;
							foreach (var window in windowArray)
							{
								if (window != firstWindow)
								{
									PlaceWindow(window, firstWindow, null, null, index);
									RemoveBreadcrumbs(window.UniqueId, null, window.DockHost);
								}
								index++;
							}

							return true;
						}
					}
				}
			}
		}

		// Determine the floating size
		var floatingSize = size;
		if (!floatingSize.HasValue)
		{
			var parentContainer = primaryWindow.ParentContainer;
			// The parent container's current bounds are used when laid out, with each side raised
			// to at least min(100, resolved max). For example, a 300x40 container with no tight
			// max yields 300x100. An unlaid-out container falls back to the stored docked size.
			if (parentContainer is not null && parentContainer.Bounds.Width > 0d && parentContainer.Bounds.Height > 0d)
			{
				floatingSize = new Size(
					Math.Max(Math.Min(100d, primaryWindow.ContainerMaxSizeResolved.Width), parentContainer.Bounds.Width),
					Math.Max(Math.Min(100d, primaryWindow.ContainerMaxSizeResolved.Height), parentContainer.Bounds.Height));
			}

			if (!floatingSize.HasValue)
				floatingSize = primaryWindow.ContainerDockedSize;

			if (asTools)
			{
				// Tool floats add a 1-pixel border on each side, so a 300x200 size becomes
				// 302x202.
				var borderThickness = 1d;
				floatingSize = new Size(floatingSize.Value.Width + 2d * borderThickness, floatingSize.Value.Height + 2d * borderThickness);
			}
		}

		var floatingDockHost = dockSite.CreateFloatingDockHost();
		floatingDockHost.SetFloatingSize(floatingSize.Value);
		if (locationOnScreen.HasValue)
			floatingDockHost.SetFloatingLocation(locationOnScreen.Value);

		// The new host is flagged before content is added, so the final flush updates its title,
		// layout kind and state.
		ProcessDockHost(floatingDockHost);
		var floatingWindow = dockSite.CreateFloatingWindow(floatingDockHost, null, default(Vector), false);

		if (asTools)
		{
			var toolWindowContainer = dockSite.CreateToolWindowContainer(floatingDockHost);
			floatingDockHost.Child = toolWindowContainer;
			foreach (var window in windowArray)
			{
				RemoveFromLayout(window);
				toolWindowContainer.Windows.Add(window);
				RemoveBreadcrumbs(window.UniqueId, window.GetStateValue(), floatingDockHost);
			}
		}
		else
		{
			// Floating documents need a tabbed MDI host whose clone can live inside the new
			// workspace. If any of the MDI host, workspace or clone is missing, the method returns
			// false before any window has been moved.
			var mdiHost = dockSite.MdiHost;
			if (mdiHost is null)
				return false;

			var workspace = dockSite.CreateWorkspace();
			if (workspace is null)
				return false;

			if (mdiHost.CloneForFloatingDockHost() is not TabbedMdiHost tabbedMdiHost)
				return false;

			workspace.Content = tabbedMdiHost;
			floatingDockHost.Child = workspace;

			var tabbedMdiContainer = dockSite.CreateTabbedMdiContainer(floatingDockHost);
			tabbedMdiHost.Child = tabbedMdiContainer;
			foreach (var window in windowArray)
			{
				RemoveFromLayout(window);
				tabbedMdiContainer.Windows.Add(window);
				RemoveBreadcrumbs(window.UniqueId, window.GetStateValue(), floatingDockHost);
			}
		}

		// Auto-size floating windows that have SizeToContentModes.Floating turned on
		var autoSize = !size.HasValue && primaryWindow.SizeToContentModes.HasFlag(SizeToContentModes.Floating);
		floatingWindow.ShowFloatingWindow(true, true, autoSize);

		return true;
	}

	/// <summary>Calculates the docking side for a window.</summary>
	/// <param name="window">The window to calculate the side for.</param>
	/// <returns>The docking side, or <see cref="Dock.Right"/> if it could not be determined.</returns>
	private static Dock CalculateDockSide(ToolWindow window)
		=> window.GetCurrentSide() ?? Dock.Right;

	/// <summary>Retrieves the outermost tool window container of a dock host on the specified side.</summary>
	/// <param name="dockHost">The current <see cref="DockHost"/>.</param>
	/// <param name="side">The side whose container should be retrieved.</param>
	/// <returns>The found tool window container; otherwise, <see langword="null"/>.</returns>
	private static ToolWindowContainer GetHaloToolWindowContainer(DockHost dockHost, Dock side)
	{
		// Scans the halo, the run of tool containers at one edge of the split that holds the
		// workspace. It returns the first non-empty container from that edge, or the innermost of
		// a run of empty ones, or null.
		ToolWindowContainer result = null;

		if (dockHost is not null)
		{
			var splitContainer = dockHost.Child as SplitContainer;

			// Verify the tool halo has the correct orientation, otherwise pop out one level
			if (splitContainer?.ContainsWorkspace == true)
			{
				var orientation = side is Dock.Left or Dock.Right
					? Orientation.Horizontal
					: Orientation.Vertical;
				if (splitContainer.Orientation != orientation)
				{
					splitContainer = splitContainer.Children
						.OfType<SplitContainer>()
						.FirstOrDefault(x => x.Orientation == orientation && x.ContainsWorkspace);
				}
			}

			if (splitContainer is not null)
			{
				if (side == Dock.Left || side == Dock.Top)
				{
					// Loop from the first of the parent halo, looking for the correct side
					for (var i = 0; i < splitContainer.Children.Count; i++)
					{
						// The scan stops at the first non-tool child. For children [empty tool
						// container, tool container with 2 windows, workspace] and Left, the
						// result is the second item. For [empty, workspace], it is the empty one.
						if (splitContainer.Children[i] is not ToolWindowContainer toolWindowContainer)
							break;

						result = toolWindowContainer;

						if (toolWindowContainer.Windows.Count != 0)
							break;
					}
				}
				else
				{
					// Loop from the end of the parent halo, looking for the correct side
					for (var i = splitContainer.Children.Count - 1; i >= 0; i--)
					{
						if (splitContainer.Children[i] is not ToolWindowContainer toolWindowContainer)
							break;

						result = toolWindowContainer;

						if (toolWindowContainer.Windows.Count != 0)
							break;
					}
				}
			}
		}

		return result;
	}

	/// <summary>Retrieves the unique identifiers of the windows and breadcrumbs within the specified dock host.</summary>
	/// <param name="dockHost">The <see cref="DockHost"/> to examine.</param>
	/// <returns>The unique identifiers.</returns>
	private static IEnumerable<Guid> GetWindowIds(DockHost dockHost)
	{
		if (dockHost is null)
			yield break;

		// When the host holds deferred content that is itself a single window, only that window's
		// id is returned. Otherwise the containers under the host are enumerated.
		IDockNode rootNode = (dockHost.HasDeferredContent() ? dockHost.GetDeferredContent() : null) ?? dockHost;
		if (rootNode is DockingWindow rootWindow)
		{
			yield return rootWindow.UniqueId;
			yield break;
		}

		foreach (var entry in DockTreeHelper.GetDescendantNodes<DockingWindowContainerBase>(dockHost, null))
		{
			IDockNode containerNode = entry?.GetNode();
			var childNodes = containerNode?.ChildNodes;
			if (childNodes is null)
				continue;

			// Both live windows and breadcrumbs contribute ids, so a caller can drop breadcrumbs
			// for everything that leaves this host.
			foreach (var childNode in childNodes)
			{
				if (childNode is DockingWindow window)
					yield return window.UniqueId;
				else if (childNode is OrderedDockWindow item)
					yield return item.UniqueId;
			}
		}
	}

	/// <summary>Marks a <see cref="DockHost"/> as needing an update at the end of the operation.</summary>
	/// <param name="dockHost">The <see cref="DockHost"/> to process.</param>
	private void ProcessDockHost(DockHost dockHost)
	{
		// The first call for a host in an operation flags it pending. Later calls are no-ops until
		// FlushDockHostUpdates clears the set.
		if (dockHost is not null && dockHostsThatNeedCollapseCheck.Add(dockHost))
			dockHost.SetLayoutUpdatePending(true);
	}

	private void TakeSnapshot(DockingWindow window)
	{
		// Only the first snapshot per window is recorded. Later calls keep the earlier dock host
		// and state, so change events compare against the oldest recorded values.
		if (window is not null && !dockingWindowRecords.ContainsKey(window))
			dockingWindowRecords[window] = new WindowSnapshot(window);
	}

	private void TakeSnapshots(IEnumerable<DockingWindow> windows)
	{
		if (windows is not null)
		{
			foreach (var window in windows)
				TakeSnapshot(window);
		}
	}

	/// <summary>Places a window at a target, at its breadcrumbs, or at its default location.</summary>
	/// <param name="window">The window to place.</param>
	/// <param name="target">The optional target.</param>
	/// <param name="state">The optional state; otherwise the window's current state is used.</param>
	/// <param name="side">The optional side.</param>
	/// <param name="index">The index used when attaching to the target.</param>
	private void PlaceWindow(DockingWindow window, IDockTarget target, DockingWindowState? state, Dock? side, int index)
	{
		if (window is null)
			return;

		// Places a window in this order: the explicit target, then its breadcrumbs, then its
		// default location. A null state keeps the window's current state.
		var targetState = state ?? window.GetStateValue();
		var targetDockHost = target as DockHost;
		if (window.IsCurrentlyOpen)
		{
			// When an open window changes state without an explicit host, the current host is
			// reused. The exception is a move to Document where the current host has no MDI host,
			// which goes to the primary dock host instead.
			if (targetDockHost is null && window.GetStateValue() != targetState)
			{
				var currentDockHost = window.DockHost;
				if (currentDockHost is not null)
				{
					targetDockHost = targetState == DockingWindowState.Document && currentDockHost.GetMdiHost() is null
						? dockSite.PrimaryDockHost
						: currentDockHost;
				}
			}

			// The window is taken out of the layout first, which leaves a breadcrumb for its old
			// spot and clears IsOpen before it is placed again.
			RemoveFromLayout(window);
		}

		if (target is null || !TryAttachToTarget(window, target, index))
		{
			if (!TryRestoreFromBreadcrumbs(window, targetDockHost, targetState, side))
				PlaceAtDefaultLocation(window, targetDockHost, targetState, side);
		}

		// The window's new host, read after placement, is flagged. The old host was already
		// flagged by RemoveFromLayout.
		ProcessDockHost(window.DockHost);
	}

	private void CleanUpDockHosts()
	{
		foreach (var dockHost in dockSite.GetDockHosts())
		{
			if (dockHost is not null)
				CleanUpDockHost(dockHost);
		}
	}

	/// <summary>
	/// Iterates backwards so that RemoveAt does not shift the items still to be checked. Containers
	/// that still hold breadcrumbs survive so that auto-hide restores keep their place.
	/// </summary>
	private static void RemoveEmptyContainers(Collection<ToolWindowContainer> containers)
	{
		for (var i = containers.Count - 1; i >= 0; i--)
		{
			if (!containers[i].HasWindowsOrBreadcrumbs())
				containers.RemoveAt(i);
		}
	}

	/// <summary>Removes empty containers and collapses needless split containers within a dock host.</summary>
	/// <param name="dockHost">The <see cref="DockHost"/> to clean up.</param>
	private void CleanUpDockHost(DockHost dockHost)
	{
		if (dockHost is null)
			return;

		// Auto-hide edge containers are pruned first. The main child tree is then collapsed from
		// its root.
		RemoveEmptyContainers(dockHost.AutoHideLeftContainers);
		RemoveEmptyContainers(dockHost.AutoHideTopContainers);
		RemoveEmptyContainers(dockHost.AutoHideRightContainers);
		RemoveEmptyContainers(dockHost.AutoHideBottomContainers);

		if (dockHost.Child is SplitContainer splitContainer)
		{
			CollapseSplitContainer(splitContainer);

			// After collapsing, an empty root split clears the host's child. A root split with one
			// child is replaced by that child.
			var childCount = splitContainer.Children.Count;
			if (childCount == 0)
			{
				dockHost.Child = null;
			}
			else if (childCount == 1)
			{
				var onlyChild = splitContainer.Children[0];
				if (onlyChild is ContainerDockNode containerNode)
				{
					// The surviving child adopts the split's actual extent along the split
					// direction. For example, a horizontal split 600 wide holding a child docked
					// at 200x400 makes it 600x400.
					containerNode.DockedSize = splitContainer.Orientation == Orientation.Horizontal
						? new Size(splitContainer.Bounds.Width, containerNode.DockedSize.Height)
						: new Size(containerNode.DockedSize.Width, splitContainer.Bounds.Height);
				}

				try
				{
					// The child is detached with teardown suppressed, because it is immediately
					// reattached as the host's child, and the finally clause restores the flag.
					splitContainer.SetTeardownSuppressed(true);
					splitContainer.Children.RemoveAt(0);
				}
				finally
				{
					splitContainer.SetTeardownSuppressed(false);
				}

				dockHost.Child = onlyChild;
			}
		}
		else if (dockHost.Child is ToolWindowContainer toolWindowContainer)
		{
			if (!toolWindowContainer.HasWindowsOrBreadcrumbs())
				dockHost.Child = null;
		}
		else if (dockHost.Child is Workspace workspace)
		{
			CleanUpWorkspace(workspace);
		}
	}

	/// <summary>Removes empty children of a split container and merges nested split containers where possible.</summary>
	/// <param name="splitContainer">The <see cref="SplitContainer"/> to collapse.</param>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private void CollapseSplitContainer(SplitContainer splitContainer)
	{
		if (splitContainer is null)
			return;

		// Walks children from the end so that removals and replacements at index do not disturb
		// the positions still to be visited. Nested splits are collapsed depth first.
		for (var index = splitContainer.Children.Count - 1; index >= 0; index--)
		{
			var child = splitContainer.Children[index];
			if (child is SplitContainer childSplitContainer)
			{
				CollapseSplitContainer(childSplitContainer);

				var childCount = childSplitContainer.Children.Count;
				if (childCount == 0)
				{
					splitContainer.Children.RemoveAt(index);
				}
				else if (childCount == 1)
				{
					// Replace the nested split container with its only child
					var onlyChild = childSplitContainer.Children[0];
					if (onlyChild is ContainerDockNode containerNode)
					{
						containerNode.DockedSize = childSplitContainer.Orientation == Orientation.Horizontal
							? new Size(childSplitContainer.Bounds.Width, containerNode.DockedSize.Height)
							: new Size(containerNode.DockedSize.Width, childSplitContainer.Bounds.Height);
					}

					try
					{
						splitContainer.SetTeardownSuppressed(true);
						splitContainer.Children.RemoveAt(index);
					}
					finally
					{
						splitContainer.SetTeardownSuppressed(false);
					}

					try
					{
						childSplitContainer.SetTeardownSuppressed(true);
						childSplitContainer.Children.RemoveAt(0);
					}
					finally
					{
						childSplitContainer.SetTeardownSuppressed(false);
					}

					splitContainer.Children.Insert(index, onlyChild);
				}
				else if (splitContainer.Orientation == childSplitContainer.Orientation)
				{
					// Merge the children of a nested split container with the same orientation
					var grandChildren = childSplitContainer.Children.ToArray();
					try
					{
						splitContainer.SetTeardownSuppressed(true);
						splitContainer.Children.RemoveAt(index);
					}
					finally
					{
						splitContainer.SetTeardownSuppressed(false);
					}

					foreach (var grandChild in grandChildren)
					{
						try
						{
							childSplitContainer.SetTeardownSuppressed(true);
							childSplitContainer.Children.Remove(grandChild);
						}
						finally
						{
							childSplitContainer.SetTeardownSuppressed(false);
						}

						// index++ also advances the outer loop variable. The backward walk
						// therefore resumes at the last inserted grandchild and steps through the
						// merged items again.
						splitContainer.Children.Insert(index++, grandChild);
					}
				}
			}
			else if (child is ToolWindowContainer toolWindowContainer)
			{
				// Containers are removed only when they have neither windows nor breadcrumbs.
				// Containers that are empty but hold breadcrumbs remain as restore slots.
				if (!toolWindowContainer.HasWindowsOrBreadcrumbs())
					splitContainer.Children.RemoveAt(index);
			}
			else if (child is TabbedMdiContainer tabbedMdiContainer)
			{
				if (!tabbedMdiContainer.HasWindowsOrBreadcrumbs())
					splitContainer.Children.RemoveAt(index);
			}
			else if (child is Workspace workspace)
			{
				CleanUpWorkspace(workspace);
			}
		}
	}

	/// <summary>
	/// Applies the same collapse rules to the layout inside an MDI host: an empty split clears the
	/// child, a single-child split is replaced by that child, and an empty document container is
	/// removed.
	/// </summary>
	private void CleanUpMdiHost(TabbedMdiHost tabbedMdiHost)
	{
		if (tabbedMdiHost is null)
			return;

		if (tabbedMdiHost.Child is SplitContainer splitContainer)
		{
			CollapseSplitContainer(splitContainer);

			var childCount = splitContainer.Children.Count;
			if (childCount == 0)
			{
				tabbedMdiHost.Child = null;
			}
			else if (childCount == 1)
			{
				var onlyChild = splitContainer.Children[0];
				if (onlyChild is ContainerDockNode containerNode)
				{
					containerNode.DockedSize = splitContainer.Orientation == Orientation.Horizontal
						? new Size(splitContainer.Bounds.Width, containerNode.DockedSize.Height)
						: new Size(containerNode.DockedSize.Width, splitContainer.Bounds.Height);
				}

				splitContainer.SetTeardownSuppressed(true);
				splitContainer.Children.RemoveAt(0);
				splitContainer.SetTeardownSuppressed(false);

				tabbedMdiHost.Child = onlyChild;
			}
		}
		else if (tabbedMdiHost.Child is TabbedMdiContainer tabbedMdiContainer)
		{
			if (!tabbedMdiContainer.HasWindowsOrBreadcrumbs())
				tabbedMdiHost.Child = null;
		}
	}

	private void CleanUpWorkspace(Workspace workspace)
	{
		if (workspace?.Content is TabbedMdiHost tabbedMdiHost)
			CleanUpMdiHost(tabbedMdiHost);
	}

	private void PrepareWindowsForOpen(IEnumerable<DockingWindow> windows)
	{
		if (windows is not null)
		{
			foreach (var window in windows)
			{
				// Each window is attached to the site before the opening event, so handlers see
				// them as members of this site.
				if (window is not null)
					dockSite.AttachWindow(window);
			}
		}

		dockSite.RaiseWindowsOpening(windows);
	}

	private void RaiseDockHostChanged()
	{
		// Reports windows whose current dock host differs from the host recorded in their
		// snapshot, for example one moved from the main host into a floating host.
		var changedWindows = dockingWindowRecords
			.Where(x => x.Key.DockHost != x.Value.GetDockHost())
			.Select(x => x.Key)
			.ToArray();
		if (changedWindows.Length != 0)
			dockSite.RaiseWindowsDockHostChanged(changedWindows);
	}

	private void RaiseStateChanged()
	{
		// Reports windows whose current state differs from the state recorded in their snapshot,
		// for example one changed from Docked to AutoHide.
		var changedWindows = dockingWindowRecords
			.Where(x => x.Key.GetStateValue() != x.Value.GetState())
			.Select(x => x.Key)
			.ToArray();
		if (changedWindows.Length != 0)
			dockSite.RaiseWindowsStateChanged(changedWindows);
	}

	/// <summary>Removes breadcrumbs from the dock site.</summary>
	/// <param name="includeDocuments">Whether document breadcrumbs are removed, too.</param>
	private void ClearBreadcrumbs(bool includeDocuments)
	{
		foreach (var entry in DockTreeHelper.GetDescendantNodes<OrderedDockWindow>(dockSite, null))
		{
			var item = entry.GetNode();
			if (item is null)
				continue;

			var window = dockSite.FindWindow(item.UniqueId);
			// Tool breadcrumbs are always cleared and document breadcrumbs only on request. The
			// kind comes from the live window when it is found, otherwise from the site's record
			// of known tool ids.
			if (includeDocuments || (window is not null ? window is ToolWindow : dockSite.IsKnownWindow(item.UniqueId, DockingWindowItemKind.Tool)))
			{
				if (entry.GetParentNode() is DockHostItem hostItem)
				{
					var dockHost = hostItem.DockHost;
					if (dockHost is not null)
						ProcessDockHost(dockHost);

					hostItem.RemoveBreadcrumb(item);
				}
			}
		}
	}

	/// <summary>Removes the breadcrumbs of a window.</summary>
	/// <param name="uniqueId">The unique identifier of the window.</param>
	/// <param name="state">The optional state whose breadcrumbs are removed.</param>
	/// <param name="dockHost">The optional dock host that limits the search.</param>
	private void RemoveBreadcrumbs(Guid uniqueId, DockingWindowState? state, DockHost dockHost)
	{
		IList<NodeEntry<OrderedDockWindow>> entries;
		if (dockHost is not null)
		{
			// The search scope is narrowed by the host. A non-floating host is searched alone. A
			// floating host widens the search to all floating hosts, and a null host searches the
			// whole site.
			entries = dockHost.IsNotFloating()
				? DockTreeHelper.GetDescendantNodes<OrderedDockWindow>(dockHost, x => x.UniqueId == uniqueId)
				: DockTreeHelper.GetDescendantNodesOfRoots<OrderedDockWindow>(dockSite.FloatingDockHosts, x => x.UniqueId == uniqueId);
		}
		else
			entries = DockTreeHelper.GetDescendantNodes<OrderedDockWindow>(dockSite, x => x.UniqueId == uniqueId);

		foreach (var entry in entries)
		{
			if (entry.GetParentNode() is DockHostItem hostItem)
			{
				// With a state given, only breadcrumbs in containers of that state are removed.
				// For example, an AutoHide breadcrumb survives a Docked removal.
				if (state.HasValue && hostItem.State != state.Value)
					continue;

				var hostDockHost = hostItem.DockHost;
				if (hostDockHost is not null)
					ProcessDockHost(hostDockHost);

				hostItem.RemoveBreadcrumb(entry.GetNode());
			}
		}
	}

	/// <summary>Removes a window from its current place in the layout.</summary>
	/// <param name="window">The window to remove.</param>
	private void RemoveFromLayout(DockingWindow window)
	{
		if (window is null)
			return;

		var dockHost = window.DockHost;
		// The old host is flagged before the window leaves it, because afterward the window no
		// longer points at it.
		ProcessDockHost(dockHost);

		switch (window.GetStateValue())
		{
			case DockingWindowState.Docked:
			case DockingWindowState.AutoHide:
				if (window is ToolWindow toolWindow)
				{
					// Older breadcrumbs of the same state are cleared before the container leaves
					// a new one at the window's slot. Reversing the two calls would delete the new
					// breadcrumb.
					RemoveBreadcrumbs(window.UniqueId, window.GetStateValue(), dockHost);

					// An auto-hide popup currently showing this window is closed, so the popup
					// does not show a window that has left its container.
					if (window.GetStateValue() == DockingWindowState.AutoHide && dockSite.AutoHidePopupToolWindow == window)
						dockSite.CloseAutoHidePopups(true);

					var toolWindowContainer = toolWindow.ParentToolWindowContainer;
					if (toolWindowContainer is not null)
					{
						toolWindowContainer.RemoveWindowLeavingBreadcrumb(toolWindow);
						toolWindowContainer.UpdateLayout();
					}
				}
				break;

			// Documents are removed through their MDI host, with breadcrumbs cleaned the same way.
			// Floating and other states fall through, and only IsOpen is cleared for them.
			case DockingWindowState.Document:
				if (window.ParentContainer is DockGroupContainer groupContainer)
				{
					var mdiHost = groupContainer.MdiHost;
					if (mdiHost is not null)
					{
						RemoveBreadcrumbs(window.UniqueId, window.GetStateValue(), dockHost);
						mdiHost.Remove(window, true);
						(mdiHost as Layoutable)?.UpdateLayout();
					}
				}
				break;
		}

		window.SetCurrentValue(DockingWindow.IsOpenProperty, false);
	}

	/// <summary>Places a window at its default location.</summary>
	/// <param name="window">The window to place.</param>
	/// <param name="targetDockHost">The optional target dock host.</param>
	/// <param name="state">The state of the window.</param>
	/// <param name="side">The optional side.</param>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	private void PlaceAtDefaultLocation(DockingWindow window, DockHost targetDockHost, DockingWindowState state, Dock? side)
	{
		// The default location runs in this order: resolve a host, let two events adjust the
		// request, then float, use the event's target, use the MDI host for documents, or use the
		// tool's dock side.
		var windowSuppliedHost = targetDockHost is not null;

		if (targetDockHost is null)
		{
			// Documents prefer the workspace dock host and tools the primary dock host. If neither
			// is present yet, the template is applied once and the lookup repeated before the
			// method throws.
			targetDockHost = (state == DockingWindowState.Document ? dockSite.WorkspaceDockHost : null)
				?? dockSite.PrimaryDockHost;
		}

		if (targetDockHost is null)
		{
			dockSite.ApplyTemplate();
			targetDockHost = (state == DockingWindowState.Document ? dockSite.WorkspaceDockHost : null)
				?? dockSite.PrimaryDockHost;
		}

		if (targetDockHost is null)
			throw new InvalidOperationException("Cannot open windows since no target DockHost was found.  This scenario could occur if the DockSite hasn't yet been loaded, since a primary DockHost is injected in its template.  Make sure all docking operations occur after the DockSite has loaded.");

		var eventArgs = new DockingWindowDefaultLocationEventArgs(window, state);
		var windowGroupName = window.WindowGroupName;
		if (!string.IsNullOrEmpty(windowGroupName))
		{
			// A window in a named group defaults to docking beside the most recently active other
			// open window of the same group and state.
			eventArgs.Target = DockTreeHelper.GetDescendantNodes<DockingWindow>(dockSite,
					x => x != window && x.IsCurrentlyOpen && x.GetStateValue() == state && x.WindowGroupName == windowGroupName)
				.OrderByDescending(x => x.GetNode().LastActiveDateTime)
				.Select(x => x.GetNode())
				.FirstOrDefault();
		}
		// Floating is suggested only when the caller supplied no host and the window reports
		// IsFloating.
		eventArgs.ShouldFloat = !windowSuppliedHost && window.IsFloating;
		window.RaiseDefaultLocationRequested(eventArgs);

		// A fresh args object carries the first handler's choices (window, state, floating, side,
		// target) into the site-level event, so the site handler sees and can override them.
		eventArgs = new DockingWindowDefaultLocationEventArgs(eventArgs.Window ?? window, eventArgs.State)
		{
			ShouldFloat = eventArgs.ShouldFloat,
			Side = eventArgs.Side,
			Target = eventArgs.Target,
		};
		dockSite.RaiseWindowDefaultLocationRequested(eventArgs);

		if (eventArgs.ShouldFloat)
		{
			// Floating as a tool is tried only for tool windows headed for Docked or AutoHide.
			// Otherwise, or if that fails, document floating is tried when the site uses a tabbed
			// MDI host.
			if (window is ToolWindow && (eventArgs.State == DockingWindowState.Docked || eventArgs.State == DockingWindowState.AutoHide))
			{
				if (FloatWindows(new SingleItemList<DockingWindow>(window), eventArgs.FloatingLocation, null, true))
					return;
			}

			if (dockSite.MdiHost is TabbedMdiHost)
			{
				if (FloatWindows(new SingleItemList<DockingWindow>(window), eventArgs.FloatingLocation, null, false))
					return;
			}
		}

		// Check for a provided target
		var target = eventArgs.Target;
		// The event's target is used only when the state it implies for the chosen side matches
		// the requested state. A side means a new container beside it, and no side means a tab at
		// index 0.
		if (target is not null && target.GetState(eventArgs.Side) == state)
		{
			var targetSide = eventArgs.Side;
			if (targetSide.HasValue)
			{
				if (DockToTarget(window, target, targetSide.Value))
					return;
			}
			else if (TryAttachToTarget(window, target, 0))
				return;
		}

		if (state == DockingWindowState.Document)
		{
			// Documents go to the target host's MDI host, or the primary host's one. An MDI host
			// that declines the window leaves it unplaced, and a missing MDI host throws.
			var tabGroup = targetDockHost.GetMdiHost() ?? dockSite.PrimaryDockHost?.GetMdiHost();
			if (tabGroup is not null)
			{
				InvalidateDockHost(tabGroup.DockHost);
				if (tabGroup.RestoreToDefaultLocation(window))
				{
					ProcessDockHost(tabGroup.DockHost);
					return;
				}
			}
			else
				throw new InvalidOperationException("Cannot place windows in MDI since no MDI host (TabbedMdiHost, StandardMdiHost, etc.) was located as the direct child of the DockSite's Workspace.");
		}
		else if (window is ToolWindow toolWindow)
		{
			// The side is chosen from the explicit argument first, then the event's side, then the
			// tool's default side.
			var dockSide = side ?? eventArgs.Side ?? toolWindow.DefaultDockSide;
			InvalidateDockHost(targetDockHost);

			if (state == DockingWindowState.AutoHide)
			{
				// Auto-hidden tools always get a new auto-hide container on that edge of the host,
				// created before the window is added to it.
				var autoHideContainers = targetDockHost.GetAutoHideContainers(dockSide);
				if (autoHideContainers is not null)
				{
					var toolWindowContainer = dockSite.CreateToolWindowContainer(targetDockHost);
					toolWindowContainer.State = DockingWindowState.AutoHide;
					toolWindowContainer.Windows.Add(toolWindow);
					autoHideContainers.Add(toolWindowContainer);
					ProcessDockHost(targetDockHost);
					return;
				}
			}
			else
			{
				if (toolWindow.CanAttachResolved)
				{
					// A docked tool that may attach joins the nearest halo container on that side
					// as a tab. Otherwise a new container is docked at the host's outer edge.
					var toolWindowContainer = GetHaloToolWindowContainer(targetDockHost, dockSide);
					if (toolWindowContainer is not null && TryAttachToTarget(window, toolWindowContainer, 0))
						return;
				}

				DockToTarget(toolWindow, targetDockHost, dockSide);
			}
		}
	}

	/// <summary>Tries to restore a window at the location recorded by its breadcrumbs.</summary>
	/// <param name="window">The window to restore.</param>
	/// <param name="dockHost">The optional dock host that limits the breadcrumbs.</param>
	/// <param name="state">The state to restore.</param>
	/// <param name="side">The optional side.</param>
	/// <returns><see langword="true"/> if the window was restored; otherwise, <see langword="false"/>.</returns>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private bool TryRestoreFromBreadcrumbs(DockingWindow window, DockHost dockHost, DockingWindowState state, Dock? side)
	{
		var restored = false;
		if (window is null)
			return restored;

		var uniqueId = window.UniqueId;
		// Every breadcrumb for the id in the site is collected. With a host given, breadcrumbs in
		// containers of other hosts are dropped from the list before use.
		var entries = DockTreeHelper.GetDescendantNodes<OrderedDockWindow>(dockSite, x => x.UniqueId == uniqueId);
		if (dockHost is not null && entries.Any())
		{
			for (var i = entries.Count - 1; i >= 0; i--)
			{
				if (entries[i].GetParentNode() is ContainerDockNode containerNode && containerNode.DockHost != dockHost)
					entries.RemoveAt(i);
			}
		}

		foreach (var entry in entries)
		{
			if (entry.GetParentNode() is ToolWindowContainer toolWindowContainer)
			{
				// Only breadcrumbs in containers of the requested state count. The first one that
				// fits restores the window, and for AutoHide with a side it must be on that edge.
				if (toolWindowContainer.State != state)
					continue;

				var containerDockHost = toolWindowContainer.DockHost;
				if (containerDockHost is not null)
					ProcessDockHost(containerDockHost);

				if (!restored
					&& window is ToolWindow toolWindow
					&& !(side.HasValue && state == DockingWindowState.AutoHide && toolWindowContainer.GetAutoHideSide() != side))
				{
					restored = toolWindowContainer.InsertWindowAtBreadcrumb(entry.GetNode(), toolWindow);
					InvalidateDockHost(containerDockHost);
					// Continuing skips the removal below, so the breadcrumb used for the restore
					// attempt stays with the container to handle.
					continue;
				}

				// Leftover matching tool breadcrumbs are removed, except Docked ones in
				// non-floating hosts, which remain as restore points.
				if (state != DockingWindowState.Docked || containerDockHost is null || containerDockHost.IsFloating())
					toolWindowContainer.RemoveBreadcrumb(entry.GetNode());
			}
			else if (state == DockingWindowState.Document)
			{
				if (entry.GetParentNode() is TabbedMdiContainer tabbedMdiContainer)
				{
					var containerDockHost = tabbedMdiContainer.DockHost;
					if (!restored && containerDockHost is not null)
					{
						ProcessDockHost(containerDockHost);
						// For documents, the first document container with a host restores the
						// window, and any further matching breadcrumbs are removed.
						restored = tabbedMdiContainer.InsertWindowAtBreadcrumb(entry.GetNode(), window);
						InvalidateDockHost(containerDockHost);
					}
					else
						tabbedMdiContainer.RemoveBreadcrumb(entry.GetNode());
				}
			}
		}

		return restored;
	}

	private void FlushDockHostUpdates()
	{
		// Runs once per operation for each touched host. It clears the pending flag, closes hosts
		// that are no longer valid, refreshes MDI, title, icon and layout kind, and notifies shown
		// floating windows.
		foreach (var dockHost in dockHostsThatNeedCollapseCheck)
		{
			dockHost.SetLayoutUpdatePending(false);

			if (!dockHost.IsValid())
				dockHost.CloseInvalid();

			dockHost.GetMdiHost()?.NotifyDockHostInvalidated();

			// Title and icon are left unchanged while the host still holds deferred content.
			if (!dockHost.HasDeferredContent())
				dockHost.UpdateTitleAndIcon();

			dockHost.UpdateLayoutKind();
			if (dockHost.IsFloatingWindowShown())
				dockHost.NotifyStateChanged(true);
		}

		dockHostsThatNeedCollapseCheck.Clear();
	}

	private void UpdateWindowStates()
	{
		foreach (var pair in dockingWindowRecords)
		{
			var window = pair.Key;
			// Resolved capability flags are refreshed from the window's new container, and a
			// window that ended the operation closed loses IsActive.
			window.UpdateCanAttachResolved();
			window.UpdateCanDockResolved();
			window.UpdateCanDragTabResolved();
			window.UpdateStateFromContainer();

			if (!window.IsCurrentlyOpen && window.IsActive)
				window.SetCurrentValue(DockingWindow.IsActiveProperty, false);
		}
	}

	private void SyncPrimaryDocument()
	{
		var activeWindow = dockSite.ActiveWindow;
		// An open active document that is not yet the primary document becomes primary, so the
		// primary follows document activation.
		if (activeWindow is not null
			&& dockSite.PrimaryDocument != activeWindow
			&& activeWindow.IsCurrentlyOpen
			&& activeWindow.GetStateValue() == DockingWindowState.Document)
		{
			dockSite.PrimaryDocument = activeWindow;
		}
	}

	/// <summary>
	/// True when the window is the site's active window or holds keyboard focus within it, so a
	/// batch move can return focus afterwards.
	/// </summary>
	private bool IsActiveOrFocused(DockingWindow window)
		=> window is not null
			&& (dockSite.ActiveWindow == window || QuaneniaSoftware.UI.Avalonia.Controls.VisualExtensions.IsFocusWithin(window));

	public void Open(DockingWindow window, bool activate)
	{
		if (window is null)
			return;

		TakeSnapshot(window);
		var wasOpen = window.IsCurrentlyOpen;
		// An already open window is only activated. Its floating host is relaid out if shown, and
		// CompleteOperation is skipped because the tree did not change.
		if (wasOpen)
		{
			if (window.DockHost?.IsFloatingWindowShown() ?? false)
				InvalidateDockHost(window.DockHost);
		}
		else
		{
			// A closed window is attached, raises the opening event, is placed by its breadcrumbs
			// or default location, and then raises the opened event.
			PrepareWindowsForOpen(new SingleItemList<DockingWindow>(window));
			PlaceWindow(window, null, null, null, 0);
			dockSite.RaiseWindowsOpened(new SingleItemList<DockingWindow>(window));
		}

		if (activate)
			dockSite.ActiveWindow = window;

		ActivateAndFocus(window, activate);

		if (!wasOpen)
			CompleteOperation();
	}

	public void AutoHideTools(IEnumerable<ToolWindow> windows, Dock? side)
	{
		if (windows is null)
			return;

		var windowArray = windows.ToArray();
		var firstWindow = windowArray.FirstOrDefault();
		if (firstWindow is null)
			return;

		// Handlers may cancel or change the side. The side suggested to them is the first window's
		// current side, or Right.
		var eventArgs = new DockingWindowsAutoHidingEventArgs(windowArray)
		{
			Side = side ?? CalculateDockSide(firstWindow),
		};
		dockSite.RaiseWindowsAutoHiding(eventArgs);
		var dockSide = eventArgs.Side;
		if (eventArgs.Cancel)
			return;

		TakeSnapshots(windowArray);
		var closedWindows = windowArray.Where(x => !x.IsCurrentlyOpen).ToArray();
		if (closedWindows.Length != 0)
			PrepareWindowsForOpen(closedWindows);

		ToolWindow anchorWindow = null;
		var index = 0;
		foreach (var toolWindow in windowArray)
		{
			var toolWindowContainer = toolWindow.ParentToolWindowContainer;
			// Windows already auto-hidden on the chosen side are skipped. The first window that
			// moves becomes the anchor for the rest.
			if (toolWindowContainer is not null && toolWindowContainer.GetAutoHideSide() == dockSide)
				continue;

			if (toolWindow.IsActive)
				ActivateNextWindow(toolWindow, windowArray);

			if (anchorWindow is null)
			{
				PlaceWindow(toolWindow, null, DockingWindowState.AutoHide, dockSide, 0);
				// Later windows join the anchor's container right after it. If the anchor lands at
				// index 2, the next ones go to 3 and 4.
				index = toolWindow.GetIndexInContainer() + 1;
				anchorWindow = toolWindow;
			}
			else
				PlaceWindow(toolWindow, anchorWindow, DockingWindowState.AutoHide, dockSide, index++);
		}

		if (closedWindows.Length != 0)
			dockSite.RaiseWindowsOpened(closedWindows);

		CompleteOperation();
	}

	public void AutoHideTool(ToolWindow window, Dock? side)
	{
		if (window is null)
			return;

		var eventArgs = new DockingWindowsAutoHidingEventArgs(new SingleItemList<DockingWindow>(window))
		{
			Side = side ?? CalculateDockSide(window),
		};
		dockSite.RaiseWindowsAutoHiding(eventArgs);
		var dockSide = eventArgs.Side;
		if (eventArgs.Cancel)
			return;

		var toolWindowContainer = window.ParentToolWindowContainer;
		// Returns before snapshotting or preparing when the window is already auto-hidden on that
		// side.
		if (toolWindowContainer is not null && toolWindowContainer.GetAutoHideSide() == dockSide)
			return;

		TakeSnapshot(window);
		var wasOpen = window.IsCurrentlyOpen;
		if (!wasOpen)
			PrepareWindowsForOpen(new SingleItemList<DockingWindow>(window));

		if (window.IsActive)
			ActivateWindow(window);

		PlaceWindow(window, null, DockingWindowState.AutoHide, dockSide, 0);

		if (!wasOpen)
			dockSite.RaiseWindowsOpened(new SingleItemList<DockingWindow>(window));

		CompleteOperation();
	}

	public void ConsolidateMdiDocuments()
	{
		foreach (var dockHost in dockSite.GetDockHosts())
		{
			if (dockHost?.GetMdiHost() is not TabbedMdiHost tabbedMdiHost)
				continue;

			// Each tabbed MDI host holding two or more documents gets all of them in one document
			// container, most recently active first. CompleteOperation runs once per such host.
			var documents = tabbedMdiHost.GetDocuments().OrderByDescending(x => x.LastActiveDateTime).ToArray();
			if (documents.Length <= 1)
				continue;

			var primaryWindow = tabbedMdiHost.PrimaryWindow;
			var hadFocus = IsActiveOrFocused(primaryWindow);

			foreach (var document in documents)
			{
				ActivateNextWindow(document, documents);
				RemoveFromLayout(document);
			}

			// An existing document container at the top of the MDI host is reused, and otherwise a
			// new one is created.
			var tabbedMdiContainer = tabbedMdiHost.Child as TabbedMdiContainer;
			if (tabbedMdiContainer is null)
			{
				tabbedMdiContainer = dockSite.CreateTabbedMdiContainer(dockHost);
				tabbedMdiHost.Child = tabbedMdiContainer;
			}

			foreach (var document in documents)
				tabbedMdiContainer.Windows.Add(document);

			if (primaryWindow is not null)
				ActivateAndFocus(primaryWindow, hadFocus);

			CompleteOperation();
		}
	}

	public void TransferWindows(DockHost dockHost, DockTabGroup source, DockTabGroup target)
	{
		// The target group is bound to the given host, or to the source's host when none is given,
		// before any window moves.
		if (target is not null)
			target.DockHost = dockHost ?? source?.DockHost;

		if (source is null)
			return;

		var windows = DockTreeHelper.GetDescendantNodes<DockingWindow>(source, null)
			.Select(x => x.GetNode())
			.OrderByDescending(x => x.LastActiveDateTime)
			.ToArray();
		if (windows is not null)
		{
			TakeSnapshots(windows);

			var primaryWindow = source.PrimaryWindow;
			var hadFocus = IsActiveOrFocused(primaryWindow);
			// When the source's primary window had focus, focus is parked on the source host so it
			// does not sit in a window being moved.
			if (hadFocus)
				source.DockHost?.Focus(NavigationMethod.Unspecified, KeyModifiers.None);

			if (target is not null)
			{
				foreach (var window in windows)
					source.Remove(window, false);

				target.AddRange(windows);

				if (primaryWindow is not null)
					ActivateAndFocus(primaryWindow, hadFocus);
			}
			else
				Close(windows, CloseOptions.Programmatic, true, true);
		}

		source.DockHost = null;
		CompleteOperation();
	}

	public void CloseAll(bool includeDocuments, bool allowDocumentDestroy)
	{
		var windows = new List<DockingWindow>(dockSite.ToolWindows);
		if (includeDocuments)
			windows.AddRange(dockSite.DocumentWindows);

		TakeSnapshots(windows);
		// Closing is forced, so handlers cannot cancel it. Breadcrumbs are cleared afterwards,
		// which means later opens use default locations.
		Close(windows, CloseOptions.Programmatic, true, allowDocumentDestroy);
		ClearBreadcrumbs(includeDocuments);
		CompleteOperation();
	}

	public bool Close(IEnumerable<DockingWindow> windows, CloseOptions closeReason, bool force, bool allowDocumentDestroy)
	{
		var result = true;

		if (windows is not null)
		{
			TakeSnapshots(windows);
			result = CloseCore(windows, closeReason, force, allowDocumentDestroy);
			if (result)
			{
				// Move focus away from an empty floating dock host
				if (FocusHelper.GetFocusedElement(dockSite) is DockHost focusedDockHost && focusedDockHost.IsFloating() && focusedDockHost.IsEmpty)
				{
					var primaryDockHost = dockSite.PrimaryDockHost;
					if (primaryDockHost is not null)
						FocusHelper.Focus(primaryDockHost);
				}
			}

			CompleteOperation();
		}

		return result;
	}

	public bool Close(DockingWindow window, CloseOptions closeReason, bool force, bool allowDocumentDestroy)
	{
		// False for null input. Otherwise it is the CloseCore result, and the operation completes
		// even when the close was canceled.
		var result = false;

		if (window is not null)
		{
			TakeSnapshot(window);
			result = CloseCore(new SingleItemList<DockingWindow>(window), closeReason, force, allowDocumentDestroy);
			CompleteOperation();
		}

		return result;
	}

	public void ActivateWindow(DockingWindow window)
	{
		if (window is not null)
			ActivateNextWindow(window, null);
	}

	public void DiscardWindow(DockingWindow window)
	{
		if (window is null)
			return;

		TakeSnapshot(window);
		// The close is forced and the destroy option is off, and the window is then unregistered
		// explicitly, whatever type it is.
		CloseCore(new SingleItemList<DockingWindow>(window), CloseOptions.Discard, true, false);
		UnregisterWindowCore(window);
		CompleteOperation();
	}

	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	public bool MoveHostContents(DockHost dockHost, IDockTarget target, Dock? side)
	{
		if (dockHost is null || target is null)
			return false;

		// Deferred content takes priority. Otherwise only a container child of the host can be
		// moved.
		var content = dockHost.GetDeferredContent();
		if (content is null)
			content = dockHost.Child as ContainerDockNode;

		if (content is null)
			return false;

		// Without a side, the host's windows are placed into the target in the state the target
		// implies, and the deferred move is dropped unused.
		if (!side.HasValue)
		{
			var entries = DockTreeHelper.GetDescendantNodes<DockingWindow>(dockHost, null);
			if (entries is not null && entries.Any())
			{
				var windows = entries.Select(x => x.GetNode());
				TakeSnapshots(windows);

				if (dockHost.HasDeferredContent())
				{
					dockHost.SetDeferredContent(null);
					dockHost.DeferredMoveContents = null;
				}

				ProcessDockHost(dockHost);
				PlaceWindows(windows, target.GetState(side), target);
				return true;
			}
		}
		else
		{
			var targetDockHost = target.DockHost;
			// With a side, the contents move to a different host. A target inside the same host
			// returns false without changing anything.
			if (targetDockHost is not null && targetDockHost != dockHost)
			{
				var windows = DockTreeHelper.GetDescendantNodes<DockingWindow>(dockHost, null).Select(x => x.GetNode());
				TakeSnapshots(windows);

				var closedWindows = windows.Where(x => !x.IsCurrentlyOpen).ToArray();
				if (closedWindows.Length != 0)
					PrepareWindowsForOpen(closedWindows);

				var activeWindow = dockSite.ActiveWindow;
				var wasActive = activeWindow is not null && windows.Any(x => x == activeWindow);
				if (wasActive)
					FocusHelper.TryFocus(targetDockHost);

				var state = target.GetState(side);
				// Ids are gathered before the content leaves, because afterwards the host no
				// longer holds those windows or breadcrumbs.
				var windowIds = GetWindowIds(dockHost).ToArray();

				// A live tool container is rebuilt in the target host. Windows are removed and
				// re-added, and breadcrumbs are copied so their restore slots travel with them.
				if (content is ToolWindowContainer toolWindowContainer && !dockHost.HasDeferredContent())
				{
					// Move the windows and breadcrumbs into a new container
					var newToolWindowContainer = dockSite.CreateToolWindowContainer(targetDockHost);
					foreach (var childNode in ((IDockNode)toolWindowContainer).ChildNodes.ToArray())
					{
						if (childNode is DockingWindow childWindow)
						{
							TakeSnapshot(childWindow);
							RemoveFromLayout(childWindow);
							newToolWindowContainer.Windows.Add(childWindow);
							childWindow.UpdateStateFromContainer();
						}
						else if (childNode is OrderedDockWindow item)
						{
							toolWindowContainer.RemoveBreadcrumb(item);
							newToolWindowContainer.AddBreadcrumb(new OrderedDockWindow(item));
						}
					}
					content = newToolWindowContainer;
				}
				else
				{
					// Any other child is detached from the source host with child-change handling
					// switched off. Deferred content is materialized by the stored delegate with
					// onlyRemove set, which returns the node to insert.
					dockHost.SetChildChangeSuppressed(true);
					dockHost.Child = null;
					dockHost.SetChildChangeSuppressed(false);

					if (dockHost.HasDeferredContent())
					{
						dockHost.SetDeferredContent(null);
						if (dockHost.DeferredMoveContents is not null)
						{
							content = dockHost.DeferredMoveContents(this, targetDockHost, true);
							dockHost.DeferredMoveContents = null;
						}
					}
				}

				foreach (var windowId in windowIds)
					RemoveBreadcrumbs(windowId, state, targetDockHost);

				ProcessDockHost(dockHost);

				if (content is DockingWindow contentWindow)
					DockToTarget(contentWindow, target, side.Value);
				else
					InsertNode(content, target, side.Value);

				if (closedWindows.Length != 0)
					dockSite.RaiseWindowsOpened(closedWindows);

				if (wasActive)
					ActivateAndFocus(activeWindow, true);

				CompleteOperation();
				return true;
			}
		}

		return false;
	}

	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	public void PlaceWindows(IEnumerable<DockingWindow> windows, DockingWindowState state, IDockTarget target)
	{
		if (windows is null)
			return;

		var windowArray = windows.ToArray();
		if (windowArray.Length == 0)
			return;

		TakeSnapshots(windowArray);

		// Some dock guides insert each window before the previous one, and reversing the batch
		// keeps the original order in the result.
		if (target is DockGuide dockGuide && dockGuide.RequiresReverseOrderInsertion)
			Array.Reverse(windowArray);

		var closedWindows = windowArray.Where(x => !x.IsCurrentlyOpen).ToArray();
		if (closedWindows.Length != 0)
			PrepareWindowsForOpen(closedWindows);

		var activeWindow = dockSite.ActiveWindow;
		// The window focused afterwards is the active window if it is in the batch. Otherwise it
		// is the first selected window, and failing that the most recently active one.
		var focusWindow = (activeWindow is not null && windowArray.Contains(activeWindow) ? activeWindow : null)
			?? windowArray.FirstOrDefault(x => x.IsSelected)
			?? windowArray.OrderByDescending(x => x.LastActiveDateTime).FirstOrDefault();

		var wasActive = false;
		if (focusWindow is not null)
		{
			wasActive = focusWindow.IsActive;
			if (wasActive)
				ActivateNextWindow(focusWindow, windowArray);
		}

		DockingWindow anchorWindow = null;
		var index = 0;
		foreach (var window in windowArray)
		{
			// Open windows already in the target state are skipped when they are in a non-floating
			// host and either no target was given or they already sit in the target container.
			if (window.IsCurrentlyOpen && window.GetStateValue() == state)
			{
				var dockHost = window.DockHost;
				if ((dockHost is null || dockHost.IsNotFloating()) && (target is null || ReferenceEquals(window.ParentContainer, target)))
					continue;

				// An open window in the right state but in a floating host is pulled back to the
				// primary dock host. The same host then stays the target for the rest of the
				// batch.
				if (target is null)
					target = dockSite.PrimaryDockHost;
			}

			if (anchorWindow is null)
			{
				// The first moved window uses its current or last tool side. The rest follow as
				// tabs after it at increasing indices.
				var side = (window as ToolWindow)?.GetCurrentOrLastDockSide();
				PlaceWindow(window, target, state, side, 0);
				index = window.GetIndexInContainer() + 1;
				anchorWindow = window;
			}
			else
				PlaceWindow(window, anchorWindow, state, null, index++);
		}

		if (closedWindows.Length != 0)
			dockSite.RaiseWindowsOpened(closedWindows);

		if (focusWindow is not null)
			ActivateAndFocus(focusWindow, wasActive);

		CompleteOperation();
	}

	public bool DockWindowToTarget(DockingWindow window, IDockTarget target, Dock side)
	{
		if (window is null)
			return false;

		var dockHost = target?.DockHost;
		if (dockHost is null)
			return false;

		TakeSnapshot(window);
		var wasOpen = window.IsCurrentlyOpen;
		if (!wasOpen)
			PrepareWindowsForOpen(new SingleItemList<DockingWindow>(window));

		var activeWindow = dockSite.ActiveWindow;
		var wasActive = activeWindow == window;
		// If the window being docked is active, focus is parked on the target host while the
		// window moves.
		if (wasActive)
			FocusHelper.TryFocus(dockHost);

		// Breadcrumbs for the state that the target implies are removed before docking, so the
		// target host does not keep a stale slot for this window.
		RemoveBreadcrumbs(window.UniqueId, target.GetState(side), dockHost);

		if (window.IsCurrentlyOpen)
		{
			ProcessDockHost(window.DockHost);
			RemoveFromLayout(window);
		}

		DockToTarget(window, target, side);

		if (!wasOpen)
			dockSite.RaiseWindowsOpened(new SingleItemList<DockingWindow>(window));

		if (wasActive)
			ActivateAndFocus(activeWindow, true);

		CompleteOperation();
		return true;
	}

	public void SetWindowState(ToolWindow window, DockingWindowState state, IDockTarget target)
	{
		if (window is null)
			return;

		var wasOpen = window.IsCurrentlyOpen;
		// Requesting the current state with no target changes nothing, unless the window sits in a
		// floating tool or floating workspace host. In that case it moves back into the primary
		// dock host.
		if (wasOpen && window.GetStateValue() == state && target is null)
		{
			// Already in the requested state, so only redirect windows of floating hosts to the primary dock host
			var currentDockHost = window.DockHost;
			if (currentDockHost is null || currentDockHost.IsNotFloating())
				return;

			if (currentDockHost.LayoutKind is not (DockHostLayoutKind.FloatingToolWindow or DockHostLayoutKind.FloatingWorkspace))
				return;

			target = dockSite.PrimaryDockHost;
		}

		TakeSnapshot(window);
		if (!wasOpen)
			PrepareWindowsForOpen(new SingleItemList<DockingWindow>(window));

		var wasSelected = window.IsSelected;
		var wasActive = window.IsActive;
		if (wasActive)
			ActivateWindow(window);

		// The side where the tool is or was last docked guides placement, so a tool that goes back
		// to Docked returns to its old edge.
		PlaceWindow(window, target, state, window.GetCurrentOrLastDockSide(), 0);

		if (!wasOpen)
			dockSite.RaiseWindowsOpened(new SingleItemList<DockingWindow>(window));

		if (wasSelected)
			ActivateAndFocus(window, wasActive);

		CompleteOperation();
	}

	public void RefreshContainers()
	{
		// The tree is pruned and every container refreshed, without snapshots or change events.
		CleanUpDockHosts();

		var entries = DockTreeHelper.GetDescendantNodes<DockingWindowContainerBase>(dockSite, null);
		if (entries is not null)
		{
			foreach (var entry in entries)
				entry.GetNode().Refresh();
		}
	}

	public void FloatDocument(DocumentWindow window, Point? locationOnScreen, Size? size)
	{
		var mdiHost = dockSite.MdiHost;
		// Documents float only when the site uses a tabbed MDI host. Otherwise the call does
		// nothing.
		if (window is not null && mdiHost is TabbedMdiHost)
		{
			TakeSnapshot(window);
			var wasOpen = window.IsCurrentlyOpen;
			if (!wasOpen)
				PrepareWindowsForOpen(new SingleItemList<DockingWindow>(window));

			FloatWindows(new SingleItemList<DockingWindow>(window), locationOnScreen, size, false);

			if (!wasOpen)
				dockSite.RaiseWindowsOpened(new SingleItemList<DockingWindow>(window));

			ActivateAndFocus(window, true);
			CompleteOperation();
		}
	}

	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	public void FloatWindowGroup(IEnumerable<DockingWindow> windows, Point? locationOnScreen, Size? size)
	{
		if (windows is null)
			return;

		var primaryWindow = windows.FirstOrDefault(x => x.IsSelected) ?? windows.FirstOrDefault();
		if (primaryWindow is null)
			return;

		// A closed window with a floating breadcrumb is simply restored there
		if (!locationOnScreen.HasValue
			&& !size.HasValue
			&& !primaryWindow.IsCurrentlyOpen
			&& primaryWindow.GetStateValue() == DockingWindowState.Docked
			&& windows.Count() == 1)
		{
			var uniqueId = primaryWindow.UniqueId;
			foreach (var entry in DockTreeHelper.GetDescendantNodes<OrderedDockWindow>(dockSite, x => x.UniqueId == uniqueId))
			{
				if (entry.GetParentNode() is DockHostItem hostItem && hostItem.State == DockingWindowState.Docked)
				{
					if (hostItem.DockHost?.IsFloating() ?? false)
					{
						PlaceWindowDefault(primaryWindow);
						return;
					}
				}
			}
		}

		var allTools = windows.All(x => x is ToolWindow);
		// Batches of tool windows float as tools. A batch that contains any document floats as
		// documents, and only when its primary window sits in a document container.
		if (!allTools && primaryWindow.ParentContainer is not TabbedMdiContainer)
			return;

		TakeSnapshots(windows);
		var closedWindows = windows.Where(x => !x.IsCurrentlyOpen).ToArray();
		if (closedWindows.Length != 0)
			PrepareWindowsForOpen(closedWindows);

		FloatWindows(windows, locationOnScreen, size, allTools);

		if (closedWindows.Length != 0)
			dockSite.RaiseWindowsOpened(closedWindows);

		ActivateAndFocus(primaryWindow, true);
		CompleteOperation();
	}

	public void BeginDragToolContainer(ToolWindowContainer toolWindowContainer, Vector offset, PointerPressedEventArgs e, PixelPoint? screenPoint)
	{
		if (toolWindowContainer is null || toolWindowContainer.Windows.Count <= 0)
			return;

		// Floating is deferred while dragging when the site asks for it or any window in the
		// container cannot float. The windows then stay in place until a drop decides their
		// destination.
		var deferFloat = dockSite.IsFloatDeferredDuringDrag() || toolWindowContainer.Windows.Any(x => !x.CanFloatResolved);
		var selectedWindow = toolWindowContainer.SelectedWindow;
		var sourceDockHost = toolWindowContainer.DockHost;

		var floatHost = dockSite.CreateFloatingDockHost();
		floatHost.SetSourceDockHost(sourceDockHost);
		floatHost.SetFloatingState(toolWindowContainer.State);
		ProcessDockHost(floatHost);
		// The floating window is created at once from the source container and drag offset, so it
		// can follow the pointer either way.
		dockSite.CreateFloatingWindow(floatHost, toolWindowContainer, offset, deferFloat);

		if (selectedWindow is not null && !deferFloat)
			ActivateNextWindow(selectedWindow, toolWindowContainer.Windows);

		// This delegate moves the container's windows and breadcrumbs into a new tool container in
		// the given host. With onlyRemove the new container is not set as the host's child, and
		// the caller inserts it. Layout removal runs on the passed manager, while snapshots and
		// breadcrumb cleanup use this one.
		Func<DockLayoutManager, DockHost, bool, IDockNode> moveToolWindows = (processor, targetDockHost, onlyRemove) =>
		{
			var newToolWindowContainer = dockSite.CreateToolWindowContainer(targetDockHost);
			if (!onlyRemove)
				targetDockHost.Child = newToolWindowContainer;

			foreach (var childNode in ((IDockNode)toolWindowContainer).ChildNodes.ToArray())
			{
				if (childNode is DockingWindow window)
				{
					TakeSnapshot(window);
					processor.RemoveFromLayout(window);
					// For a deferred float that ends in a plain removal, each window adopts the
					// floating size as its docked size.
					if (onlyRemove & deferFloat)
						window.ContainerDockedSize = floatHost.GetFloatingSize();

					newToolWindowContainer.Windows.Add(window);
					if (!onlyRemove)
						RemoveBreadcrumbs(window.UniqueId, window.GetStateValue(), targetDockHost);

					window.UpdateStateFromContainer();
				}
				else if (childNode is OrderedDockWindow item)
				{
					toolWindowContainer.RemoveBreadcrumb(item);
					newToolWindowContainer.AddBreadcrumb(new OrderedDockWindow(item));
				}
			}

			if (selectedWindow is not null)
				ActivateAndFocus(selectedWindow, !deferFloat);

			return newToolWindowContainer;
		};

		// Deferred floats store the source container and the delegate on the floating host, where
		// MoveHostContents or FloatHost run it later. Otherwise the windows move now.
		if (deferFloat)
		{
			floatHost.SetDeferredContent(toolWindowContainer);
			floatHost.DeferredMoveContents = moveToolWindows;
		}
		else
			moveToolWindows(this, floatHost, false);

		// The layout is settled before the drag begins, so the drag starts from a consistent tree.
		CompleteOperation();
		floatHost.BeginDrag(Vector.Zero, e, screenPoint);
	}

	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	public void BeginDragWindow(DockingWindow dockingWindow, Vector offset, PointerPressedEventArgs e, PixelPoint? screenPoint)
	{
		if (dockingWindow is null)
			return;

		var wasOpen = dockingWindow.IsCurrentlyOpen;
		// Closed windows, site-level deferral and windows that cannot float all defer the move
		// until the drop.
		var deferFloat = !wasOpen || dockSite.IsFloatDeferredDuringDrag() || !dockingWindow.CanFloatResolved;

		DockHost sourceDockHost = null;
		Control sourceContainer = null;
		var container = dockingWindow.ParentContainer;
		if (container is ToolWindowContainer sourceToolWindowContainer)
		{
			sourceContainer = sourceToolWindowContainer;
			sourceDockHost = sourceToolWindowContainer.DockHost;
		}
		else if (container is TabbedMdiContainer sourceTabbedMdiContainer)
		{
			sourceContainer = sourceTabbedMdiContainer;
			sourceDockHost = sourceTabbedMdiContainer.DockHost;
		}

		if (sourceContainer is null)
			offset = (Vector)e.GetPosition(dockSite);

		if (!deferFloat)
			ActivateWindow(dockingWindow);

		var floatHost = dockSite.CreateFloatingDockHost();
		floatHost.SetSourceDockHost(sourceDockHost);
		floatHost.SetFloatingState(dockingWindow.GetStateValue());
		ProcessDockHost(floatHost);
		dockSite.CreateFloatingWindow(floatHost, sourceContainer, offset, deferFloat);

		Func<DockLayoutManager, DockHost, bool, IDockNode> moveWindow;
		if (dockingWindow is ToolWindow toolWindow)
		{
			moveWindow = (processor, targetDockHost, onlyRemove) =>
			{
				TakeSnapshot(dockingWindow);
				processor.RemoveFromLayout(dockingWindow);

				// With onlyRemove the window is returned without a container, for MoveHostContents
				// to dock it. Otherwise it gets a new tool container as the floating host's child.
				if (onlyRemove)
				{
					if (deferFloat)
						dockingWindow.ContainerDockedSize = floatHost.GetFloatingSize();

					return dockingWindow;
				}

				if (!wasOpen)
					PrepareWindowsForOpen(new SingleItemList<DockingWindow>(dockingWindow));

				var newToolWindowContainer = dockSite.CreateToolWindowContainer(targetDockHost);
				targetDockHost.Child = newToolWindowContainer;
				newToolWindowContainer.Windows.Add(toolWindow);
				RemoveBreadcrumbs(toolWindow.UniqueId, toolWindow.GetStateValue(), targetDockHost);
				dockingWindow.UpdateStateFromContainer();

				if (!wasOpen)
					dockSite.RaiseWindowsOpened(new SingleItemList<DockingWindow>(dockingWindow));

				return dockingWindow;
			};
		}
		else
		{
			moveWindow = (processor, targetDockHost, onlyRemove) =>
			{
				TakeSnapshot(dockingWindow);
				processor.RemoveFromLayout(dockingWindow);

				var mdiHost = dockSite.MdiHost;
				// A document with no MDI host, a failed workspace or a failed clone is returned
				// bare after removal, without being placed in the target host.
				if (onlyRemove || mdiHost is null)
				{
					if (deferFloat)
						dockingWindow.ContainerDockedSize = floatHost.GetFloatingSize();

					return dockingWindow;
				}

				var workspace = dockSite.CreateWorkspace();
				if (workspace is null)
					return dockingWindow;

				if (mdiHost.CloneForFloatingDockHost() is not TabbedMdiHost tabbedMdiHost)
					return dockingWindow;

				if (!wasOpen)
					PrepareWindowsForOpen(new SingleItemList<DockingWindow>(dockingWindow));

				workspace.Content = tabbedMdiHost;
				targetDockHost.Child = workspace;

				var tabbedMdiContainer = dockSite.CreateTabbedMdiContainer(targetDockHost);
				tabbedMdiHost.Child = tabbedMdiContainer;
				tabbedMdiContainer.Windows.Add(dockingWindow);
				RemoveBreadcrumbs(dockingWindow.UniqueId, dockingWindow.GetStateValue(), targetDockHost);
				dockingWindow.UpdateStateFromContainer();

				if (!wasOpen)
					dockSite.RaiseWindowsOpened(new SingleItemList<DockingWindow>(dockingWindow));

				return dockingWindow;
			};
		}

		if (deferFloat)
		{
			floatHost.SetDeferredContent(dockingWindow);
			floatHost.DeferredMoveContents = moveWindow;
		}
		else
		{
			moveWindow(this, floatHost, false);
			FocusHelper.Focus(dockingWindow);
		}

		CompleteOperation();
		floatHost.BeginDrag(Vector.Zero, e, screenPoint);
	}

	public bool FloatHost(DockHost dockHost)
	{
		if (dockHost is null)
			return false;

		// The host's contents float only when it holds windows and every one of them belongs to
		// this site and can float. Otherwise it returns false before any change.
		var windows = DockTreeHelper.GetDescendantNodes<DockingWindow>(dockHost, null).Select(x => x.GetNode());
		if (!windows.Any() || !windows.All(CanFloatInThisSite))
			return false;

		ProcessDockHost(dockHost);

		var floatingDockHost = dockSite.CreateFloatingDockHost();
		floatingDockHost.SetFloatingLocation(dockHost.GetFloatingLocation());
		floatingDockHost.SetFloatingSize(dockHost.GetFloatingSize());
		ProcessDockHost(floatingDockHost);

		// The new floating host copies the old host's location and size, and the stored deferred
		// move then fills it with the contents.
		var floatingWindow = dockSite.CreateFloatingWindow(floatingDockHost, null, default(Vector), false);
		dockHost.SetDeferredContent(null);
		var moveContents = dockHost.DeferredMoveContents;
		if (moveContents is not null)
		{
			moveContents(this, floatingDockHost, false);
			dockHost.DeferredMoveContents = null;
		}

		floatingWindow.ShowFloatingWindow(false, true, false);
		FocusHelper.Focus(floatingDockHost);
		CompleteOperation();
		return true;
	}

	public bool MoveWindowWithinContainer(DockingWindow window, int index)
	{
		var container = window?.ParentContainer;
		if (container is null)
			return false;

		// Returns false when the window is not in the container or already at the index. No
		// snapshot or completion happens in that case.
		var currentIndex = container.WindowsCore.IndexOf(window);
		if (currentIndex == -1 || currentIndex == index)
			return false;

		TakeSnapshot(window);

		var wasSelected = window.IsSelected;
		var wasActive = window.IsActive;
		if (wasActive)
			window.DockHost?.Focus(NavigationMethod.Unspecified, KeyModifiers.None);

		// The index applies after removal. In [A, B, C, D], moving A to 2 gives [B, C, A, D]. An
		// index at or past the count appends, and a negative index inserts first.
		container.WindowsCore.RemoveAt(currentIndex);
		if (index >= container.WindowsCore.Count)
			container.WindowsCore.Add(window);
		else
			container.WindowsCore.Insert(Math.Max(index, 0), window);

		if (wasSelected)
			ActivateAndFocus(window, wasActive);

		CompleteOperation();
		return true;
	}

	public bool DockAsDocument(DockingWindow window, IDockTarget target)
	{
		if (window is null)
			return false;

		var targetDockHost = target as DockHost ?? target?.DockHost;
		var wasOpen = window.IsCurrentlyOpen;
		// An open document with no target, or aimed at its own current host itself, is left alone
		// and the call returns false.
		if (wasOpen && window.GetStateValue() == DockingWindowState.Document)
		{
			if (target is null)
				return false;

			if (ReferenceEquals(target, targetDockHost) && window.DockHost == targetDockHost)
				return false;
		}

		TakeSnapshot(window);
		if (!wasOpen)
			PrepareWindowsForOpen(new SingleItemList<DockingWindow>(window));

		var wasSelected = window.IsSelected;
		var wasActive = window.IsActive;
		if (wasActive)
			ActivateWindow(window);

		PlaceWindow(window, target, DockingWindowState.Document, null, 0);

		if (!wasOpen)
			dockSite.RaiseWindowsOpened(new SingleItemList<DockingWindow>(window));

		if (wasSelected)
			ActivateAndFocus(window, wasActive);

		CompleteOperation();
		return true;
	}

	public void PlaceWindowDefault(DockingWindow window)
	{
		if (window is null)
			return;

		// Only a closed window is placed. An open one stays where it is, but the operation still
		// completes.
		if (!window.IsCurrentlyOpen)
		{
			TakeSnapshot(window);
			PrepareWindowsForOpen(new SingleItemList<DockingWindow>(window));
			PlaceWindow(window, null, null, null, 0);
			dockSite.RaiseWindowsOpened(new SingleItemList<DockingWindow>(window));
		}

		CompleteOperation();
	}

	public void Restore(IEnumerable<DockingWindow> windows, DockHost preferredDockHost, DockingWindowState? state)
	{
		if (windows is null)
			return;

		var windowArray = windows.ToArray();
		if (windowArray.Length == 0)
			return;

		TakeSnapshots(windowArray);

		var closedWindows = windowArray.Where(x => !x.IsCurrentlyOpen).ToArray();
		if (closedWindows.Length != 0)
			PrepareWindowsForOpen(closedWindows);

		var activeWindow = dockSite.ActiveWindow;
		var focusWindow = (activeWindow is not null && windowArray.Contains(activeWindow) ? activeWindow : null)
			?? windowArray.FirstOrDefault(x => x.IsSelected);

		var wasActive = false;
		if (focusWindow is not null)
		{
			wasActive = focusWindow.IsActive;
			if (wasActive)
				ActivateNextWindow(focusWindow, windowArray);
		}

		DockingWindow anchorWindow = null;
		var index = 0;
		foreach (var window in windowArray)
		{
			if (anchorWindow is null)
			{
				// The first window goes to the preferred host with the requested state. The rest
				// keep their own states and follow it at increasing indices.
				PlaceWindow(window, preferredDockHost, state, null, 0);
				index = window.GetIndexInContainer() + 1;
				anchorWindow = window;
			}
			else
				PlaceWindow(window, anchorWindow, null, null, index++);
		}

		if (closedWindows.Length != 0)
			dockSite.RaiseWindowsOpened(closedWindows);

		if (focusWindow is not null)
			ActivateAndFocus(focusWindow, wasActive);

		CompleteOperation();
	}

	public void ArrangeDocumentsInGrid(Orientation orientation, int maxGroupCount)
	{
		foreach (var dockHost in dockSite.GetDockHosts())
		{
			if (dockHost?.GetMdiHost() is not TabbedMdiHost tabbedMdiHost)
				continue;

			var documents = tabbedMdiHost.GetDocuments();
			if (documents.Count <= 1)
				continue;

			var primaryWindow = tabbedMdiHost.PrimaryWindow;
			var hadFocus = IsActiveOrFocused(primaryWindow);

			foreach (var document in documents)
			{
				ActivateNextWindow(document, documents);
				RemoveFromLayout(document);
			}

			// Documents are spread over about sqrt(n) groups, capped by maxGroupCount and at least
			// 1. For 7 documents with a cap of 4: floor(sqrt 7) = 2 groups, 4 per group,
			// shortGroupCount 1. The groups then hold 3 and 4.
			var groupCount = (int)Math.Max(1d, Math.Min(maxGroupCount, Math.Floor(Math.Sqrt(documents.Count))));
			var itemsPerGroup = (int)Math.Ceiling((double)documents.Count / groupCount);
			var shortGroupCount = groupCount * itemsPerGroup - documents.Count;
			// Groups are laid out along the requested orientation, and the documents inside each
			// group across it.
			var innerOrientation = orientation == Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal;

			var outerSplitContainer = DockSite.CreateSplitContainer(dockHost, orientation);
			SplitContainer innerSplitContainer = null;
			tabbedMdiHost.Child = outerSplitContainer;

			var countInGroup = 0;
			// A group size of -1 makes the first document open a group. The first shortGroupCount
			// groups take one document fewer, so the sizes add up to n.
			var groupSize = -1;
			foreach (var document in documents)
			{
				if (countInGroup >= groupSize)
				{
					innerSplitContainer = DockSite.CreateSplitContainer(dockHost, innerOrientation);
					outerSplitContainer.Children.Add(innerSplitContainer);
					countInGroup = 0;
					groupSize = itemsPerGroup - (shortGroupCount > 0 ? 1 : 0);
					if (shortGroupCount > 0)
						shortGroupCount--;
				}

				if (innerSplitContainer is not null)
				{
					var tabbedMdiContainer = dockSite.CreateTabbedMdiContainer(dockHost);
					tabbedMdiContainer.Windows.Add(document);
					innerSplitContainer.Children.Add(tabbedMdiContainer);
				}

				countInGroup++;
			}

			outerSplitContainer.ApplyTemplate();

			if (primaryWindow is not null)
				ActivateAndFocus(primaryWindow, hadFocus);

			CompleteOperation();
		}
	}

	private bool IsOpenInThisSite(DockingWindow window)
	{
		if (window is null || !window.IsCurrentlyOpen)
			return false;

		var dockHost = window.DockHost;
		if (dockHost is null)
			return false;

		var windowDockSite = dockHost.DockSite;
		// A host with no site assigned is accepted as belonging to this one. Only a host tied to
		// another site is rejected.
		if (windowDockSite is null)
			return true;

		return windowDockSite == dockSite;
	}

	private bool CanFloatInThisSite(DockingWindow window)
	{
		// Windows registered with another site never float through this manager, even when they
		// are floatable.
		if (window.DockSite != dockSite)
			return false;

		return window.CanFloatResolved;
	}

	/// <summary>Records the dock host and state of a window before an operation.</summary>
	private class WindowSnapshot
	{
		/// <summary>
		/// The host and state are captured when the snapshot is constructed and never change
		/// afterwards. The change events compare the live window against them.
		/// </summary>
		private readonly DockHost dockHost;
		private readonly DockingWindowState state;

		public WindowSnapshot(DockingWindow window)
		{
			if (window is null)
				throw new ArgumentNullException(nameof(window));

			dockHost = window.DockHost;
			state = window.GetStateValue();
		}

		public DockHost GetDockHost() => dockHost;

		public DockingWindowState GetState() => state;
	}
}
