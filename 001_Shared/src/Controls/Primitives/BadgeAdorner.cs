using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Used as an adorner for a <see cref="Badge"/>.
/// </summary>
internal class BadgeAdorner : Canvas, IDisposable
{
	private readonly Badge _badge;
	private readonly Visual _adorned;
	private AdornerLayer? _adornerLayer;
	private bool _isDisposed;

	/// <summary>
	/// Static constructor for <see cref="BadgeAdorner"/>.
	/// </summary>
	static BadgeAdorner()
		=> ZIndexProperty.OverrideDefaultValue<BadgeAdorner>(-1000);

	/// <summary>
	/// Initializes a new instance of the <see cref="BadgeAdorner"/> instance.
	/// </summary>
	/// <param name="badge">The badge to display.</param>
	/// <param name="adorned">The adorned element.</param>
	public BadgeAdorner(Badge badge, Visual adorned)
	{
		_badge = badge ?? throw new ArgumentNullException(nameof(badge));
		_adorned = adorned ?? throw new ArgumentNullException(nameof(adorned));

		// Setup state change bindings
		_badge[!IsEnabledProperty] = _adorned[!IsEnabledProperty];
		// Only takes the adorned element's data context when the badge has none, so a context set
		// on the badge is kept.
		if (_badge.DataContext == null)
			_badge[!DataContextProperty] = _adorned[!DataContextProperty];

		// The badge is a child of this canvas, so the Canvas Left and Top set in UpdatePosition
		// place it.
		Children.Add(_badge);

		// AttachedToVisualTree will not fire for an attachment that already happened, so the
		// adorner is added now.
		if (_adorned.IsAttachedToVisualTree())
			AddAdorner();

		// Setup event handlers
		_adorned.AttachedToVisualTree += OnAttachedToVisualTree;
		_adorned.DetachedFromVisualTree += OnDetachedFromVisualTree;
		_adorned.PropertyChanged += OnAdornedPropertyChanged;
		_badge.SizeChanged += OnBadgeSizeChanged;

		UpdateZIndex();
	}

	/// <summary>
	/// Adds the adorner to the adorner layer of the adorned element.
	/// </summary>
	private void AddAdorner()
	{
		// If no layer is found the field stays null, and the next attachment searches again. Once
		// found, the layer is reused.
		_adornerLayer ??= AdornerLayer.GetAdornerLayer(_adorned);

		if (_adornerLayer != null)
		{
			var overlayHost = _adorned.FindAncestorOfType<OverlayHost>();

			if (overlayHost != null)
				SetCurrentValue(ZIndexProperty, -1);

			_adornerLayer.Children.Add(this);

			SetValue(AdornerLayer.AdornedElementProperty, _adorned);
			_badge[!IsVisibleProperty] = _adorned[!IsVisibleProperty];

			// Deferred so the badge has been laid out and its Bounds hold its real size.
			Dispatcher.UIThread.InvokeAsync(UpdatePosition);
		}
	}

	/// <summary>
	/// Called when the adorned element is attached to the visual tree.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">Event arguments.</param>
	private void OnAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
		=> AddAdorner();

	/// <summary>
	/// Called when the adorned element is detached from the visual tree.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">Event arguments.</param>
	private void OnDetachedFromVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
		=> RemoveAdorner();
	
	/// <summary>
	/// Called when a property of the adorned element changes.
	/// </summary>
	/// <param name="e">Event arguments.</param>
	private void OnAdornedPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
	{
		if (e.Property == IsVisibleProperty)
			_badge.IsAdornedElementVisible = e.GetNewValue<bool>();
		else if (e.Property == BoundsProperty)
			UpdatePosition();
		else if (e.Property == ZIndexProperty)
			UpdateZIndex();
	}

	/// <summary>
	/// Called when the <see cref="Badge"/> changes size.
	/// </summary>
	/// <param name="e">Event arguments.</param>
	private void OnBadgeSizeChanged(object? sender, SizeChangedEventArgs e)
		=> UpdatePosition();

	/// <summary>
	/// Removes the adorner.
	/// </summary>
	private void RemoveAdorner()
	{
		if (_adornerLayer != null)
		{
			_adornerLayer.Children.Remove(this);
			SetValue(AdornerLayer.AdornedElementProperty, null);
		}
	}

