using System.Collections.Generic;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>Cancelable event data raised before tool windows auto-hide; the side can be changed.</summary>
public class DockingWindowsAutoHidingEventArgs : DockingWindowsCancelEventArgs
{
	/// <summary>Initializes the event data with the windows.</summary>
	public DockingWindowsAutoHidingEventArgs(IEnumerable<DockingWindow> windows) : base(windows) { }

	/// <summary>The side to auto-hide to.</summary>
	public Dock Side { get; set; }
}
