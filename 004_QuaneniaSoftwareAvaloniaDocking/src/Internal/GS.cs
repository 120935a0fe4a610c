using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.Internal;

/// <summary>The drag-source info passed to a <see cref="DragContext"/>.</summary>
internal class GS
{
	private readonly FloatingWindowControl floatingWindow;

	/// <summary>Initializes the info with the dragged hosted floating window (or null for native windows).</summary>
	public GS(FloatingWindowControl floatingWindow) => this.floatingWindow = floatingWindow;

	/// <summary>The dragged hosted floating window, or null.</summary>
	public FloatingWindowControl PBu() => this.floatingWindow;
}
