using System.Collections.Generic;
using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>Cancelable event data about docking windows.</summary>
public class DockingWindowsCancelEventArgs : CancelEventArgs
{
	/// <summary>Initializes the event data with the windows.</summary>
	public DockingWindowsCancelEventArgs(IEnumerable<DockingWindow> windows)
	{
		this.Windows = windows;
	}

	/// <summary>The docking windows.</summary>
	public IEnumerable<DockingWindow> Windows { get; }
}
