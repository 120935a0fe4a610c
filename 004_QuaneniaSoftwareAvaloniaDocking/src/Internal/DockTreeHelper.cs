using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Provides helper methods for walking the docking layout tree.
/// </summary>
internal abstract class DockTreeHelper
{
	/// <summary>
	/// Recursively finds all descendant nodes of a root node that are of the given type.
	/// </summary>
	/// <typeparam name="T">The type of node to find.</typeparam>
	/// <param name="rootNode">The root node.</param>
	/// <param name="condition">An optional <see cref="Predicate{T}"/> that applies conditions to the result.</param>
	/// <returns>The descendant nodes that are of the given type.</returns>
	/// <exception cref="ArgumentNullException">rootNode</exception>
	public static IList<NodeEntry<T>> GetDescendantNodes<T>(IDockNode rootNode, Predicate<T>? condition = null) where T : class, IDockNode
	{
		if (rootNode == null)
		{
			throw new ArgumentNullException("rootNode");
		}
		List<NodeEntry<T>> results = new List<NodeEntry<T>>();
		// Depth starts at 1, so the root's direct children get depth 1 and DescribeDockSite
		// indents them one tab under its "DockSite" header.
		GetDescendantNodes(results, condition, 1, rootNode);
		return results;
	}

	/// <summary>
	/// Recursively finds all descendant nodes of several root nodes that are of the given type.
	/// </summary>
	/// <typeparam name="T">The type of node to find.</typeparam>
	/// <param name="rootNodes">The root nodes.</param>
	/// <param name="condition">An optional <see cref="Predicate{T}"/> that applies conditions to the result.</param>
	/// <returns>The descendant nodes that are of the given type.</returns>
	/// <exception cref="ArgumentNullException">rootNodes</exception>
	public static IList<NodeEntry<T>> GetDescendantNodesOfRoots<T>(IEnumerable<IDockNode> rootNodes, Predicate<T>? condition = null) where T : class, IDockNode
	{
		if (rootNodes == null)
		{
			throw new ArgumentNullException("rootNodes");
		}
		List<NodeEntry<T>> results = new List<NodeEntry<T>>();
		foreach (IDockNode rootNode in rootNodes)
		{
			// All roots add to one shared list, and depth restarts at 1 for each root.
			GetDescendantNodes(results, condition, 1, rootNode);
		}
		return results;
	}

	/// <summary>
	/// Recursively finds all descendant nodes of a root node that are of the given type.
	/// </summary>
	/// <typeparam name="T">The type of node to find.</typeparam>
	/// <param name="results">A list of <see cref="NodeEntry{T}"/> instances to which the results will be added.</param>
	/// <param name="condition">An optional <see cref="Predicate{T}"/> that applies conditions to the result.</param>
	/// <param name="depth">The depth of the node.</param>
	/// <param name="rootNode">The root node.</param>
	private static void GetDescendantNodes<T>(List<NodeEntry<T>> results, Predicate<T>? condition, int depth, IDockNode rootNode) where T : class, IDockNode
	{
		if (results == null)
		{
			throw new ArgumentNullException("results");
		}
		// A null root contributes nothing. Null children are also passed through here and skipped.
		if (rootNode == null)
		{
			return;
		}
		foreach (IDockNode childNode in rootNode.ChildNodes)
		{
			T? node = childNode as T;
			// Non-matching nodes are still searched below, so a match nested under a non-match is
			// still found.
			if (node != null && (condition == null || condition(node)))
			{
				results.Add(new NodeEntry<T>(depth, rootNode, node));
			}
			// Entries are added parent first, then the parent's whole subtree.
			GetDescendantNodes(results, condition, depth + 1, childNode);
		}
		// The condition also holds when T is any type OrderedDockWindow derives from or
		// implements, such as IDockNode. The whole shared list is re-sorted after every subtree,
		// so the final order follows OrderStamp rather than tree position.
		if (results.Count > 1 && typeof(OrderedDockWindow).IsAssignableFrom(typeof(T)))
		{
			results.Sort((x, y) =>
			{
				if (x.GetNode() is OrderedDockWindow first && y.GetNode() is OrderedDockWindow second)
				{
					// Compares second to first, giving descending order. Stamps 3, 7, 5 come out
					// as 7, 5, 3.
					return second.OrderStamp.CompareTo(first.OrderStamp);
				}
				// Pairs involving other node types compare as equal. List.Sort is not stable, so
				// their relative order is not kept.
				return 0;
			});
		}
	}

	/// <summary>
	/// Finds the dock guide within the specified <see cref="DockHost"/> at the specified point.
	/// </summary>
	/// <param name="dockHost">The <see cref="DockHost"/> whose child nodes are to be interrogated.</param>
	/// <param name="point">The point, relative to the <see cref="DockHost"/>.</param>
	/// <returns>The dock guide, if found; otherwise <c>null</c>.</returns>
	public static DockGuide? FindDockGuide(DockHost dockHost, Point point)
	{
		// If the host's child is not a ContainerDockNode, the search gets null and finds no guide.
		return FindDockGuide(dockHost, point, dockHost.Child as ContainerDockNode);
	}

