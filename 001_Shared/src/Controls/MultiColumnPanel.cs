namespace QuaneniaSoftware.UI.Avalonia.Controls;

using System;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Layout;

/// <summary>
/// Arranges child controls in multiple vertical columns across a 2D grid. Scrolling is
/// assumed to be handled by a parent scrolling panel (like <see cref="ScrollViewer"/>), and
/// this panel does not watch for layout changes to adjust the number of columns.
/// </summary>
public class MultiColumnPanel : global::Avalonia.Controls.Panel {
	/// <summary>
	/// Identifies the <see cref="CanRemoveEmptyColumns"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> CanRemoveEmptyColumnsProperty = AvaloniaProperty.Register<MultiColumnPanel, bool>("CanRemoveEmptyColumns", false);

	/// <summary>
	/// Identifies the <see cref="HorizontalSpacing"/> property.
	/// </summary>
	public static readonly StyledProperty<double> HorizontalSpacingProperty = AvaloniaProperty.Register<MultiColumnPanel, double>("HorizontalSpacing", 0);

	/// <summary>
	/// Identifies the <see cref="MinColumnWidth"/> property.
	/// </summary>
	public static readonly StyledProperty<double> MinColumnWidthProperty = AvaloniaProperty.Register<MultiColumnPanel, double>("MinColumnWidth", 0);

	/// <summary>
	/// Identifies the <see cref="MaxColumnCount"/> property.
	/// </summary>
	public static readonly StyledProperty<int> MaxColumnCountProperty = AvaloniaProperty.Register<MultiColumnPanel, int>("MaxColumnCount", 2);

	/// <summary>
	/// Identifies the <see cref="VerticalSpacing"/> property.
	/// </summary>
	public static readonly StyledProperty<double> VerticalSpacingProperty = AvaloniaProperty.Register<MultiColumnPanel, double>("VerticalSpacing", 0);

