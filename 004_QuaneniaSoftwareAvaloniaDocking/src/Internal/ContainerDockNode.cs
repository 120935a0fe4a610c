using System.Collections.Generic;
using Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal;

/// <summary>A node that takes a slot of a split container (split, tool or document container, workspace).</summary>
internal interface ContainerDockNode : IDockNode
{
	/// <summary>The dock host that holds the node.</summary>
	DockHost DockHost { get; }

	/// <summary>The size the node prefers while docked.</summary>
	Size DockedSize { get; set; }

	/// <summary>The minimum size.</summary>
	Size MinSize { get; }

	/// <summary>The maximum size.</summary>
	Size MaxSize { get; }

	/// <summary>Whether the node holds docking windows.</summary>
	bool ContainsDockingWindows { get; }

	/// <summary>Whether the node holds the workspace.</summary>
	bool ContainsWorkspace { get; }
}