	/// <summary>
	/// Recursively finds the dock guide at the specified point.
	/// </summary>
	/// <param name="dockHost">The <see cref="DockHost"/> whose child nodes are to be interrogated.</param>
	/// <param name="point">The point, relative to the <see cref="DockHost"/>.</param>
	/// <param name="node">The node to test.</param>
	/// <returns>The dock guide, if found; otherwise <c>null</c>.</returns>
	private static DockGuide? FindDockGuide(DockHost dockHost, Point point, IDockNode? node)
	{
		if (node == null)
		{
			return null;
		}

		// Only controls that currently have guides are hit-tested. Other nodes are only searched
		// through their children.
		if (node is DockGuide dockGuide && dockGuide.HasDockGuides && node is Control control)
		{
			// A hidden or detached guide returns null at once, and its children are not searched.
			if (!control.IsVisible || control.GetVisualParent() == null)
			{
				return null;
			}

			Matrix? transform = dockHost.TransformToVisual(control);
			// The transform maps the dock-host point into the control's own coordinates, so the
			// test below runs in local space from (0,0).
			Point localPoint = transform.HasValue ? transform.Value.Transform(point) : default;
			if (new Rect(0.0, 0.0, control.Bounds.Width, control.Bounds.Height).Contains(localPoint))
			{
				return dockGuide;
			}
		}

		// The first match in depth-first order wins, and a parent is tested before its children.
		foreach (IDockNode childNode in node.ChildNodes)
		{
			DockGuide? result = FindDockGuide(dockHost, point, childNode);
			if (result != null)
			{
				return result;
			}
		}
		return null;
	}

	/// <summary>
	/// Determines the string value that represents the tree of nodes rooted in the specified <see cref="DockSite"/>.
	/// </summary>
	/// <param name="dockSite">The <see cref="DockSite"/> to interrogate.</param>
	/// <returns>A string value that represents the tree of nodes rooted in the specified <see cref="DockSite"/>.</returns>
	public static string DescribeDockSite(DockSite dockSite)
	{
		if (dockSite == null)
		{
			throw new ArgumentNullException("dockSite");
		}
		IList<NodeEntry<IDockNode>> list = GetDescendantNodes<IDockNode>(dockSite);
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendLine("DockSite");
		foreach (NodeEntry<IDockNode> item in list)
		{
			// The depth from GetDescendantNodes is the number of tabs.
			string indent = new string('\t', item.GetDepth());
			IDockNode node = item.GetNode();
			if (node is DockHost dockHost)
			{
				// The primary host is labelled "primary". Other hosts show "floating" or "hidden"
				// plus their floating location.
				stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}DockHost ({1})", indent,
					(dockHost == dockSite.PrimaryDockHost) ? "primary" : string.Format(CultureInfo.InvariantCulture, (dockHost.IsFloatingWindowShown() ? "floating" : "hidden") + " at {0}", dockHost.GetFloatingLocation())));
			}
			else if (node is SplitContainer splitContainer)
			{
				stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}SplitContainer ({1}) - {2}x{3}", indent, splitContainer.Orientation.ToString().ToLowerInvariant(), splitContainer.Bounds.Width, splitContainer.Bounds.Height));
			}
			else if (node is ToolWindowContainer toolWindowContainer)
			{
				Dock? autoHideSide = null;
				if (toolWindowContainer.State == DockingWindowState.AutoHide)
				{
					DockHost? containerDockHost = toolWindowContainer.DockHost;
					if (containerDockHost != null)
					{
						autoHideSide = containerDockHost.GetAutoHideSide(toolWindowContainer);
					}
				}
				// Auto-hide containers use {1} and others use {2}x{3}. string.Format ignores the
				// unused arguments, giving e.g. "\tToolWindowContainer - 300x200".
				string format = "{0}ToolWindowContainer" + (autoHideSide.HasValue ? " (auto-hide {1})" : " - {2}x{3}");
				stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, format, indent, autoHideSide?.ToString().ToLowerInvariant(), toolWindowContainer.Bounds.Width, toolWindowContainer.Bounds.Height));
			}
			else if (node is DockingWindow dockingWindow)
			{
				stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}{1} ({2})", indent, dockingWindow.GetType().Name, dockingWindow.Title));
			}
			else if (node is OrderedDockWindow orderedWindow)
			{
				// A breadcrumb is described by the live window with the same UniqueId. When no
				// such window exists, only "Breadcrumb" is written.
				DockingWindow? breadcrumbWindow = dockSite.FindWindow(orderedWindow.UniqueId);
				if (breadcrumbWindow != null)
				{
					stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}Breadcrumb for {1} ({2})", indent, breadcrumbWindow.GetType().Name, breadcrumbWindow.Title));
				}
				else
				{
					stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}Breadcrumb", indent));
				}
			}
			else if (node is Workspace workspace)
			{
				stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}Workspace - {1}x{2}", indent, workspace.Bounds.Width, workspace.Bounds.Height));
			}
			else if (node is DockTabGroup tabGroup)
			{
				stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}{1}", indent, tabGroup.GetType().Name));
			}
			else if (node is TabbedMdiContainer tabbedMdiContainer)
			{
				stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}TabbedMdiContainer - {1}x{2}", indent, tabbedMdiContainer.Bounds.Width, tabbedMdiContainer.Bounds.Height));
			}
			else if (node is DockGroupContainer groupContainer)
			{
				stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}{1}", indent, groupContainer.GetType().Name));
			}
		}
		return stringBuilder.ToString();
	}
}
