using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// The state of a floating-window drag over dock sites: on each pointer move it finds the target host, shows a
/// <see cref="DockGuidePanel"/> over it and updates its guides; the guide under the pointer is the active target.
/// </summary>
internal class DragContext
{
	private readonly DragSourceInfo dragInfo;
	private EventHandler changed;
	/// <summary>
	/// The context is live from construction. Complete ends it once and for all.
	/// </summary>
	private bool isDragging = true;
	private bool isAttached;
	private bool isCtrlDown;
	private bool isShiftDown;
	private PixelPoint? pointerPosition;
	private Vector? offset;
	private DockHost targetHost;
	private DockGuidePanel guidePanel;

	/// <summary>Initializes the context.</summary>
	public DragContext(DockSite dockSite, DragSourceInfo dragInfo)
	{
		this.DockSite = dockSite;
		this.dragInfo = dragInfo;
	}

	/// <summary>The dock site.</summary>
	public DockSite DockSite { get; }

	/// <summary>The dragged dock host.</summary>
	protected DockHost DraggedDockHost => this.dragInfo?.DockHost ?? this.dragInfo?.GetFloatingWindow()?.FindLogicalDescendantOfType<DockHost>();

	/// <summary>The current target dock host.</summary>
	protected DockHost GetTargetHost() => this.targetHost;

	/// <summary>Whether Shift is held (pick the alternate nested host).</summary>
	protected bool IsShiftDown() => this.isShiftDown;

	/// <summary>Ctrl pressed or released (Ctrl suppresses docking).</summary>
	protected void SetCtrlDown(bool value) => this.isCtrlDown = value;

	/// <summary>Shift pressed or released.</summary>
	protected void SetShiftDown(bool value)
	{
		// An unchanged modifier does not re-run the target search.
		if (this.isShiftDown == value)
			return;

		this.isShiftDown = value;
		this.UpdateTarget();
	}

	/// <summary>Re-evaluates the target after a modifier change.</summary>
	protected void UpdateTarget() => this.Update();

	/// <summary>Cancels the drag (Escape), restoring the floating window location.</summary>
	protected void CancelDrag(Point originalLocation)
	{
		if (this.dragInfo?.GetFloatingWindow() is { } window)
		{
			window.Left = originalLocation.X;
			window.Top = originalLocation.Y;
		}

		// Cancelling completes with no target.
		this.Complete(null);
	}

	/// <summary>Whether the drag is going on.</summary>
	public bool IsDragging() => this.isDragging;

	/// <summary>The active drop target: the <see cref="DockGuideKey"/> under the pointer, if any.</summary>
	public object GetActiveTarget() => this.isDragging ? this.guidePanel?.GuideContext : null;

	/// <summary>Adds a handler of the changed notification.</summary>
	public void AddChangedHandler(EventHandler handler) => this.changed += handler;

	/// <summary>Removes a handler of the changed notification.</summary>
	public void RemoveChangedHandler(EventHandler handler) => this.changed -= handler;

	/// <summary>Updates the pointer position (screen pixels).</summary>
	public void UpdatePointerPosition(PixelPoint? position)
	{
		this.pointerPosition = position;
		this.Update();
	}

	/// <summary>Updates the drag offset (window minus pointer).</summary>
	public void UpdateOffset(Vector? value) => this.offset = value;

	/// <summary>Completes the drag, hiding the guides.</summary>
	public void Complete(object target)
	{
		// Later calls are ignored, so the changed notification for completion is raised only once.
		if (!this.isDragging)
			return;

		this.isDragging = false;
		// Clearing the target first drops the guide panel and resets the target site before
		// detaching from the top level.
		this.SetTarget(null);
		this.DetachFromTopLevel();
		this.RaiseChanged();
	}

	/// <summary>Finds the target under the pointer and updates the guides over it.</summary>
	private void Update()
	{
		if (!this.isDragging)
			return;

		// Attaching happens lazily on the first update, and only once.
		if (!this.isAttached)
		{
			this.isAttached = true;
			this.AttachToTopLevel();
		}

		// The point is null when there is no pointer position or the site is not in a top level. A
		// null point clears the target below.
		Point? point = this.pointerPosition is { } screen && TopLevel.GetTopLevel(this.DockSite) is not null ? this.DockSite.PointToClient(screen) : null;
		// Native floating windows lie above the site: the one under the pointer is the target
		this.SetTarget(point is { } p && !this.isCtrlDown ? this.DockSite.GetNativeFloatingDockHostAt(this.pointerPosition.Value, this.DraggedDockHost) ?? this.FindDockHostAtPoint(p) : null);
		if (this.guidePanel is { } panel && point is { } sitePoint && this.targetHost?.DockSite is { } targetSite)
		{
			var targetPoint = this.TransformPointBetweenSites(targetSite, sitePoint);
			// A panel shown in a different top level than the site maps the screen position
			// directly into its own coordinates. Otherwise the site point is transformed.
			panel.UpdateGuides(TopLevel.GetTopLevel(panel) is { } top && top != TopLevel.GetTopLevel(this.DockSite) ? panel.PointToClient(this.pointerPosition.Value) : this.ToGuideSpace(panel, targetPoint));
		}

		this.RaiseChanged();
	}

	/// <summary>Shows the guide panel over the target host (or none).</summary>
	private void SetTarget(DockHost host)
	{
		// The same host keeps its existing panel, so guides are not rebuilt on every pointer move.
		if (this.targetHost == host)
			return;

		this.ResetTargetSite();
		this.guidePanel = null;
		this.targetHost = host;
		if (host is null || this.DraggedDockHost is not { } dragged)
			return;

		// The hosted floating window's size is used when there is one, otherwise the dragged
		// host's bounds.
		var size = this.dragInfo?.GetFloatingWindow()?.Bounds.Size ?? dragged.Bounds.Size;
		this.guidePanel = new DockGuidePanel(dragged, host, size, true, true, true);
		this.SetGuidePanel(this.guidePanel);
		// Layout runs so the new panel is measured before its first UpdateGuides call.
		this.guidePanel.UpdateLayout();
		this.UpdateFloatingWindow();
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
