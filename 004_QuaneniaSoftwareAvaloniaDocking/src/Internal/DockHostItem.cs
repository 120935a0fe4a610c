using System.Collections.Generic;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal;

/// <summary>A node that owns breadcrumbs.</summary>
internal interface DockHostItem : IDockNode
{
	/// <summary>The state of the windows in the node.</summary>
	DockingWindowState State { get; }

	/// <summary>The dock host.</summary>
	DockHost DockHost { get; }

	/// <summary>Removes a breadcrumb.</summary>
	void RemoveBreadcrumb(OrderedDockWindow breadcrumb);
}