	/// <summary>
	/// Initializes static members of the <see cref="MultiColumnPanel"/> class.
	/// </summary>
	static MultiColumnPanel() {
		// A change to any of these properties invalidates measure, which in turn leads to a new
		// arrange pass.
		AffectsMeasure<MultiColumnPanel>(CanRemoveEmptyColumnsProperty, HorizontalSpacingProperty, MinColumnWidthProperty, MaxColumnCountProperty, VerticalSpacingProperty);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="MultiColumnPanel"/> class.
	/// </summary>
	public MultiColumnPanel() {
		QuaneniaSoftware.Properties.Fundamentals.AssemblyInfo.Instance.ValidateLicense(this);

		// Keeps child bounds on whole device pixels; ArrangeChildren also rounds column offsets
		// for the same reason.
		this.UseLayoutRounding = true;
	}

	/// <summary>
	/// Gets the number of columns available given a specified total width, up to a
	/// maximum number of columns and keeping each column at a required minimum width.
	/// </summary>
	/// <param name="totalWidth">The total width available.</param>
	/// <param name="visibleChildCount">The current number of visible child items.</param>
	private int GetMaxColumnCount(double totalWidth, int visibleChildCount) {
		var minColumnWidth = this.MinColumnWidth;

		// At least one column is always used, so GetColumnWidth never divides by zero even if
		// MaxColumnCount is zero or negative.
		int result = Math.Max(1, this.MaxColumnCount);
		// With empty-column removal, there are never more columns than children, but still at
		// least one when there are none.
		if (this.CanRemoveEmptyColumns)
			result = Math.Min(result, Math.Max(1, visibleChildCount));

		// No constraint on column width, so use the maximum number of columns
		if (minColumnWidth <= 0)
			return result;

		// Get the column count based on hitting the minimum column width
		for (int columns = 2; columns <= result; ++columns) {
			// Column width only shrinks as columns are added, so the first count under the minimum
			// means the previous one is the largest that fits. Example: width 500, spacing 10,
			// minimum 150 gives 245 for 2, 160 for 3, 117.5 for 4, so 3 is returned. If even 2
			// fails, the result is 1, even when that single column is narrower than the minimum.
			if (GetColumnWidth(totalWidth, columns) < minColumnWidth)
				return columns - 1;
		}

		// Nothing hit the minimum, so use the maximum column count
		return result;
	}

	/// <summary>
	/// Gets the width that each column should render at, given a specified total
	/// width and number of columns. This does not take into account dynamic column widths,
	/// so dynamic columns may result in narrower columns, but not wider columns.
	/// </summary>
	/// <param name="totalWidth">The total width available.</param>
	/// <param name="columnCount">The number of columns.</param>
	private double GetColumnWidth(double totalWidth, int columnCount)
		=> Math.Max(0, totalWidth - ((columnCount - 1) * this.HorizontalSpacing)) / columnCount;

	/// <summary>
	/// Measures each child so we can calculate expected default column widths and heights.
	/// Note that we avoid measuring the parameter availableSize.Height, because it can be infinity.
	/// </summary>
	/// <param name="availableWidth">The available width.</param>
	/// <param name="children">The child controls.</param>
	/// <param name="columnCount">The number of columns.</param>
	/// <param name="horizontalSpacing">The horizontal column spacing.</param>
	/// <param name="verticalSpacing">The vertical column spacing.</param>
	/// <remarks>
	/// This assumes that all columns are the same width, which might not actually happen
	/// if <see cref="CanRemoveEmptyColumns"/> is true. This is just used for sizing.
	/// </remarks>
	private Size MeasureChildren(double availableWidth, Controls children, int columnCount, double horizontalSpacing, double verticalSpacing) {
		// Example: width 500, 3 columns, spacing 10 gives (500 - 20) / 3 = 160 per column. The
		// width never goes below 0 when spacing exceeds the total.
		double columnWidth = this.GetColumnWidth(availableWidth, columnCount);

		// Calculate the widest desired width and the total desired height of all children
		double maxColumnWidth = 0;
		double totalChildHeight = 0;
		for (int index = 0; index < children.Count; index++) {
			// Height is left unbounded so DesiredSize reports each child's natural height at the
			// column width.
			children[index].Measure(new Size(columnWidth, double.PositiveInfinity));
			totalChildHeight += children[index].DesiredSize.Height;
			maxColumnWidth = Math.Max(maxColumnWidth, children[index].DesiredSize.Width);
		}

		// Calculate an ideal column height based on the available width and overall size of all items.
		// Final column height may be slightly taller, or shorter.
		double idealColumnHeight = Math.Max(1, ((totalChildHeight + (verticalSpacing * children.Count)) / columnCount));

		// Estimate the overall height, by wrapping columns at the idealColumnHeight.
		// Final column height may be slightly taller, or shorter.
		double maxColumnHeight = 0;
		// The ideal height is (total child height + one spacing per child) / columns, and is at
		// least 1. Example: heights 100, 50, 50, 100, spacing 0, 2 columns give an ideal of 150.
		// The first two children fill column 0 and the last two fill column 1, so the estimated
		// height is 150.
		double currentColumnHeight = 0;
		int currentColumnIndex = 0;
		for (int index = 0; index < children.Count; index++) {
			if (currentColumnHeight + children[index].DesiredSize.Height > idealColumnHeight) {
				// The last column never wraps; any leftover children stack there, so it can be
				// taller than the ideal height.
				if (currentColumnIndex < columnCount - 1) {
					// Removes the trailing spacing that was added after the column's last child.
					maxColumnHeight = Math.Max(maxColumnHeight, Math.Max(0, currentColumnHeight - verticalSpacing));
					currentColumnHeight = 0;
					currentColumnIndex++;
				}
			}
			currentColumnHeight += children[index].DesiredSize.Height + verticalSpacing;
		}
		maxColumnHeight = Math.Max(maxColumnHeight, Math.Max(0, currentColumnHeight - verticalSpacing));

		// Width comes from the widest child times the column count, not from the available width,
		// so it may be smaller or larger than what was offered.
		return new Size((maxColumnWidth * columnCount) + ((Math.Max(0, (columnCount - 1)) * horizontalSpacing)), maxColumnHeight);
	}

	/// <summary>
	/// Arrange each child, wrapping over to a new column after every column's maximum height is reached,
	/// and returns the number of columns measured.
	/// </summary>
	/// <param name="finalSize">The final size.</param>
	/// <param name="children">The child controls.</param>
	/// <param name="columnCount">The number of columns.</param>
	/// <param name="horizontalSpacing">The horizontal column spacing.</param>
	/// <param name="verticalSpacing">The vertical column spacing.</param>
	/// <param name="childBounds">The child bounds.</param>
	private int ArrangeChildren(Size finalSize, Controls children, int columnCount, double horizontalSpacing, double verticalSpacing, Rect[]? childBounds) {
		double actualColumnWidth = this.GetColumnWidth(finalSize.Width, columnCount);

		int measuredColumnCount = 1;
		int currentColumnIndex = 0;
		double currentColumnHeight = 0;
		for (int index = 0; index < children.Count; index++) {
			var child = children[index];

			// If need be, wrap to the next column
			if (currentColumnIndex < columnCount - 1 && currentColumnHeight > 0) {
				if (currentColumnHeight + child.DesiredSize.Height > finalSize.Height) {
					measuredColumnCount++;
					currentColumnIndex++;
					currentColumnHeight = 0;
				}
			}

			// The last column is pinned to the right edge so that rounding of earlier offsets
			// leaves no gap. Example: width 500, 3 columns, spacing 10 gives offsets 0, 170 and
			// 340.
			var offsetLeft = currentColumnIndex == columnCount - 1 ? finalSize.Width - actualColumnWidth : Math.Round(currentColumnIndex * (actualColumnWidth + horizontalSpacing), MidpointRounding.AwayFromZero);
			if (childBounds != null)
				childBounds[index] = new Rect(offsetLeft, currentColumnHeight, actualColumnWidth, child.DesiredSize.Height);
			currentColumnHeight += child.DesiredSize.Height + verticalSpacing;
		}
		// This is the number of columns actually used, and it is at least 1 even when there are no
		// children.
		return measuredColumnCount;
	}

	/// <inheritdoc />
	protected override Size ArrangeOverride(Size finalSize) {
		var children = this.Children;
		int columnCount = this.GetMaxColumnCount(finalSize.Width, children.Count);
		double horizontalSpacing = this.HorizontalSpacing;
		double verticalSpacing = this.VerticalSpacing;
		var childBounds = new Rect[children.Count];

		// The first pass only counts the columns used. A second pass with that count widens the
		// used columns and overwrites every bound.
		int measuredColumnCount = this.ArrangeChildren(finalSize, children, columnCount, horizontalSpacing, verticalSpacing, childBounds);
		if (this.CanRemoveEmptyColumns) {
			if (measuredColumnCount < columnCount)
				this.ArrangeChildren(finalSize, children, measuredColumnCount, horizontalSpacing, verticalSpacing, childBounds);
		}

		// Call Arrange on all children
		for (int index = 0; index < children.Count; index++)
			children[index].Arrange(childBounds[index]);

		return finalSize;
	}

	/// <summary>
	/// Gets or sets a value indicating whether columns that do not have any items can be removed.
	/// </summary>
	public bool CanRemoveEmptyColumns {
		get => this.GetValue(CanRemoveEmptyColumnsProperty);
		set => this.SetValue(CanRemoveEmptyColumnsProperty, value);
	}

	/// <summary>
	/// Gets or sets the padding between columns.
	/// </summary>
	public double HorizontalSpacing {
		get => this.GetValue(HorizontalSpacingProperty);
		set => this.SetValue(HorizontalSpacingProperty, value);
	}

	/// <summary>
	/// Gets or sets the minimum width of each column.
	/// </summary>
	public double MinColumnWidth {
		get => this.GetValue(MinColumnWidthProperty);
		set => this.SetValue(MinColumnWidthProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum number of columns.
	/// </summary>
	public int MaxColumnCount {
		get => this.GetValue(MaxColumnCountProperty);
		set => this.SetValue(MaxColumnCountProperty, value);
	}

	/// <inheritdoc />
	protected override Size MeasureOverride(Size availableSize) {
		var children = this.Children;
		int columnCount = this.GetMaxColumnCount(availableSize.Width, children.Count);
		double horizontalSpacing = this.HorizontalSpacing;
		double verticalSpacing = this.VerticalSpacing;

		// Measure based on maxColumnCount
		var result = this.MeasureChildren(availableSize.Width, children, columnCount, horizontalSpacing, verticalSpacing);
		if (this.CanRemoveEmptyColumns) {
			// Measure again, removing empty columns
			int itemColumnCount = this.ArrangeChildren(new(availableSize.Width, result.Height), children, columnCount, horizontalSpacing, verticalSpacing, null);
			if (itemColumnCount < columnCount)
				result = this.MeasureChildren(availableSize.Width, children, itemColumnCount, horizontalSpacing, verticalSpacing);
		}

		return result;
	}

	/// <summary>
	/// Gets or sets the padding between items.
	/// </summary>
	public double VerticalSpacing {
		get => this.GetValue(VerticalSpacingProperty);
		set => this.SetValue(VerticalSpacingProperty, value);
	}
}
