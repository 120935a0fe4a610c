using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents the content of a popup with a resize grip (optional template part <c>PART_ResizeGrip</c>)
/// that resizes the <see cref="DragResizableControl"/>.
/// </summary>
[TemplatePart("PART_ResizeGrip", typeof(Thumb))]
public class ResizablePopupContentHost : ContentControl
{
	/// <summary>
	/// Identifies the <see cref="RequestedMinWidth"/> property.
	/// </summary>
	public static readonly StyledProperty<double> RequestedMinWidthProperty =
		AvaloniaProperty.Register<ResizablePopupContentHost, double>(nameof(RequestedMinWidth));

	private Thumb? resizeGrip;
	// The grip's left edge stays while it resizes, so its horizontal drag delta counts from the press: the part applied so far
	private double appliedHorizontalDelta;

	static ResizablePopupContentHost() => AffectsMeasure<ResizablePopupContentHost>(RequestedMinWidthProperty);

	/// <summary>
	/// Gets or sets the control that the resize grip resizes; when none is set, a host in the template of a drag-resizable
	/// control resizes that control.
	/// </summary>
	public IDragResizableControl? DragResizableControl { get; set; }

	/// <summary>
	/// Gets or sets the minimum width that the popup content requests.
	/// </summary>
	public double RequestedMinWidth
	{
		get => this.GetValue(RequestedMinWidthProperty);
		set => this.SetValue(RequestedMinWidthProperty, value);
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		if (this.resizeGrip is not null)
		{
			this.resizeGrip.DragStarted -= this.OnResizeGripDragStarted;
			this.resizeGrip.DragDelta -= this.OnResizeGripDragDelta;
		}
		this.resizeGrip = e.NameScope.Find<Thumb>("PART_ResizeGrip");
		if (this.resizeGrip is not null)
		{
			this.resizeGrip.DragStarted += this.OnResizeGripDragStarted;
			this.resizeGrip.DragDelta += this.OnResizeGripDragDelta;
		}
	}

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size availableSize)
	{
		var size = base.MeasureOverride(availableSize);
		return new Size(Math.Max(size.Width, Math.Min(this.RequestedMinWidth, availableSize.Width)), size.Height);
	}

	private void OnResizeGripDragStarted(object? sender, VectorEventArgs e) => this.appliedHorizontalDelta = 0;

	private void OnResizeGripDragDelta(object? sender, VectorEventArgs e)
	{
		// The grip moves down with the bottom edge, so its vertical drag delta is the step since the last move
		(this.DragResizableControl ?? this.TemplatedParent as IDragResizableControl)?.ApplyDragResizeDelta(e.Vector.X - this.appliedHorizontalDelta, e.Vector.Y);
		this.appliedHorizontalDelta = e.Vector.X;
	}
}
