/*
 * Resizes a docked tool window container by dragging the splitter next to it. The first size query
 * runs EnsureSizes, which captures the container's extent along the splitter's orientation. It
 * then derives how far the splitter may move toward its start and its end, using the min and max
 * container sizes and the room left in the target control. GetStartSize and GetEndSize return
 * those limits. ResizeByDelta applies each delta to the captured extent, stores the new auto-hide
 * container size and resizes the container's parent. Outside hosted popups it also repositions the
 * enclosing anchor window.
 */
namespace QuaneniaSoftware.Internal;

using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.VisualTree;

/// <summary>
/// Represents a splitter that resizes a docked tool window container.
/// </summary>
internal class ToolWindowSplitter : SplitterBase
{
	private readonly ToolWindowContainer toolWindowContainer;

	private readonly DockHost dockHost;

	private readonly Dock dock;

	/// <summary>
	/// Null until EnsureSizes runs. Its presence gates the one-time computation of all three cached
	/// values, and nothing shown resets them.
	/// </summary>
	private double? startSize;

	private double? initialExtent;

	private double? endSize;

	/// <summary>
	/// Returns the control whose bounds limit the resize.
	/// </summary>
	public override Control GetTargetControl()
	{
		Control control = dockHost.GetLayoutArea();
		if (control == null)
		{
			control = dockHost;
		}
		return control;
	}

	public ToolWindowSplitter(DockHost dockHost, SplitterElement splitter, Dock dock, bool liveResize, bool useHostedPopups)
		: base(splitter, liveResize, useHostedPopups)
	{
		this.dockHost = dockHost ?? throw new ArgumentNullException("dockHost");
		this.dock = dock;
		// The container may sit on either side of the splitter; the element before it is checked
		// first.
		toolWindowContainer = splitter.ElementBefore as ToolWindowContainer ?? splitter.ElementAfter as ToolWindowContainer;
		if (toolWindowContainer == null)
		{
			throw new ArgumentException("Splitter is not properly configured with a ToolWindowContainer.", "splitter");
		}
	}

	/// <summary>
	/// Resizes the tool window container by the specified amount.
	/// </summary>
	/// <param name="resizeAmount">The amount to increase or decrease the size.</param>
	protected override void ResizeByDelta(double resizeAmount)
	{
		switch (dock)
		{
		case Dock.Bottom:
		case Dock.Right:
			// For bottom and right docks the container grows as the splitter moves toward its
			// start, so the delta is negated. For example, a delta of -30 on a right dock adds 30
			// to the extent.
			resizeAmount *= -1.0;
			break;
		}
		// Extent of the element from GetElement. It is added to the new container extent so the
		// parent covers both.
		double sizeExtent = QuaneniaSoftware.UI.Avalonia.Controls.OrientedElementExtensions.GetSizeExtent(GetElement(), GetElement().GetBounds());
		// The delta is applied to the extent captured when sizes were first computed, not to the
		// current size, and the result is clamped at zero.
		double extentResized = Math.Max(0.0, GetInitialExtent() + resizeAmount);
		// Only the extent changes; the other dimension is kept from the current auto-hide
		// container size.
		toolWindowContainer.SetAutoHideContainerSize(QuaneniaSoftware.UI.Avalonia.Controls.OrientedElementExtensions.CreateSize(GetElement(), extentResized, QuaneniaSoftware.UI.Avalonia.Controls.OrientedElementExtensions.GetSizeAscent(GetElement(), toolWindowContainer.GetAutoHideContainerSize())));
		if (toolWindowContainer.Parent is Layoutable parent)
		{
			if (GetElement().Orientation == Orientation.Horizontal)
			{
				parent.Width = sizeExtent + extentResized;
			}
			else
			{
				parent.Height = sizeExtent + extentResized;
			}
			if (!UseHostedPopups)
			{
				UpdateAnchorWindowPlacement();
			}
		}
	}

	protected override double GetStartSize()
	{
		EnsureSizes();
		return startSize.GetValueOrDefault();
	}

	protected override double GetEndSize()
	{
		EnsureSizes();
		return endSize.GetValueOrDefault();
	}

	private double GetInitialExtent()
	{
		EnsureSizes();
		return initialExtent.GetValueOrDefault();
	}

	private void EnsureSizes()
	{
		if (!startSize.HasValue)
		{
			initialExtent = QuaneniaSoftware.UI.Avalonia.Controls.OrientedElementExtensions.GetSizeExtent(GetElement(), ((Visual)toolWindowContainer).Bounds.Size);
			Size size = ((Visual)GetTargetControl()).Bounds.Size;
			Rect bounds = GetElement().GetBounds();
			DockingWindow selectedWindow = toolWindowContainer.SelectedWindow;
			Size resolvedMinSize = selectedWindow?.ContainerMinSizeResolved ?? toolWindowContainer.GetDefaultMinSize();
			Size maxSize = selectedWindow?.ContainerMaxSizeResolved ?? toolWindowContainer.GetDefaultMaxSize();
			// Available room is the target extent minus a 15-pixel margin and the element's
			// extent, and both limits are capped by it. For example, a target of 800 and an
			// element of 5 leave 780, so a min of 100 stays 100.
			double minPanelSize = Math.Max(0.0, Math.Min(QuaneniaSoftware.UI.Avalonia.Controls.OrientedElementExtensions.GetSizeExtent(GetElement(), size) - 15.0 - QuaneniaSoftware.UI.Avalonia.Controls.OrientedElementExtensions.GetSizeExtent(GetElement(), bounds), QuaneniaSoftware.UI.Avalonia.Controls.OrientedElementExtensions.GetSizeExtent(GetElement(), resolvedMinSize)));
			double maxPanelSize = Math.Max(0.0, Math.Min(QuaneniaSoftware.UI.Avalonia.Controls.OrientedElementExtensions.GetSizeExtent(GetElement(), size) - 15.0 - QuaneniaSoftware.UI.Avalonia.Controls.OrientedElementExtensions.GetSizeExtent(GetElement(), bounds), QuaneniaSoftware.UI.Avalonia.Controls.OrientedElementExtensions.GetSizeExtent(GetElement(), maxSize)));
			switch (dock)
			{
			case Dock.Left:
			case Dock.Top:
				// For left and top docks, moving toward the start shrinks the container. For
				// example, an extent of 300 with a min of 100 and a max of 500 gives a start of
				// 200 and an end of 200.
				startSize = Math.Max(0.0, initialExtent.Value - minPanelSize);
				endSize = Math.Max(0.0, maxPanelSize - initialExtent.Value);
				break;
			case Dock.Right:
			case Dock.Bottom:
				// The mirror of the left/top case, because these docks grow toward the start.
				startSize = Math.Max(0.0, maxPanelSize - initialExtent.Value);
				endSize = Math.Max(0.0, initialExtent.Value - minPanelSize);
				break;
			}
		}
	}

	private void UpdateAnchorWindowPlacement()
	{
		StyledElement styledElement = toolWindowContainer.Parent;
		if (styledElement is Visual visual && visual.FindAncestorOfType<DockAnchorWindow>(false) is DockAnchorWindow anchorWindow)
		{
			anchorWindow.UpdatePlacement();
		}
	}
}
