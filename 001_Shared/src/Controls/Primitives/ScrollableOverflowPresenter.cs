using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Presents content that scrolls (without visible scroll bars; its template holds the scroll buttons) when it overflows the available space.
/// </summary>
public class ScrollableOverflowPresenter : ScrollViewer
{
	/// <summary>
	/// Identifies the <see cref="IsOverflowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsOverflowedProperty =
		AvaloniaProperty.Register<ScrollableOverflowPresenter, bool>(nameof(IsOverflowed));

	static ScrollableOverflowPresenter()
	{
		HorizontalScrollBarVisibilityProperty.OverrideDefaultValue<ScrollableOverflowPresenter>(ScrollBarVisibility.Hidden);
		VerticalScrollBarVisibilityProperty.OverrideDefaultValue<ScrollableOverflowPresenter>(ScrollBarVisibility.Hidden);
	}

	/// <summary>
	/// Gets or sets the extent of the child content along its orientation, as the child panel measured it.
	/// </summary>
	public double ChildExtent { get; set; }

	/// <summary>
	/// Occurs when the scroll offset has changed.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? ScrollOffsetChanged;

	/// <summary>
	/// Gets whether the content is larger than the viewport, so that part of it is hidden.
	/// </summary>
	public bool IsOverflowed
	{
		get => this.GetValue(IsOverflowedProperty);
		private set => this.SetValue(IsOverflowedProperty, value);
	}

	/// <inheritdoc/>
	protected override void OnScrollChanged(ScrollChangedEventArgs e)
	{
		base.OnScrollChanged(e);
		this.IsOverflowed = (this.Extent.Width > this.Viewport.Width + 0.5) || (this.Extent.Height > this.Viewport.Height + 0.5);
		if (e.OffsetDelta != default)
			this.ScrollOffsetChanged?.Invoke(this, e);
	}

	/// <summary>
	/// Returns whether a visual is at least partly in view within the nearest <see cref="ScrollableOverflowPresenter"/>
	/// around it (<see langword="true"/> when there is none).
	/// </summary>
	/// <param name="descendant">The visual.</param>
	public static bool IsDescendantVisibleWithin(Visual descendant)
	{
		var presenter = descendant.FindAncestorOfType<ScrollableOverflowPresenter>();
		if (presenter is null)
			return true;
		var transform = descendant.TransformToVisual(presenter);
		if (transform is null)
			return false;
		var bounds = new Rect(descendant.Bounds.Size).TransformToAABB(transform.Value);
		var intersection = bounds.Intersect(new Rect(presenter.Bounds.Size));
		return intersection.Width > 0 && intersection.Height > 0;
	}
}
