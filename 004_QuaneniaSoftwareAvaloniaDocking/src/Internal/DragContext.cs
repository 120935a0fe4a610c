using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// The state of a floating-window drag over a dock site. Written plainly here: it tracks the pointer and the
/// modifiers and reports changes, but finds no targets and shows no guides (drag-and-drop docking comes later).
/// </summary>
internal class DragContext
{
	private readonly GS dragInfo;
	private EventHandler changed;
	private bool isDragging = true;
	private bool isCtrlDown;
	private bool isShiftDown;
	private PixelPoint? pointerPosition;
	private Vector? offset;

	/// <summary>Initializes the context.</summary>
	public DragContext(DockSite dockSite, GS dragInfo)
	{
		this.DockSite = dockSite;
		this.dragInfo = dragInfo;
	}

	/// <summary>The dock site.</summary>
	public DockSite DockSite { get; }

	/// <summary>The dragged dock host.</summary>
	protected DockHost N0C => this.dragInfo?.PBu()?.FindLogicalDescendantOfType<DockHost>();

	/// <summary>The current target dock host.</summary>
	protected DockHost X0N() => null;

	/// <summary>Whether Shift is held (pick the alternate nested host).</summary>
	protected bool y0a() => this.isShiftDown;

	/// <summary>Ctrl pressed or released.</summary>
	protected void g0A(bool value) => this.isCtrlDown = value;

	/// <summary>Shift pressed or released.</summary>
	protected void v0Y(bool value) => this.isShiftDown = value;

	/// <summary>Re-evaluates the target after a modifier change.</summary>
	protected void x0k() => this.RaiseChanged();

	/// <summary>Cancels the drag (Escape), restoring the floating window location.</summary>
	protected void u01(Point originalLocation)
	{
		if (this.dragInfo?.PBu() is { } window)
		{
			window.Left = originalLocation.X;
			window.Top = originalLocation.Y;
		}

		this.Complete(null);
	}

	/// <summary>Whether the drag is going on.</summary>
	public bool IsDragging() => this.isDragging;

	/// <summary>The active drop target (none).</summary>
	public object GetActiveTarget() => null;

	/// <summary>Adds a handler of the changed notification.</summary>
	public void AddChangedHandler(EventHandler handler) => this.changed += handler;

	/// <summary>Removes a handler of the changed notification.</summary>
	public void RemoveChangedHandler(EventHandler handler) => this.changed -= handler;

	/// <summary>Updates the pointer position (screen pixels).</summary>
	public void UpdatePointerPosition(PixelPoint? position)
	{
		this.pointerPosition = position;
		this.RaiseChanged();
	}

	/// <summary>Updates the drag offset.</summary>
	public void UpdateOffset(Vector? value) => this.offset = value;

	/// <summary>Completes the drag.</summary>
	public void Complete(object target)
	{
		this.isDragging = false;
		this.ResetTargetSite();
		this.DetachFromTopLevel();
	}

	private void RaiseChanged() => this.changed?.Invoke(this, EventArgs.Empty);

	/// <summary>Resets the target site.</summary>
	protected virtual void ResetTargetSite() { }

	/// <summary>Transforms a point into guide space.</summary>
	protected virtual Point ToGuideSpace(Control control, Point point) => point;

	/// <summary>Transforms a point from this site to another.</summary>
	protected virtual Point TransformPointBetweenSites(DockSite dockSite, Point point) => point;

	/// <summary>Sets the guide panel.</summary>
	protected virtual void SetGuidePanel(DockGuidePanel dockGuidePanel) { }

	/// <summary>Finds the dock host at the point.</summary>
	protected virtual DockHost FindDockHostAtPoint(Point point) => null;

	/// <summary>Resets the map of target hosts.</summary>
	public virtual void ResetTargetMap() { }

	/// <summary>Attaches to the top level.</summary>
	protected virtual void AttachToTopLevel() { }

	/// <summary>Detaches from the top level.</summary>
	protected virtual void DetachFromTopLevel() { }

	/// <summary>Updates the floating window.</summary>
	protected virtual void UpdateFloatingWindow() { }
}
