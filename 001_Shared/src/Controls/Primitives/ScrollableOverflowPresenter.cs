using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Presents content that scrolls (without visible scroll bars; its template holds the scroll buttons) when it overflows the available space.
/// </summary>
public class ScrollableOverflowPresenter : ScrollViewer
{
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

	/// <inheritdoc/>
	protected override void OnScrollChanged(ScrollChangedEventArgs e)
	{
		base.OnScrollChanged(e);
		if (e.OffsetDelta != default)
			this.ScrollOffsetChanged?.Invoke(this, e);
	}
}
