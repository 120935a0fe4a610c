using System.Collections.Generic;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal;

/// <summary>An MDI host: the host of the documents.</summary>
internal interface DockTabGroup : IDockNode
{
	/// <summary>The dock host.</summary>
	DockHost DockHost { get; set; }

	/// <summary>The primary (last active) document.</summary>
	DockingWindow PrimaryWindow { get; }

	/// <summary>Places the window at the host's default location.</summary>
	bool RestoreToDefaultLocation(DockingWindow window);

	/// <summary>Notifies that the dock host changed.</summary>
	void NotifyDockHostInvalidated();

	/// <summary>Brings the window to the front.</summary>
	void BringToFront(DockingWindow window);

	/// <summary>Removes the window.</summary>
	void Remove(DockingWindow window, bool leaveBreadcrumb);

	/// <summary>Adds the windows.</summary>
	void AddRange(IEnumerable<DockingWindow> windows);

	/// <summary>Creates an empty clone for a floating dock host.</summary>
	object CloneForFloatingDockHost();
}
