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
			this.resizeGrip.DragDelta -= this.OnResizeGripDragDelta;
		this.resizeGrip = e.NameScope.Find<Thumb>("PART_ResizeGrip");
		if (this.resizeGrip is not null)
			this.resizeGrip.DragDelta += this.OnResizeGripDragDelta;
	}

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size availableSize)
	{
		var size = base.MeasureOverride(availableSize);
		return new Size(Math.Max(size.Width, Math.Min(this.RequestedMinWidth, availableSize.Width)), size.Height);
	}

	private void OnResizeGripDragDelta(object? sender, VectorEventArgs e)
		=> (this.DragResizableControl ?? this.TemplatedParent as IDragResizableControl)?.ApplyDragResizeDelta(e.Vector.X, e.Vector.Y);
}
