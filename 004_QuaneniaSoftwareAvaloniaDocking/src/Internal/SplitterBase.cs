using Avalonia.Controls;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// A drag-resize controller of a splitter element. Written plainly here: it resizes by deltas between the start and end
/// sizes of its subclass; the auto-hide popup that uses it comes with a later issue.
/// </summary>
internal abstract class SplitterBase
{
	private readonly SplitterElement element;

	/// <summary>Initializes the controller.</summary>
	protected SplitterBase(SplitterElement element, bool liveResize, bool useHostedPopups)
	{
		this.element = element;
		this.UseHostedPopups = useHostedPopups;
	}

	/// <summary>Whether popups are hosted in the window.</summary>
	protected bool UseHostedPopups { get; }

	/// <summary>The splitter element being dragged.</summary>
	protected SplitterElement S05() => this.element;

	/// <summary>The control that is resized.</summary>
	public virtual Control GetTargetControl() => this.element.ElementBefore;

	/// <summary>Resizes the target by the delta.</summary>
	protected virtual void ResizeByDelta(double delta) { }

	/// <summary>The smallest size.</summary>
	protected virtual double GetStartSize() => 0;

	/// <summary>The largest size.</summary>
	protected virtual double GetEndSize() => double.PositiveInfinity;
}
