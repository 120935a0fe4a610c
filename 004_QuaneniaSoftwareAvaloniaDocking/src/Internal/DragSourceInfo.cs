using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.Internal;

/// <summary>The drag-source info passed to a <see cref="DragContext"/>.</summary>
internal class DragSourceInfo
{
	private readonly FloatingWindowControl floatingWindow;

	/// <summary>Initializes the info for a hosted floating window, or a native one's dock host.</summary>
	public DragSourceInfo(FloatingWindowControl floatingWindow, DockHost dockHost = null)
	{
		this.floatingWindow = floatingWindow;
		// Either argument may be null. DraggedDockHost prefers DockHost and otherwise searches the
		// floating window's logical descendants for one.
		this.DockHost = dockHost;
	}

	/// <summary>The dragged dock host of a native floating window.</summary>
	public DockHost DockHost { get; }

	/// <summary>The hosted floating window (null for native windows).</summary>
	public FloatingWindowControl GetFloatingWindow() => this.floatingWindow;
}
