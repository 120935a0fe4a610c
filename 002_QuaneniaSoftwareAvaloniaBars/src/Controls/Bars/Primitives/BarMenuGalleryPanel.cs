/*
 * Lays out the items of a menu gallery in one of two modes, chosen by the gallery's maximum column
 * count. When that count is 1 it is a single vertical list; otherwise full-width menu-style rows
 * are mixed with wrapping grids of equally sized graphic cells. Measure stores a uniform cell size
 * in itemSize, which the following arrange pass reads, so arrange relies on an earlier measure.
 * Arrange records separator positions between group items, and Render paints a one-pixel line at
 * each. Spacing, padding, column limits and the brush come from the nearest ancestor
 * BarMenuGallery, with fallbacks when there is none.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using Avalonia.Controls;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// The presenter for the <see cref="BarMenuGallery"/> control.
/// </summary>
/// <remarks>
/// Measures and arranges <see cref="BarGalleryItem"/> controls so that horizontal groups or
/// static size groups will wrap as necessary.
/// 
/// This type is not intended to be instantiated in XAML markup, though it may be styled.
/// </remarks>
[ToolboxItem(false)]
public class BarMenuGalleryPanel : Panel, IRenderingControl
{
	/// <summary>
	/// Uniform cell size from the last measure pass: the largest rounded desired width and height,
	/// raised to the gallery minimums. Arrange uses it for every graphic cell.
	/// </summary>
	private	Size						itemSize;
	/// <summary>
	/// Y offsets of separator lines, written by arrange and read by Render. It stays null until a
	/// second group item is met, so an empty list is never allocated.
	/// </summary>
	private	List<double>?				separatorLocations;


	/// <summary>
	/// Initializes a new instance of the <b>BarMenuGalleryPanel</b> class.
	/// </summary>
	public BarMenuGalleryPanel()
	{
	}

	/// <summary>
	/// Paints a 1-pixel-high rectangle across the full panel width at each recorded separator.
	/// Nothing is drawn if no separators were recorded or the gallery has no border brush.
	/// </summary>
	void IRenderingControl.Render(DrawingContext context)
	{
		if (separatorLocations is null)
			return;

		var brush = Gallery?.BorderBrush;
		if (brush is null)
			return;

		foreach (var location in separatorLocations)
		{
			var separatorMenuItemBoundsRect = new Rect(0, location, Bounds.Width, 1);
			context.DrawRectangle(brush, null, separatorMenuItemBoundsRect, 0, 0);
		}
	}

	/// <summary>
	/// List mode: stacks visible children top to bottom at full width inside the left and right
	/// padding. Each child keeps its measured height.
	/// </summary>
	private Size ArrangeHorizontalMenuItemsPanelOverride(Size finalSize)
	{
		var itemSpacing = ItemSpacing;
		var padding = GetEffectivePadding(itemSpacing);

		var y = padding.Top;

		separatorLocations = null;
		var groupItemCount = 0;
		var itemCount = 0;

		foreach (var item in Children.Where(c => c.IsVisible))
		{
			var itemLayoutBehavior = GetLayoutBehavior(item);
			// Spacing goes before every item except the first, and only for items that are not
			// menu-item styled. Menu-style rows therefore sit flush against each other.
			if (itemCount++ > 0 && IsNotMenuItemLayoutBehavior(itemLayoutBehavior))
				y += itemSpacing;

			// Each group item after the first gets a 3-pixel gap with the separator line one pixel
			// into it. This matches the 3 added in measure.
			if (item is GroupItem && groupItemCount++ > 0)
			{
				separatorLocations ??= [];
				separatorLocations.Add(y + 1);
				y += 3;
			}

			var bounds = new Rect(
				padding.Left,
				y,
				Math.Max(0, finalSize.Width - padding.Left - padding.Right),
				item.DesiredSize.Height);

			item.Arrange(bounds);

			y += bounds.Height;
		}

		return finalSize;
	}

	/// <summary>
	/// Grid mode. Walks visible children once, keeping a running x/y and the ordinal within the
	/// current graphic row. Menu-style rows break a grid row and restart it below themselves.
	/// </summary>
	private Size ArrangeHorizontalOverride(Size finalSize)
	{
		var itemSpacing = ItemSpacing;
		var padding = GetEffectivePadding(itemSpacing);

		var children = Children.Where(c => c.IsVisible).ToArray();
		var firstItemHasMenuItemLayoutBehavior = HasMenuItemLayoutBehavior(GetLayoutBehavior(children.FirstOrDefault()));

		var x = padding.Left;
		// The top padding is skipped when the first item is menu-styled, mirroring the height
		// computed in MeasureHorizontalOverride.
		var y = firstItemHasMenuItemLayoutBehavior ? 0 : padding.Top;

		// Counts how many cells fit after the first one. Example: width 200, padding 4 and 4, cell
		// 40, spacing 4 gives 152 / 44 = 3, plus 1, so 4 columns (4+160+12+4 = 180). The result is
		// then capped at MaxColumnCount.
		var columnCount = 1 + (itemSize.Width > 0 ? (int)(Math.Max(0, finalSize.Width - padding.Left - itemSize.Width - padding.Right) / (itemSpacing + itemSize.Width)) : 0);
		columnCount = Math.Min(columnCount, MaxColumnCount);

		separatorLocations = null;
		var groupItemCount = 0;
		var graphicsColumnOrdinal = 0;

		BarGalleryItemLayoutBehavior? layoutBehavior = null;

		foreach (var item in children)
		{
			var itemLayoutBehavior = GetLayoutBehavior(item);
			// Adds spacing only where the sequence switches between menu-style and graphic items.
			if (TrackSeparators(layoutBehavior, itemLayoutBehavior))
				y += itemSpacing;

			layoutBehavior = itemLayoutBehavior;

			if (HasMenuItemLayoutBehavior(itemLayoutBehavior))
			{
				// A graphic row is still open, so its height has not yet been added to y. It is
				// closed here before the menu row is placed.
				if (graphicsColumnOrdinal > 0)
					y += itemSize.Height;

				if (item is GroupItem && groupItemCount++ > 0)
				{
					separatorLocations ??= [];
					separatorLocations.Add(y + 1);
					y += 3;
				}

				// Menu-style rows ignore horizontal padding and span the whole final width.
				var menuItemBounds = new Rect(0, y, finalSize.Width, item.DesiredSize.Height);
				item.Arrange(menuItemBounds);

				graphicsColumnOrdinal = 0;
				x = padding.Left;
				y += item.DesiredSize.Height;
			}
			else
			{
				// A new row starts when the incremented ordinal is 1 modulo the column count. With
				// 3 columns, ordinals 4, 7 and so on wrap. A count of 1 is handled separately
				// because n % 1 is never 1.
				if (graphicsColumnOrdinal++ > 0 && (columnCount == 1 || graphicsColumnOrdinal % columnCount == 1))
				{
					x = padding.Left;
					y += itemSize.Height + GetSeparatorOffset(item, itemSpacing);
				}

				// Spacing goes between cells only, never before the first cell of a row.
				if (x > padding.Left)
					x += itemSpacing;

				var bounds = new Rect(
					x,
					y,
					itemSize.Width,
					itemSize.Height);

				item.Arrange(bounds);

				x += itemSize.Width;
			}
		}

		return finalSize;
	}

	/// <summary>
	/// Chooses the grid column count, where measuredColumnCount is the longest run of consecutive
	/// graphic items. With unbounded width it starts from MinColumnCount and can grow to fit the
	/// gallery's resolved minimum width. With bounded width it is limited to what fits. The result
	/// is always clamped to the min/max column properties.
	/// </summary>
	private int CalculateColumnCount(Size availableSize, int measuredColumnCount, double horizontalMinItemSize, double spacing)
	{
		var columnCount = double.IsPositiveInfinity(availableSize.Width) ? MinColumnCount : measuredColumnCount;
		if (double.IsPositiveInfinity(availableSize.Width))
		{
			var resolvedGalleryMinWidth = Gallery?.GetResolvedGalleryMinWidth();
			if (resolvedGalleryMinWidth > 0)
			{
				// Example: minimum width 150, spacing 4, cell 32 gives 154 / 36 = 4 columns. A
				// null minimum width fails the > 0 test and is skipped.
				columnCount = Math.Max(columnCount, (int)((resolvedGalleryMinWidth + spacing) / (horizontalMinItemSize + spacing)));
			}

			// Never asks for more columns than the longest graphic run can fill. The final clamp
			// can still raise this back to MinColumnCount.
			columnCount = Math.Min(columnCount, measuredColumnCount);
		}
		else
		{
			columnCount = Math.Min(columnCount, (int)((availableSize.Width + spacing) / (horizontalMinItemSize + spacing)));
		}

		columnCount = Math.Max(MinColumnCount, Math.Min(columnCount, MaxColumnCount));

		return columnCount;
	}

	/// <summary>
	/// Each side is at least the item spacing and the gallery padding, and never negative. Left and
	/// right become 0 when the gallery uses menu-item indent.
	/// </summary>
	private Thickness GetEffectivePadding(double itemSpacing)
	{
		var gallery = Gallery;
		var padding = gallery?.Padding ?? default;

		var useMenuItemIndent = gallery?.UseMenuItemIndent == true;

		return new Thickness(
			Math.Max(0, useMenuItemIndent ? 0 : Math.Max(itemSpacing, padding.Left)),
			Math.Max(0, Math.Max(itemSpacing, padding.Top)),
			Math.Max(0, (!useMenuItemIndent) ? Math.Max(itemSpacing, padding.Right) : 0),
			Math.Max(0, Math.Max(itemSpacing, padding.Bottom))
		);
	}

	/// <summary>
	/// Extra vertical gap added when a graphic row wraps at this item: one spacing for Default,
	/// three for GroupStart, and 0 for any other behavior. Children that are not BarGalleryItem
	/// count as Default.
	/// </summary>
	private static double GetSeparatorOffset(Control child, double itemSpacing)
	{
		var offset = 0d;

		var layoutBehavior = BarGalleryItemLayoutBehavior.Default;
		if (child is BarGalleryItem barGalleryItem)
			layoutBehavior = barGalleryItem.LayoutBehavior;

		switch (layoutBehavior)
		{
			case BarGalleryItemLayoutBehavior.Default:
				offset = itemSpacing;
				break;
			case BarGalleryItemLayoutBehavior.GroupStart:
				offset = itemSpacing * 3;
				break;
		}

		return offset;
	}

	/// <summary>
	/// True for MenuItem behavior, and for every behavior when the gallery sets
	/// UseMenuItemAppearance. That makes every item render as a full-width row.
	/// </summary>
	private bool HasMenuItemLayoutBehavior(BarGalleryItemLayoutBehavior layoutBehavior)
	{
		if (layoutBehavior == BarGalleryItemLayoutBehavior.MenuItem)
			return true;

		var useMenuItemAppearance = Gallery?.UseMenuItemAppearance == true;
		if (!useMenuItemAppearance)
			return false;

		return true;
	}

	private bool IsNotMenuItemLayoutBehavior(BarGalleryItemLayoutBehavior layoutBehavior)
		=> !HasMenuItemLayoutBehavior(layoutBehavior);

	/// <summary>
	/// True only when a previous item exists and exactly one of the two items is menu-styled.
	/// </summary>
	private bool TrackSeparators(BarGalleryItemLayoutBehavior? currentLayoutBehavior, BarGalleryItemLayoutBehavior nextLayoutBehavior)
	{
		if (currentLayoutBehavior.HasValue)
		{
			var currentHasMenuItemLayoutBehavior = HasMenuItemLayoutBehavior(currentLayoutBehavior.Value);
			var nextHasMenuItemLayoutBehavior = HasMenuItemLayoutBehavior(nextLayoutBehavior);

			return currentHasMenuItemLayoutBehavior != nextHasMenuItemLayoutBehavior;
		}

		return false;
	}

	/// <summary>
	/// Negative gallery spacing is treated as 0.
	/// </summary>
	private double ItemSpacing => Math.Max(0, Gallery?.ItemSpacing ?? 0);

	/// <summary>
	/// With no gallery this is int.MaxValue, so the column count is limited only by width. It is
	/// never below MinColumnCount.
	/// </summary>
	private int MaxColumnCount => Math.Max(MinColumnCount, Gallery?.MaxColumnCount ?? int.MaxValue);

	private int MinColumnCount => Math.Max(1, Gallery?.MinColumnCount ?? 1);

	/// <inheritdoc/>
	protected override Size ArrangeOverride(Size finalSize)
		=> IsHorizontalMenuItemsPanel() ? ArrangeHorizontalMenuItemsPanelOverride(finalSize) : ArrangeHorizontalOverride(finalSize);

	/// <summary>
	/// Measures the list mode. Every visible child is measured with the full constraint, and the
	/// spacing and 3-pixel group gaps used by the list arrange pass are added.
	/// </summary>
	private Size MeasureHorizontalMenuItemsPanelOverride(Size availableSize)
	{
		var gallery = Gallery;
		var horizontalMinItemSize = Math.Max(0, gallery?.MinItemWidth ?? 0);
		var verticalMinItemSize = Math.Max(0, gallery?.MinItemHeight ?? 0);

		var horizontalAccumulatedSize = 0d;
		var verticalAccumulatedSize = 0d;

		var itemSpacing = ItemSpacing;
		var padding = GetEffectivePadding(itemSpacing);

		var groupItemCount = 0;
		var itemCount = 0;

		foreach (var item in Children.Where(c => c.IsVisible))
		{
			var itemLayoutBehavior = GetLayoutBehavior(item);

			if (itemCount++ > 0 && IsNotMenuItemLayoutBehavior(itemLayoutBehavior))
				verticalAccumulatedSize += itemSpacing;

			if (item is GroupItem && groupItemCount++ > 0)
				verticalAccumulatedSize += 3;

			item.Measure(availableSize);

			horizontalMinItemSize = Math.Max(horizontalMinItemSize, Math.Round(item.DesiredSize.Width, MidpointRounding.AwayFromZero));
			verticalMinItemSize = Math.Max(verticalMinItemSize, Math.Round(item.DesiredSize.Height, MidpointRounding.AwayFromZero));

			horizontalAccumulatedSize = Math.Max(horizontalAccumulatedSize, item.DesiredSize.Width);
			verticalAccumulatedSize += item.DesiredSize.Height;
		}

		itemSize = new Size(horizontalMinItemSize, verticalMinItemSize);

		// Padding is added and the totals are rounded away from zero, then clamped to any finite
		// available size.
		horizontalAccumulatedSize = Math.Round(padding.Left + horizontalAccumulatedSize + padding.Right, MidpointRounding.AwayFromZero);
		verticalAccumulatedSize = Math.Round(padding.Top + verticalAccumulatedSize + padding.Bottom, MidpointRounding.AwayFromZero);

		if (!double.IsPositiveInfinity(availableSize.Width))
			horizontalAccumulatedSize = Math.Min(availableSize.Width, horizontalAccumulatedSize);

		if (!double.IsPositiveInfinity(availableSize.Height))
			verticalAccumulatedSize = Math.Min(availableSize.Height, verticalAccumulatedSize);

		return new Size(horizontalAccumulatedSize, verticalAccumulatedSize);
	}

	/// <summary>
	/// Measures the grid mode in two passes. The first measures children and finds the cell size
	/// and longest graphic run. The second sums the height the grid arrange pass will use.
	/// </summary>
	private Size MeasureHorizontalOverride(Size availableSize)
	{
		var gallery = Gallery;
		var horizontalMinItemSize = Math.Max(0, gallery?.MinItemWidth ?? 0);
		var verticalMinItemSize = Math.Max(0, gallery?.MinItemHeight ?? 0);
		var menuItemWidth = 0d;

		var itemSpacing = ItemSpacing;
		var padding = GetEffectivePadding(itemSpacing);

		var graphicsRunLength = 0;
		var maxGraphicsRunLength = 0;

		var children = Children.Where(c => c.IsVisible).ToArray();
		foreach (var item in children)
		{
			var itemLayoutBehavior = GetLayoutBehavior(item);

			if (HasMenuItemLayoutBehavior(itemLayoutBehavior))
			{
				// Menu-style rows are bounded by the available width. Graphic cells are measured
				// unconstrained so they report their natural size.
				item.Measure(new Size(availableSize.Width, double.PositiveInfinity));
				menuItemWidth = Math.Max(menuItemWidth, Math.Round(item.DesiredSize.Width, MidpointRounding.AwayFromZero));

				// A menu-style item ends the current run of graphic items.
				maxGraphicsRunLength = Math.Max(maxGraphicsRunLength, graphicsRunLength);
				graphicsRunLength = 0;
			}
			else
			{
				item.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				horizontalMinItemSize = Math.Max(horizontalMinItemSize, Math.Round(item.DesiredSize.Width, MidpointRounding.AwayFromZero));
				verticalMinItemSize = Math.Max(verticalMinItemSize, Math.Round(item.DesiredSize.Height, MidpointRounding.AwayFromZero));

				graphicsRunLength++;
			}
		}

		// Cells are at least 16 wide, which also keeps the column division in arrange meaningful.
		horizontalMinItemSize = Math.Max(16, horizontalMinItemSize);
		itemSize = new Size(horizontalMinItemSize, verticalMinItemSize);

		maxGraphicsRunLength = Math.Max(maxGraphicsRunLength, graphicsRunLength);

		var measuredColumnCount = CalculateColumnCount(availableSize, maxGraphicsRunLength, horizontalMinItemSize, itemSpacing);

		// Width of the chosen grid or the widest menu row, whichever is larger. Example: 3
		// columns, cell 40, spacing 4, padding 4 and 4 gives 4+120+8+4 = 136.
		var horizontalAccumulatedSize = Math.Round(Math.Max(padding.Left + (measuredColumnCount * horizontalMinItemSize) + (Math.Max(0, measuredColumnCount - 1) * itemSpacing) + padding.Right, menuItemWidth), MidpointRounding.AwayFromZero);

		if (double.IsPositiveInfinity(availableSize.Width))
		{
			// During an unbounded measure, raises the ancestor resizable panel's minimum measure
			// width to this width. It only grows the value, never shrinks it.
			var parent = this.FindAncestorOfType<BarMenuGalleryResizablePanel>();
			if (parent is not null)
				parent.MinimumMeasureWidth = Math.Max(parent.MinimumMeasureWidth, horizontalAccumulatedSize);
		}

		var verticalAccumulatedSize = 0d;
		var groupItemCount = 0;
		var columnOrdinal = 0;

		BarGalleryItemLayoutBehavior? layoutBehavior = null;
		for (var i = 0; i < children.Length; i++)
		{
			var item = children[i];
			var itemLayoutBehavior = GetLayoutBehavior(item);

			// From here each step mirrors the grid arrange loop, so measured height and arranged
			// positions agree.
			if (TrackSeparators(layoutBehavior, itemLayoutBehavior))
				verticalAccumulatedSize += itemSpacing;

			layoutBehavior = itemLayoutBehavior;

			if (HasMenuItemLayoutBehavior(itemLayoutBehavior))
			{
				if (columnOrdinal > 0)
					verticalAccumulatedSize += verticalMinItemSize;

				if (item is GroupItem && groupItemCount++ > 0)
					verticalAccumulatedSize += 3;

				columnOrdinal = 0;
				verticalAccumulatedSize += Math.Round(item.DesiredSize.Height, MidpointRounding.AwayFromZero);
			}
			else if (columnOrdinal++ > 0 && (measuredColumnCount == 1 || columnOrdinal % measuredColumnCount == 1))
			{
				// A graphic row's height is added only when the next row starts, a menu row
				// follows, or the loop ends.
				verticalAccumulatedSize += GetSeparatorOffset(item, itemSpacing) + verticalMinItemSize;
			}
		}

		// Closes a graphic row still open at the end.
		if (columnOrdinal > 0)
			verticalAccumulatedSize += verticalMinItemSize;

		verticalAccumulatedSize = Math.Round(verticalAccumulatedSize, MidpointRounding.AwayFromZero);

		var firstItemHasMenuItemLayoutBehavior = HasMenuItemLayoutBehavior(GetLayoutBehavior(children.FirstOrDefault()));
		var lastItemHasMenuItemLayoutBehavior = HasMenuItemLayoutBehavior(GetLayoutBehavior(children.LastOrDefault()));
		// With no visible children, null maps to Default, so both paddings are added unless
		// UseMenuItemAppearance is set.
		verticalAccumulatedSize += (firstItemHasMenuItemLayoutBehavior ? 0 : padding.Top) + (lastItemHasMenuItemLayoutBehavior ? 0 : padding.Bottom);

		if (!double.IsPositiveInfinity(availableSize.Width))
			horizontalAccumulatedSize = Math.Min(availableSize.Width, horizontalAccumulatedSize);

		if (!double.IsPositiveInfinity(availableSize.Height))
			verticalAccumulatedSize = Math.Min(availableSize.Height, verticalAccumulatedSize);

		return new Size(horizontalAccumulatedSize, verticalAccumulatedSize);
	}

	/// <summary>
	/// Resolved by a visual-tree search on every read. It is null when the panel is not inside a
	/// BarMenuGallery.
	/// </summary>
	private BarMenuGallery? Gallery => this.FindAncestorOfType<BarMenuGallery>();

	private bool IsHorizontalMenuItemsPanel() => MaxColumnCount == 1;

	/// <inheritdoc />
	protected override Size MeasureOverride(Size constraint)
	{
		// Unless the gallery has a requested size, width is measured as unbounded. That sends the
		// column logic and the ancestor minimum-width update down their unbounded branches.
		if (Gallery?.HasRequestedSize != true)
			constraint = constraint.WithWidth(double.PositiveInfinity);

		var result = IsHorizontalMenuItemsPanel() ? MeasureHorizontalMenuItemsPanelOverride(constraint) : MeasureHorizontalOverride(constraint);

		return result;
	}

	/// <summary>
	/// Group items are laid out as menu rows. Null and other controls get Default.
	/// </summary>
	private static BarGalleryItemLayoutBehavior GetLayoutBehavior(Control? child)
	{
		if (child is BarGalleryItem barGalleryItem)
			return barGalleryItem.LayoutBehavior;
		if (child is GroupItem)
			return BarGalleryItemLayoutBehavior.MenuItem;

		return BarGalleryItemLayoutBehavior.Default;
	}
}
