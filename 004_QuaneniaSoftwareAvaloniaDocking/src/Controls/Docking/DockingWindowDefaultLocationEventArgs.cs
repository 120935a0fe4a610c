using System;
using Avalonia;
using Avalonia.Controls;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>Event data raised when a window with no remembered place opens: the handler can choose where it goes.</summary>
public class DockingWindowDefaultLocationEventArgs : EventArgs
{
	/// <summary>Initializes the event data.</summary>
	public DockingWindowDefaultLocationEventArgs(DockingWindow window, DockingWindowState state)
	{
		this.Window = window;
		this.State = state;
	}

	/// <summary>The window.</summary>
	public DockingWindow Window { get; }

	/// <summary>The state the window opens in.</summary>
	public DockingWindowState State { get; }

	/// <summary>The target to dock or attach to.</summary>
	public IDockTarget Target { get; set; }

	/// <summary>Whether the window floats.</summary>
	public bool ShouldFloat { get; set; }

	/// <summary>The side of the target to dock to, or <see langword="null"/> to attach.</summary>
	public Dock? Side { get; set; }

	/// <summary>The floating location.</summary>
	public Point? FloatingLocation { get; set; }
}
