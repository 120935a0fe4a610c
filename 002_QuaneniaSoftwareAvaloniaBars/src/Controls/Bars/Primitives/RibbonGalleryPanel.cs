namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using System.Linq;
using System;
using global::Avalonia;

/// <summary>
/// Represents a panel that arranges <see cref="RibbonGallery"/> items.
/// </summary>
[System.ComponentModel.ToolboxItem(false)]
public class RibbonGalleryPanel : Controls.Primitives.AnimatedPanelBase {
	
	/// <summary>
	/// Both counts start at 1 and are set again on every arrange, never below 1.
	/// </summary>
	private Int32 arrangedColumnCount = 1;
	private Int32 arrangedRowCount = 1;
	/// <summary>
	/// False after a measure and true after an arrange. It detects a second arrange at the same
	/// size with no measure in between.
	/// </summary>
	private Boolean isFirstMeasure;
	private Size itemSize;
	/// <summary>
	/// Identifies the <see cref="FirstRowIndex"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<Int32> FirstRowIndexProperty = AvaloniaProperty.Register<RibbonGalleryPanel, Int32>(
		"FirstRowIndex",
		0,
		coerce: (s, value) => Math.Min(value, ((RibbonGalleryPanel)s).MaxFirstRowIndex)
	);
	/// <summary>
	/// Identifies the <see cref="MaxFirstRowIndex"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<Int32> MaxFirstRowIndexProperty = AvaloniaProperty.Register<RibbonGalleryPanel, Int32>(
		"MaxFirstRowIndex",
		0
	);
	private Size measureOutputSize;
	static RibbonGalleryPanel() {
		// Scrolling only rearranges; it does not measure again.
		AffectsArrange<RibbonGalleryPanel>(RibbonGalleryPanel.FirstRowIndexProperty);
		RibbonGalleryPanel.FirstRowIndexProperty.Changed.AddClassHandler<RibbonGalleryPanel>((x, e) => {
			var gallery = x.Gallery;
			if (gallery == null)
				return;
			gallery.UpdateScrollCommands();
		});
		RibbonGalleryPanel.MaxFirstRowIndexProperty.Changed.AddClassHandler<RibbonGalleryPanel>((x, e) => {
			var gallery = x.Gallery;
			if (gallery == null)
				return;
			gallery.UpdateScrollCommands();
		});
	}

	/// <summary>
	/// Gets the number of arranged columns.
	/// </summary>
	internal Int32 ArrangedColumnCount {
		get {
			return this.arrangedColumnCount;
		}
		private set {
			if (this.arrangedColumnCount!= value) {
				this.arrangedColumnCount = value;
			}
		}
	}
	/// <summary>
	/// Gets the number of arranged rows.
	/// </summary>
	internal Int32 ArrangedRowCount {
		get {
			return this.arrangedRowCount;
		}
		private set {
			if (this.arrangedRowCount!= value) {
				this.arrangedRowCount = value;
			}
		}
	}
	/// <summary>
	/// Gets the number of columns the owner gallery currently allows.
	/// </summary>
	private Int32 CurrentColumnCount {
		get {
			var gallery = this.Gallery;
			if (gallery == null)
				return 1;
			return gallery.GetCurrentColumnCount();
		}
	}
	/// <summary>
	/// Gets the owner gallery.
	/// </summary>
	private RibbonGallery? Gallery {
		get {
			return this.TemplatedParent as RibbonGallery;
		}
	}
	/// <summary>
	/// Gets or sets the measured size of an item.
	/// </summary>
	private Size ItemSize {
		get {
			return this.itemSize;
		}
		set {
			this.itemSize = value;
		}
	}
	/// <summary>
	/// Gets the spacing between items.
	/// </summary>
	private Double ItemSpacing {
		get {
			return Math.Max(0, this.Gallery?.ItemSpacing ?? 0);
		}
	}
	/// <summary>
	/// Calculates the column count for the specified available space.
	/// </summary>
	/// <param name="availableWidth">The available width.</param>
	/// <param name="itemWidth">The width of an item.</param>
	/// <param name="itemCount">The total number of items.</param>
	private Int32 CalculateColumnCount(Double availableWidth, Double itemWidth, Int32 itemCount) {
		var itemSpacing = this.ItemSpacing;
		// The usable width is capped at what all items need. Example: width 40, spacing 2, 5 items
		// and 130 available leave 90 after the first item. Two more items of 42 fit, giving 3
		// columns. The result is also limited by the gallery's current column count and is at
		// least 1, even with no items.
		var totalWidthAvailable = Math.Min(itemCount * itemWidth + Math.Max(0, itemCount - 1) * itemSpacing, availableWidth);
		var remainingWidth = Math.Max(0, totalWidthAvailable - itemWidth);
		var columnCount = 1;
		var maxColumnCount = this.CurrentColumnCount;
		
		for (var index = 1; index < itemCount && index < maxColumnCount; index++) {
			remainingWidth -= (itemSpacing + itemWidth);
			
			if (remainingWidth < 0)
				break;
			
			columnCount++;
		}
		
		return columnCount;
	}
	/// <summary>
	/// Calculates the row count for the specified available space.
	/// </summary>
	/// <param name="availableHeight">The available height.</param>
	/// <param name="itemHeight">The height of an item.</param>
	private Int32 CalculateRowCount(Double availableHeight, Double itemHeight) {
		// Only the Classic layout uses more than one row, at most 3, tested against a height of no
		// more than 70. Example: item height 20 and spacing 2 leave 50, then 28, then 6, giving 3
		// rows.
		const Double smallItemSize = 70;
		
		var rowCount = 1;
		if (this.Gallery is RibbonGallery gallery && gallery.LayoutMode == RibbonLayoutMode.Classic) {
			var itemSpacing = this.ItemSpacing;
			var testHeight = Math.Min(smallItemSize, availableHeight);
			var totalHeightNeeded = Math.Max(0, testHeight - itemHeight);
			for (var index = 1; index < 3; index++) {
				totalHeightNeeded -= (itemSpacing + itemHeight);
				
				if (totalHeightNeeded < 0)
					break;
				
				rowCount++;
			}
		}
		
		return rowCount;
	}
	/// <summary>
	/// The inset is the item spacing minus the gallery's own padding on each side, floored at 0.
	/// Example: spacing 4 and left padding 1 give 3. Zero spacing gives no inset.
	/// </summary>
	private Thickness AdjustThickness(Double dimension) {
		if (dimension > 0) {
			var thickness = this.Gallery is RibbonGallery gallery
				? gallery.Padding
				: default(Thickness);
			
			return new Thickness(
				Math.Max(0, dimension - thickness.Left),
				Math.Max(0, dimension - thickness.Top),
				Math.Max(0, dimension - thickness.Right),
				Math.Max(0, dimension - thickness.Bottom)
			);
		}
		
		return default;
	}
	/// <summary>
	/// Arranges the content of the element.
	/// </summary>
	/// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
	/// <returns>
	/// The actual size that is used after the element is arranged in layout.
	/// </returns>
	protected override Size ArrangeOverride(Size finalSize) {
		// The third argument to ArrangeChildWithAnimation is false only on an arrange that repeats
		// the previous size with no measure in between.
		var isReArrange = this.isFirstMeasure && this.measureOutputSize == finalSize;

		this.measureOutputSize = finalSize;
		this.isFirstMeasure = true;
		
		var itemSpacing = this.ItemSpacing;
		var adjustedPadding = this.AdjustThickness(itemSpacing);
		var adjustedSize = new Rect(
			adjustedPadding.Left,
			adjustedPadding.Top,
			Math.Max(0, finalSize.Width - adjustedPadding.Left - adjustedPadding.Right),
			Math.Max(0, finalSize.Height - adjustedPadding.Top - adjustedPadding.Bottom)
		);
		var children = this.Children.Where(c => c.IsVisible).ToArray();
		var itemSize = this.ItemSize;
		var rowCount = this.CalculateRowCount(adjustedSize.Height, itemSize.Height);
		var columnCount = this.CalculateColumnCount(adjustedSize.Width, itemSize.Width, children.Length);
		
		var totalHeightNeeded = (rowCount * itemSize.Height) + Math.Max(0, rowCount - 1) * itemSpacing;
		// Half of the leftover height, rounded up before halving, centers the rows. Example: 67
		// available and 62 needed give 2.5.
		var excessHeight = Math.Max(0, Math.Ceiling(adjustedSize.Height - totalHeightNeeded) / 2);
		
		var margin = Math.Max(2, excessHeight);

		var x = adjustedSize.Left;
		var y = adjustedSize.Top;
		
		var firstRowIndex = this.FirstRowIndex;
		// Total rows of content, at least 1. Example: 10 items in 3 columns give 4 rows.
		var currentRows = Math.Max(1, (Int32)Math.Ceiling(children.Length / (Double)columnCount));
		// The number of rows that can scroll out of view. Example: 4 rows with 3 visible give 1.
		var maxRowIndex = Math.Max(0, currentRows - (rowCount - 1) - 1);
		if (this.MaxFirstRowIndex != maxRowIndex) {
			this.MaxFirstRowIndex = maxRowIndex;
			// Coercing again lowers FirstRowIndex when the maximum has shrunk. The coercion only
			// caps the upper end.
			this.CoerceValue(FirstRowIndexProperty);
			firstRowIndex = this.FirstRowIndex;
		}
		var lastRowIndex = firstRowIndex + (rowCount - 1);

		// Rows scrolled past are moved above the top edge. The centering offset applies only when
		// not scrolled.
		y -= firstRowIndex * (itemSize.Height + itemSpacing);
		if (firstRowIndex == 0)
			y += excessHeight;
		else
			y -= margin;
		
		var rowIndex = 1;
		var childIndex = 0;
		foreach (var child in children) {
			if (childIndex > 0 && childIndex % columnCount == 0) {
				// Entering the first visible row adds back the margin subtracted above plus the
				// centering offset. After the last visible row, later rows are pushed down by the
				// same amount.
				if (firstRowIndex == rowIndex)
					y += margin + excessHeight;
				else if (lastRowIndex == (rowIndex - 1))
					y += excessHeight + margin;				
				
				x = adjustedSize.Left;
				y += itemSpacing + itemSize.Height;
				rowIndex++;
			}
			
			childIndex++;
			
			// Spacing goes only between items in the same row.
			if (x > adjustedSize.Left)
				x += itemSpacing;

			var position = new Rect(
				x,
				y,
				itemSize.Width,
				itemSize.Height
			);
			this.ArrangeChildWithAnimation(child, position, !isReArrange);

			x += itemSize.Width;
		}
		
		this.ArrangedRowCount = Math.Max(1, rowCount);
		this.ArrangedColumnCount = Math.Max(1, columnCount);

		return finalSize;
	}
	/// <summary>
	/// Gets or sets the index of the first visible gallery row.
	/// </summary>
	public Int32 FirstRowIndex {
		get {
			return this.GetValue<Int32>(FirstRowIndexProperty);
		}
		internal set {
			this.SetValue<Int32>(FirstRowIndexProperty, value);
		}
	}
	/// <summary>
	/// Gets the maximum index of the first visible gallery row.
	/// </summary>
	public Int32 MaxFirstRowIndex {
		get {
			return this.GetValue<Int32>(MaxFirstRowIndexProperty);
		}
		internal set {
			this.SetValue<Int32>(MaxFirstRowIndexProperty, value);
		}
	}
	/// <summary>
	/// Measures the children of the element during the layout process and determines the desired size required to display all children.
	/// </summary>
	/// <param name="availableSize">The available size that was determined by layout.</param>
	/// <returns>
	/// The size that is required when positioning all children.
	/// </returns>
	protected override Size MeasureOverride(Size availableSize) {
		// Cleared here, so the next arrange counts as new.
		this.isFirstMeasure = false;
		var itemSpacing = this.ItemSpacing;
		var adjustedPadding = this.AdjustThickness(itemSpacing);
		var constrainedHeight = Math.Max(0, availableSize.Height - adjustedPadding.Top - adjustedPadding.Bottom);
		var gallery = this.Gallery;
		// All items share one size: the largest child size, but not below the gallery's minimum
		// item size.
		var itemWidth = Math.Max(0, gallery?.MinItemWidth ?? 0);
		var itemHeight = Math.Max(0, gallery?.MinItemHeight ?? 0);
		var children = this.Children.Where(x => x.IsVisible).ToArray();
		
		foreach (var child in children) {
			child.Measure(new Size(Double.PositiveInfinity, constrainedHeight));
			itemWidth = Math.Max(itemWidth, child.DesiredSize.Width);
			itemHeight = Math.Max(itemHeight, child.DesiredSize.Height);
		}
		
		this.ItemSize = new Size(itemWidth, itemHeight);
		var rowCount = this.CalculateRowCount(constrainedHeight, itemHeight);
		var maxColumnCount = this.CurrentColumnCount;
		
		var totalWidth = adjustedPadding.Left + itemWidth + adjustedPadding.Right;
		// Adds columns while the next one still fits, matching the CalculateColumnCount limits.
		for (var columnIndex = 1; columnIndex < children.Length && columnIndex < maxColumnCount; columnIndex++) {
			if (totalWidth + itemSpacing + itemWidth > availableSize.Width)
				break;
			totalWidth += itemSpacing + itemWidth;
		}
		var totalHeight = adjustedPadding.Top + (itemHeight * rowCount) + (itemSpacing * Math.Max(0, rowCount - 1)) + adjustedPadding.Bottom;
		
		var desiredSize = new Size(
			Math.Round(totalWidth, MidpointRounding.AwayFromZero),
			Math.Round(totalHeight, MidpointRounding.AwayFromZero)
		);
		
		// In Classic layout, except at the small variant size, the height is rounded up to a
		// multiple of 6. Example: 64 becomes 66.
		if (gallery != null && gallery.LayoutMode == RibbonLayoutMode.Classic && gallery.VariantSize != VariantSize.Small) {
			var height = desiredSize.Height % 6;
			if (height > 0)
				desiredSize = desiredSize.WithHeight(desiredSize.Height + (6 - height));
		}
		return desiredSize;
	}
	/// <summary>
	/// Scrolls the panel.
	/// </summary>
	/// <param name="rows">The number of rows to scroll.</param>
	internal void Scroll(Int32 rows) {
		// Clamped to the range 0 to MaxFirstRowIndex, so scrolling past either end stops there.
		this.FirstRowIndex = Math.Max(0, Math.Min(this.MaxFirstRowIndex, this.FirstRowIndex + rows));
	}
}
