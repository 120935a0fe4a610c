using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// A drag-resize controller of a splitter element: dragging the element's control resizes by the distance moved, kept
/// between the start and end sizes of its subclass (live, or once on release).
/// </summary>
internal abstract class SplitterBase
{
	private readonly SplitterElement element;
	private readonly bool liveResize;
	private Point? dragStart;
	private double delta;

	/// <summary>Initializes the controller and listens to the element's pointer.</summary>
	protected SplitterBase(SplitterElement element, bool liveResize, bool useHostedPopups)
	{
		this.element = element;
		this.liveResize = liveResize;
		this.UseHostedPopups = useHostedPopups;
		if (element.Control is not { } control)
			return;

		control.PointerPressed += (_, e) =>
		{
			// Positions are relative to the target control, so the offset is in its coordinates.
			// The delta restarts at 0 for each drag.
			this.dragStart = e.GetPosition(this.GetTargetControl());
			this.delta = 0;
			// Capture makes moves and the release arrive even when the pointer leaves the
			// splitter.
			e.Pointer.Capture(control);
			e.Handled = true;
		};
		control.PointerMoved += (_, e) =>
		{
			if (this.dragStart is not { } start)
				return;

			var offset = e.GetPosition(this.GetTargetControl()) - start;
			// Kept within [-start size, end size]. For example, with start 40 and end 100, an
			// offset of -70 gives -40.
			this.delta = System.Math.Clamp(element.Orientation == Orientation.Horizontal ? offset.X : offset.Y, -this.GetStartSize(), this.GetEndSize());
			if (this.liveResize)
				this.ResizeByDelta(this.delta);
		};
		control.PointerReleased += (_, e) =>
		{
			if (this.dragStart is null)
				return;

			this.dragStart = null;
			e.Pointer.Capture(null);
			// Without live resize, only the final delta is applied, once, on release.
			if (!this.liveResize)
				this.ResizeByDelta(this.delta);
		};
	}

	/// <summary>Whether popups are hosted in the window.</summary>
	protected bool UseHostedPopups { get; }

	/// <summary>The splitter element being dragged.</summary>
	protected SplitterElement GetElement() => this.element;

	/// <summary>The control whose bounds limit the resize (pointer positions are taken relative to it).</summary>
	public virtual Control GetTargetControl() => this.element.ElementBefore;

	/// <summary>Resizes the target by the distance moved since the drag began.</summary>
	protected virtual void ResizeByDelta(double delta) { }

	/// <summary>How far the splitter can move back (towards the start).</summary>
	protected virtual double GetStartSize() => 0;

	/// <summary>How far the splitter can move forward (towards the end).</summary>
	protected virtual double GetEndSize() => double.PositiveInfinity;
}
