using System;
using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>Event data raised before a floating window opens; the size can be changed.</summary>
public class FloatingWindowOpeningEventArgs : EventArgs
{
	/// <summary>Initializes the event data with the dock host.</summary>
	public FloatingWindowOpeningEventArgs(DockHost dockHost)
	{
		this.DockHost = dockHost;
	}

	/// <summary>The floating dock host.</summary>
	public DockHost DockHost { get; }

	/// <summary>The size of the floating window.</summary>
	public Size Size { get; set; }
}
