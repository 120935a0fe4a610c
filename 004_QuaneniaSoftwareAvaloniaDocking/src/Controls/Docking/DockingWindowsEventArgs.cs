using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>Event data about docking windows.</summary>
public class DockingWindowsEventArgs : EventArgs
{
	/// <summary>Initializes the event data with the windows.</summary>
	public DockingWindowsEventArgs(IEnumerable<DockingWindow> windows)
	{
		this.Windows = windows;
	}

	/// <summary>The docking windows.</summary>
	public IEnumerable<DockingWindow> Windows { get; }
}
