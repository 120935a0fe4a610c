using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents an adorner used for internal implementation when dragging.
/// </summary>
internal class DockAnchorWindow : Window
{
	/******************************** Data Members Section ********************************/

	/// <summary>
	/// Stores the <see cref="Dock"/> for the adorner.
	/// </summary>
	private Dock? _dock;

	/// <summary>
	/// Stores a value indicating whether the adorner follows position, size and flow direction changes of the parent window.
	/// </summary>
	private readonly bool _keepDockSize;

	/// <summary>
	/// Gets the parent <see cref="Window"/> if the target element is located within a window.
	/// </summary>
	private Window? _parentWindow;

	/// <summary>
	/// Gets a value indicating whether event handlers have been attached to the parent window.
	/// </summary>
	private bool _raised;

	/// <summary>
	/// Gets the <see cref="Control"/> to associate the adorner with.
	/// </summary>
	private readonly Control _targetElement;

	/// <summary>
	/// A root control for the adorner
	/// </summary>
	private readonly LayoutTransformControl _innerLayoutTransformControl = new();

	private Thickness _border;

	/// <summary>
	/// With trackParentWindow the adorner follows the parent's position, size and flow direction;
	/// it also becomes topmost when the parent is topmost, so it cannot fall behind it.
	/// </summary>
	public DockAnchorWindow(Control targetElement, Control child, bool isHitTestVisible, bool trackParentWindow, bool topmost)
	{
		Child = child ?? throw new ArgumentNullException(nameof(child));
		_targetElement = targetElement ?? throw new ArgumentNullException(nameof(targetElement));
		_keepDockSize = trackParentWindow;

		var parentWindow = targetElement.FindAncestorOfType<Window>();
		if (parentWindow != null)
		{
			topmost |= parentWindow.Topmost;
		}

		Background = Brushes.Transparent;
		CanResize = false;
		Content = _innerLayoutTransformControl;
		FlowDirection = targetElement.FlowDirection;
		IsHitTestVisible = isHitTestVisible;
		MinWidth = 0.0;
		MinHeight = 0.0;
		// Showing the adorner must not take activation or focus away from the window being worked
		// in.
		ShowActivated = false;
		ShowInTaskbar = false;
		SystemDecorations = SystemDecorations.None;
		Topmost = topmost;
		TransparencyLevelHint = new SingleItemList<WindowTransparencyLevel>(WindowTransparencyLevel.Transparent);
		Focusable = false;

		if (trackParentWindow)
		{
			AssociatedWindow = parentWindow;
		}
	}

	/******************************** Public Members Section ********************************/

	private Control? Child
	{
		get => _innerLayoutTransformControl.Child;

		set
		{
			_innerLayoutTransformControl.Child = value;
		}
	}

	/// <summary>
	/// Re-aligns the adorner to properly display over the target element.
	/// </summary>
	public void UpdatePlacement()
	{
		if (_targetElement == null || !_targetElement.IsVisible)
		{
			return;
		}

		var child = Child;
		var childWidth = child?.Width ?? 0.0;
		var childHeight = child?.Height ?? 0.0;

		Point target;
		Size size;

		// Docked sides take their thickness from the child's own Width or Height, so the child
		// needs explicit sizes; 0 is used only when there is no child.
		switch (_dock)
		{
			case Dock.Top:
				target = new Point(0, 0);
				size = new Size(_targetElement.Bounds.Width, childHeight);
				break;
			case Dock.Right:
				target = new Point(_targetElement.Bounds.Width - childWidth, 0);
				size = new Size(childWidth, _targetElement.Bounds.Height);
				break;
			case Dock.Bottom:
				target = new Point(0, _targetElement.Bounds.Height - childHeight);
				size = new Size(_targetElement.Bounds.Width, childHeight);
				break;
			case Dock.Left:
				target = new Point(0, 0);
				size = new Size(childWidth, _targetElement.Bounds.Height);
				break;
			default:
				// Undocked, the adorner covers the target grown by the padding; padding 4 on a
				// 100x50 target gives origin (-4,-4) and size 108x58.
				target = new Point(-GetPadding().Left, -GetPadding().Top);
				size = new Size(_targetElement.Bounds.Width + GetPadding().Left + GetPadding().Right, _targetElement.Bounds.Height + GetPadding().Top + GetPadding().Bottom);
				break;
		}

		// Under right-to-left flow the target's x axis is mirrored, so the adorner's left edge on
		// screen lies at X plus its width.
		if (_targetElement.FlowDirection == FlowDirection.RightToLeft)
		{
			target = target.WithX(target.X + size.Width);
		}

		var identityScale = new Size(1.0, 1.0);
		var scale = identityScale;

		var topLevel = TopLevel.GetTopLevel(_targetElement);
		if (topLevel != null)
		{
			// The scale comes from mapping a unit square into the top level; absolute values
			// ignore flips. A 2x scaled target turns a 100x20 strip into 200x40.
			var elemOrigin = _targetElement.TransformToVisual(topLevel);
			if (elemOrigin.HasValue)
			{
				var unitRect = new Rect(new Point(0, 0), identityScale);
				var elemScreenOrigin = new Rect(elemOrigin.Value.Transform(unitRect.TopLeft),
					elemOrigin.Value.Transform(unitRect.BottomRight));
				scale = new Size(Math.Abs(elemScreenOrigin.Size.Width),
					Math.Abs(elemScreenOrigin.Size.Height));
			}
		}

		// Nearly equal keeps rounding noise from installing a transform.
		if (!scale.NearlyEquals(identityScale))
		{
			size = new Size(size.Width * scale.Width, size.Height * scale.Height);
			_innerLayoutTransformControl.LayoutTransform = new ScaleTransform(scale.Width, scale.Height);
		}
		else
		{
			_innerLayoutTransformControl.LayoutTransform = null;
		}

		Width = size.Width;
		Height = size.Height;

		var position = _targetElement.PointToScreen(target);
		var changeDockSize = false;
		// when the screens use different scalings, move to the origin first and then do the actual move
		if (!IsLoaded)
		{
			var screens = Screens.All;
			if (screens.Count > 1)
			{
				var screenScaling = screens[0].Scaling;
				changeDockSize = !screens.All(x => x.Scaling == screenScaling);
			}
		}

		if (changeDockSize)
		{
			// Content is hidden while parked at the origin; the queued move runs after Reveal has
			// shown the window.
			_innerLayoutTransformControl.IsVisible = false;
			Position = PixelPoint.Origin;

			Dispatcher.UIThread.InvokeAsync(() =>
			{
				Position = position;
				_innerLayoutTransformControl.IsVisible = true;
			});
			return;
		}

		Position = position;
	}

