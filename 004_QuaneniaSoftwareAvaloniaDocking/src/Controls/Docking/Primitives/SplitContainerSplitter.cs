using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>The splitter between two slots of a <see cref="SplitContainerPanel"/>: dragging it moves length from one slot to the other.</summary>
public class SplitContainerSplitter : SplitterBase
{
	private double position;
	private Point? dragStart;
	/// <summary>
	/// Lengths captured at press time, so each move is computed from the press point and no
	/// rounding builds up between moves.
	/// </summary>
	private double startBefore, startAfter;

	/// <summary>Identifies the <see cref="Orientation"/> property.</summary>
	public static readonly StyledProperty<Orientation> OrientationProperty = AvaloniaProperty.Register<SplitContainerSplitter, Orientation>(nameof(Orientation));

	static SplitContainerSplitter()
	{
		OrientationProperty.Changed.AddClassHandler<SplitContainerSplitter>((x, _) => x.Cursor = new Cursor(x.Orientation == Orientation.Horizontal ? StandardCursorType.SizeWestEast : StandardCursorType.SizeNorthSouth));
	}

	/// <summary>Initializes a new instance of the <see cref="SplitContainerSplitter"/> class.</summary>
	public SplitContainerSplitter() => this.Cursor = new Cursor(StandardCursorType.SizeWestEast);

	/// <summary>The orientation of the panel (a horizontal panel has vertical splitters).</summary>
	public Orientation Orientation
	{
		get => this.GetValue(OrientationProperty);
		set => this.SetValue(OrientationProperty, value);
	}

	/// <summary>The element before the splitter.</summary>
	public Control ElementBefore { get; set; }

	/// <summary>The element after the splitter.</summary>
	public Control ElementAfter { get; set; }

	/// <summary>The position of the splitter along the panel.</summary>
	public double GetPosition() => this.position;

	/// <summary>Sets the position of the splitter along the panel.</summary>
	public void SetPosition(double value) => this.position = value;

	private double Along(Point point) => this.Orientation == Orientation.Horizontal ? point.X : point.Y;

	/// <inheritdoc />
	protected override void OnPointerPressed(PointerPressedEventArgs e)
	{
		base.OnPointerPressed(e);
		// A drag starts only with the left button, inside a panel, with both neighbours assigned.
		if (this.Parent is not SplitContainerPanel panel || this.ElementBefore is null || this.ElementAfter is null || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
			return;

		this.dragStart = e.GetPosition(panel);
		this.startBefore = SplitContainerPanel.GetSlotLength(this.ElementBefore);
		this.startAfter = SplitContainerPanel.GetSlotLength(this.ElementAfter);
		this.IsHighlighted = true;
		// Capture keeps move events coming when the pointer leaves the thin splitter.
		e.Pointer.Capture(this);
		e.Handled = true;
	}

	/// <inheritdoc />
	protected override void OnPointerMoved(PointerEventArgs e)
	{
		base.OnPointerMoved(e);
		if (this.dragStart is not { } start || this.Parent is not SplitContainerPanel panel)
			return;

		// Keep both slots within their min and max lengths
		var minBefore = this.Along((this.ElementBefore as ContainerDockNode)?.MinSize is { } a ? new Point(a.Width, a.Height) : default);
		var minAfter = this.Along((this.ElementAfter as ContainerDockNode)?.MinSize is { } b ? new Point(b.Width, b.Height) : default);
		// The lower bound keeps the slot before at its minimum and the upper bound keeps the slot
		// after at its minimum. When both cannot hold, Math.Min keeps the lower bound at or below
		// the upper, which Math.Clamp requires.
		var delta = Math.Clamp(this.Along(e.GetPosition(panel)) - this.Along(start), Math.Min(minBefore - this.startBefore, this.startAfter - minAfter), this.startAfter - minAfter);

		SplitContainerPanel.SetSlotLength(this.ElementBefore, this.startBefore + delta);
		SplitContainerPanel.SetSlotLength(this.ElementAfter, this.startAfter - delta);
		// Writes the new lengths into DockedSize so the next layout pass keeps them as desired
		// lengths.
		panel.UpdateDockedSizes();
		panel.InvalidateMeasure();
		panel.InvalidateArrange();
		e.Handled = true;
	}

	/// <inheritdoc />
	protected override void OnPointerReleased(PointerReleasedEventArgs e)
	{
		base.OnPointerReleased(e);
		if (this.dragStart is null)
			return;

		this.dragStart = null;
		this.IsHighlighted = false;
		e.Pointer.Capture(null);
		e.Handled = true;
	}

	/// <inheritdoc />
	protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
	{
		base.OnPointerCaptureLost(e);
		// Ends the drag when capture is taken away without a release.
		this.dragStart = null;
		this.IsHighlighted = false;
	}
}