	/// <summary>
	/// Updates the position of the badge relative to the adorned element.
	/// </summary>
	internal void UpdatePosition()
	{
		var badgeBounds = _badge.Bounds;
		var badgeSize = badgeBounds.Size;
		var adornedBounds = _adorned.Bounds;
		var elementSize = adornedBounds.Size;

		// Left and top alignment make the canvas offsets the badge's top-left corner.
		_badge.HorizontalAlignment = HorizontalAlignment.Left;
		_badge.VerticalAlignment = VerticalAlignment.Top;

		double x;

		switch (BadgeService.GetHorizontalAlignment(_adorned))
		{
			case AdornmentHorizontalAlignment.CenterAroundInterior:
				// With an element 40 wide and a badge 16 wide: centred gives 12, Outer 4 (ending
				// at the middle), Inner 20, CenterAroundLeft -8, Left -16, CenterAroundExterior
				// 32, RightInterior 24, Right 40.
				x = ((elementSize.Width - badgeSize.Width) / 2).Round(0);
				break;

			case AdornmentHorizontalAlignment.Outer:
				x = (elementSize.Width / 2).Round(0) - badgeSize.Width;
				break;

			case AdornmentHorizontalAlignment.Inner:
				x = (elementSize.Width / 2).Round(0);
				break;

			case AdornmentHorizontalAlignment.CenterAroundLeft:
				x = -(badgeSize.Width / 2).Round(0);
				break;

			case AdornmentHorizontalAlignment.LeftInterior:
				x = 0;
				break;

			case AdornmentHorizontalAlignment.Left:
				x = -badgeSize.Width;
				break;

			case AdornmentHorizontalAlignment.CenterAroundExterior:
				x = elementSize.Width - (badgeSize.Width / 2).Round(0);
				break;

			case AdornmentHorizontalAlignment.RightInterior:
				x = elementSize.Width - badgeSize.Width;
				break;

			case AdornmentHorizontalAlignment.Right:
				x = elementSize.Width;
				break;

			default:
				x = 0;
				break;
		}

		double y;

		switch (BadgeService.GetVerticalAlignment(_adorned))
		{
			case AdornmentVerticalAlignment.CenterAroundInterior:
				y = ((elementSize.Height - badgeSize.Height) / 2).Round(0);
				break;

			case AdornmentVerticalAlignment.Outer:
				y = (elementSize.Height / 2).Round(0) - badgeSize.Height;
				break;

			case AdornmentVerticalAlignment.Inner:
				y = (elementSize.Height / 2).Round(0);
				break;

			case AdornmentVerticalAlignment.CenterAroundTop:
				y = -(badgeSize.Height / 2).Round(0);
				break;

			case AdornmentVerticalAlignment.FlushTopInterior:
				y = 0;
				break;

			case AdornmentVerticalAlignment.FlushTopExterior:
				y = -badgeSize.Height;
				break;

			case AdornmentVerticalAlignment.CenterAroundExterior:
				y = elementSize.Height - (badgeSize.Height / 2).Round(0);
				break;

			case AdornmentVerticalAlignment.FlushBottomInterior:
				y = elementSize.Height - badgeSize.Height;
				break;

			case AdornmentVerticalAlignment.FlushBottomExterior:
				y = elementSize.Height;
				break;

			default:
				y = 0;
				break;
		}

		// Offsets are added after alignment, so they shift every alignment alike.
		x += BadgeService.GetHorizontalOffset(_adorned);
		y += BadgeService.GetVerticalOffset(_adorned);

		Canvas.SetLeft(_badge, x);
		Canvas.SetTop(_badge, y);

		var clip = new Rect(x, y, badgeBounds.Width, badgeBounds.Height);
		// Clipping is on only while the badge lies wholly inside the element. A badge that reaches
		// outside, such as x 32 with width 16 on a 40-wide element, is not clipped.
		var isClipEnabled = new Rect(elementSize).Contains(clip);

		// Returns early when the setting is unchanged, so the adorned element is not re-set on
		// every move.
		if (AdornerLayer.GetIsClipEnabled(this) == isClipEnabled)
			return;

		AdornerLayer.SetIsClipEnabled(this, isClipEnabled);
		_adornerLayer?.InvalidateArrange();

		// The layer reads the clip setting when the adorned element is set, so set it again
		if (GetValue(AdornerLayer.AdornedElementProperty) != null)
		{
			SetValue(AdornerLayer.AdornedElementProperty, null);
			SetValue(AdornerLayer.AdornedElementProperty, _adorned);
		}
	}

	/// <summary>
	/// Updates the z-index of the adorner to follow the adorned element.
	/// </summary>
	private void UpdateZIndex()
		=> SetCurrentValue(ZIndexProperty, -1000 + _adorned.ZIndex);

	#region IDisposable Members

	/// <summary>
	/// Releases resources used by the <see cref="BadgeAdorner"/>.
	/// </summary>
	public void Dispose()
	{
		// A second Dispose does nothing.
		if (!_isDisposed)
		{
			// Unsubscribing stops the adorned element from keeping this adorner alive through its
			// handlers.
			_adorned.AttachedToVisualTree -= OnAttachedToVisualTree;
			_adorned.DetachedFromVisualTree -= OnDetachedFromVisualTree;
			_adorned.PropertyChanged -= OnAdornedPropertyChanged;
			_badge.SizeChanged -= OnBadgeSizeChanged;

			// Detaches the badge from this canvas so it can be given a new parent.
			Children.Clear();

			RemoveAdorner();

			_isDisposed = true;
		}

		GC.SuppressFinalize(this);
	}

	#endregion
}