	/// <summary>
	/// Reveals the adorner docked to the specified side of the target element.
	/// </summary>
	/// <param name="dock"></param>
	public void DockTo(Dock dock) => Reveal(dock as Dock?);
	
	/// <summary>
	/// Reveals the adorner over the whole target element.
	/// </summary>
	public void ShowUndocked() => Reveal(default(Dock?));

	/// <summary>
	/// Reveals the adorner using the layout specified by the argument.
	/// </summary>
	private void Reveal(Dock? dock)
	{
		_dock = dock;
		UpdatePlacement();

		// Owning the adorner by the tracked parent keeps it above that window.
		if (_parentWindow == null)
		{
			Show();
			return;
		}
		Show(_parentWindow);
	}
	
	protected override void ArrangeCore(Rect finalRect)
	{
		base.ArrangeCore(finalRect);

		if (OperatingSystem.IsLinux())
		{
			// On Linux only, the current position is assigned again after every arrange.
			Position = Position;
		}
	}
	
	/// <summary>
	/// Gets the padding applied around the target element when the adorner is not docked.
	/// </summary>
	public Thickness GetPadding() => _border;

	/// <summary>
	/// Sets the padding applied around the target element when the adorner is not docked.
	/// </summary>
	public void SetPadding(Thickness padding)
	{
		_border = padding;
	}

	protected override void OnClosed(EventArgs e)
	{
		base.OnClosed(e);

		// Detaching from the parent removes its event handlers, so a closed adorner no longer
		// reacts to the parent.
		AssociatedWindow = null;
		_innerLayoutTransformControl.Child = null; // Ensure any hosted user control for preview is disassociated from the preview adorner window
	}

	/******************************** Internal Members Section ********************************/

	private Window? AssociatedWindow
	{
		set
		{
			// Old handlers are removed before switching windows, so they are never attached twice.
			if (_parentWindow != null && _raised)
			{
				_parentWindow.PositionChanged -= OnWindowPositionChanged;
				_parentWindow.PropertyChanged -= OnWindowPropertyChanged;
				_parentWindow.SizeChanged -= OnWindowSizeChanged;
			}

			_parentWindow = value;
			
			// Handlers are attached only when tracking is on and there is a parent window.
			if (!_keepDockSize || _parentWindow == null) return;

			_raised = true;
			_parentWindow.PropertyChanged += OnWindowPropertyChanged;
			_parentWindow.PositionChanged += OnWindowPositionChanged;
			_parentWindow.SizeChanged += OnWindowSizeChanged;
		}
	}

	/******************************** Private Members Section ********************************/

	private void OnWindowPositionChanged(object? sender, EventArgs e)
	{
		if (_keepDockSize)
		{
			UpdatePlacement();
		}
	}

	private void OnWindowPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
	{
		if (!_keepDockSize)
		{
			return;
		}
		if (e.Property == FlowDirectionProperty)
		{
			UpdatePlacement();
		}
	}
	
	private void OnWindowSizeChanged(object? sender, SizeChangedEventArgs e)
	{
		if (!_keepDockSize)
		{
			return;
		}
		
		// Queued at Send priority instead of run inline, so placement runs after the size change
		// is handled but ahead of other queued work.
		Dispatcher.UIThread.InvokeAsync(UpdatePlacement, DispatcherPriority.Send);
	}
}
