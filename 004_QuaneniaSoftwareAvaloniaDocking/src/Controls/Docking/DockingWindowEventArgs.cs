using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>Cancelable event data about a docking window.</summary>
public class DockingWindowEventArgs : CancelEventArgs
{
	/// <summary>The docking window.</summary>
	public DockingWindow Window { get; set; }
}
