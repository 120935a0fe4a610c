#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {
	/// <summary>
	/// A panel that lays out ribbon group items in a multi-row control group.
	/// </summary>
	[ToolboxItem(false)]
	public class RibbonMultiRowControlGroupPanel : AnimatedPanelBase, IRenderingControl {

		/// <summary>
		/// Filled during arrange and drawn in Render; null means there is nothing to draw.
		/// </summary>
		private List<Rect>? separatorRects;

		/// <summary>
		/// Row assignments are written during measure and read back during arrange. Arrange
		/// therefore relies on the preceding measure having used the same layout mode and child
		/// order. The default row is 0.
		/// </summary>
		private static readonly AttachedProperty<int> rowIndexProperty = AvaloniaProperty.RegisterAttached<Visual, int>("RowIndex", typeof(RibbonMultiRowControlGroupPanel));

		/// <summary>
		/// The kind of spacing that appears between two neighboring items.
		/// </summary>
		private enum SpaceBetweenResult {
			NoSpacing,
			ExcludingSeparator,
			IncludingSeparator,
		}

		/// <summary>
		/// Gets the owning <see cref="RibbonMultiRowControlGroup"/>.
		/// </summary>
		internal RibbonMultiRowControlGroup? Owner => TemplatedParent as RibbonMultiRowControlGroup;

		/// <summary>
		/// Renders the container.
		/// </summary>
		/// <param name="context">The drawing context to use for rendering.</param>
		void IRenderingControl.Render(DrawingContext context) {
			if (separatorRects == null)
				return;

			// Without a brush no separators are drawn, although their space is still reserved.
			var separatorBrush = Owner?.SeparatorBrush;
			if (separatorBrush == null)
				return;

			foreach (var rect in separatorRects)
				context.DrawRectangle(separatorBrush, null, rect);
		}

		private Size ArrangeOverrideForNormalLayoutMode(Size finalSize, RibbonGroupPanelLayoutMode panelLayoutMode) {
			// Cleared on every arrange; the list is only created once a separator is actually
			// placed.
			separatorRects = null;

			var totalWidth = 0d;
			var childCount = 0;
			var previousExtentAfter = 0d;
			// Separators are only inserted in Stacking mode; other normal modes use plain gaps
			// only.
			var separatorDelta = panelLayoutMode == RibbonGroupPanelLayoutMode.Stacking;
			var children = Children.Where(child => child.IsVisible).ToList();

			for (var index = 0; index < children.Count; index++) {
				var child = children[index];
				BarsHelper.GetSpacerExtentAroundChild(child, out var extentBefore, out var extentAfter);

				// Only a child with nonzero width that follows another child gets a leading gap.
				if (childCount++ > 0 && child.DesiredSize.Width > 0) {
					if (separatorDelta && GetStackingSpaceBetween(children, index) == SpaceBetweenResult.IncludingSeparator) {
						// Each side of the separator gets at least 6. With extents 3 and 8, the
						// line sits 8 past the previous child and the cursor advances 1 + 16 = 17.
						var separatorMargin = Math.Max(6, Math.Max(previousExtentAfter, extentBefore));
						separatorRects ??= new List<Rect>();
						// Inset 7 from top and bottom; the height clamps to 0 below 14.
						separatorRects.Add(new Rect(totalWidth + separatorMargin, 7, 1, Math.Max(0, finalSize.Height - 14)));
						totalWidth += 1 + (2 * separatorMargin);
					}
					else
						totalWidth += Math.Max(2, Math.Max(previousExtentAfter, extentBefore));
				}

				// Vertically centered, rounded to a whole pixel.
				var childY = DoubleExtensions.Round((finalSize.Height - child.DesiredSize.Height) / 2, RoundMode.Round);
				var childRect = new Rect(totalWidth, childY, child.DesiredSize.Width, child.DesiredSize.Height);
				ArrangeChildWithAnimation(child, childRect, false);

				totalWidth += child.DesiredSize.Width;
				previousExtentAfter = extentAfter;
			}

			return new Size(Math.Ceiling(totalWidth), finalSize.Height);
		}

		private Size ArrangeOverrideForThreeRowLayoutMode(Size finalSize) {
			var children = GetOrderedChildren(true);
			// For a height of 70, rowHeight is ceil(66 / 3) = 22, and rows start at y = 0, 24 and
			// 48.
			var rowHeight = Math.Ceiling((finalSize.Height - 4) / 3);
			var childY = new double[] { 0, Math.Round((finalSize.Height - rowHeight) / 2), Math.Round(finalSize.Height - rowHeight) };

			return this.ArrangeOverrideForThreeRowLayoutModeShared(finalSize, children, childY);
		}

		private Size ArrangeOverrideForTwoRowLayoutMode(Size finalSize) {
			var children = GetOrderedChildren(false);
			var rowHeight = Math.Ceiling((finalSize.Height - 4) / 3);
			// For a height of 70, topSpacing is ceil(22 / 2.5) = 9, and rows start at y = 9 and y
			// = 39.
			var topSpacing = Math.Max(0, Math.Ceiling(rowHeight / 2.5));
			var childY = new double[] { Math.Round(topSpacing), Math.Round(finalSize.Height - topSpacing - rowHeight) };

			return this.ArrangeOverrideForThreeRowLayoutModeShared(finalSize, children, childY);
		}

		/// <summary>
		/// The first pass sums each row's width and finds the first star-capable child per row. The
		/// second pass positions the children and widens that child until its row reaches the
		/// longest row's width.
		/// </summary>
		private Size ArrangeOverrideForThreeRowLayoutModeShared(Size finalSize, IList<Control> children, double[] childY) {
			separatorRects = new List<Rect>();

			var childSizes = new double[childY.Length];
			var starChildren = new ISupportsStarSizing?[childY.Length];
			// Row height without rounding. It is used to center children vertically and to size
			// the separator line.
			var width = (finalSize.Height - 4) / 3;
			var parentHasThreeRows = childY.Length == 3;
			for (var index = 0; index < children.Count; index++) {
				var child = children[index];
				var row = GetChildRow(child);

				var separatorWidth = GetSeparatorWidth(children, index, parentHasThreeRows, out var _);
				childSizes[row] += separatorWidth + child.DesiredSize.Width;

				if (child is ISupportsStarSizing { IsStarSizingAllowed: true } supportsStarSizing && starChildren[row] == null)
					starChildren[row] = supportsStarSizing;
			}

			var longestWidth = Math.Ceiling(childSizes.Max());
			var childX = new double[childY.Length];
			for (var index = 0; index < children.Count; index++) {
				var child = children[index];
				var row = GetChildRow(child);

				var separatorWidth = GetSeparatorWidth(children, index, parentHasThreeRows, out var separatorMode);
				if (separatorMode == SpaceBetweenResult.IncludingSeparator)
					separatorRects.Add(new Rect(childX[row] + 2, childY[row] + 2, 1, Math.Max(0, width - 4)));
				childX[row] += separatorWidth;

				var childY2 = Math.Ceiling(childY[row] + ((width - child.DesiredSize.Height) / 2));
				var childRect = new Rect(childX[row], childY2, child.DesiredSize.Width, child.DesiredSize.Height);
				childX[row] += child.DesiredSize.Width;
				if (starChildren[row] == child) {
					// For example, rows of 100 and 80 give the star child in the 80 row an extra
					// 20.
					var extraWidth = Math.Max(0, longestWidth - childSizes[row]);
					if (extraWidth > 0) {
						   childRect = childRect.WithWidth(childRect.Width + extraWidth);
						   childX[row] += extraWidth;
					}
				}

				this.ArrangeChildWithAnimation(child, childRect, false);
			}

			return new Size(longestWidth, finalSize.Height);
		}

		private Size MeasureOverrideForNormalLayoutMode(Size availableSize, RibbonGroupPanelLayoutMode panelLayoutMode) {
			var children = Children.Where(child => child.IsVisible).ToList();
			var separatorDelta = panelLayoutMode == RibbonGroupPanelLayoutMode.Stacking;

			var totalWidth = 0d;
			var maxHeight = 0d;
			var childCount = 0;
			var previousExtentAfter = 0d;
			for (var index = 0; index < children.Count; index++) {
				var child = children[index];
				// Infinite width lets each child report its natural width. Zero-width children are
				// skipped and get no gap.
				child.Measure(new(double.PositiveInfinity, availableSize.Height));

				if (!(child.DesiredSize.Width > 0))
					continue;

				BarsHelper.GetSpacerExtentAroundChild(child, out var extentBefore, out var extentAfter);

				if (childCount++ > 0) {
					if (separatorDelta && GetStackingSpaceBetween(children, index) == SpaceBetweenResult.IncludingSeparator)
						totalWidth += 1 + (2 * Math.Max(6, Math.Max(previousExtentAfter, extentBefore)));
					else
						totalWidth += Math.Max(2, Math.Max(previousExtentAfter, extentBefore));
				}

				totalWidth += child.DesiredSize.Width;
				maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
				previousExtentAfter = extentAfter;
			}

			return new Size(Math.Ceiling(totalWidth), maxHeight);
		}

		private Size MeasureOverrideForThreeRowLayoutMode(Size availableSize) {
			var children = GetOrderedChildren(true);

			// Fill the first and last rows from both ends, then move items into the middle row while that narrows the outer rows
			DistributeChildrenToOuterRows(availableSize, children, 2);
			var sizes = CalculateRowSizes(children, true);

			// DistributeChildrenToOuterRows fills row 0 from the front and row 2 from the back, so
			// each row is a contiguous run. The first child outside row 0 marks the boundary. The
			// loop then walks outward from both sides of it, moving boundary children into row 1.
			var firstLastRowIndex = -1;
			for (var index = 0; index < children.Count; index++) {
				if (GetChildRow(children[index]) > 0) {
					firstLastRowIndex = index;
					break;
				}
			}

			if (firstLastRowIndex != -1) {
				var firstRowIndex = firstLastRowIndex - 1;
				var lastRowIndex = firstLastRowIndex;
				while (firstRowIndex >= 0 && lastRowIndex < children.Count) {
					int index;
					// Take from the end of row 0 while it is the wider outer row. Otherwise take
					// from the start of row 2. firstRowIndex > 0 and lastRowIndex < Count - 1 keep
					// at least one child in each outer row.
					if (firstRowIndex > 0 && sizes[0].Width > sizes[2].Width)
						index = firstRowIndex--;
					else if (lastRowIndex < children.Count - 1)
						index = lastRowIndex++;
					else
						break;

					var child = children[index];
					var row = GetChildRow(child);
					// A child moves only if its outer row stays wider than the middle row without
					// it. The first child that fails this ends the whole redistribution.
					if (row == 0 && sizes[0].Width - child.DesiredSize.Width > sizes[1].Width) {
						// Spacing is read before SetChildRow for the row being left and after it
						// for row 1. GetSpaceBetween gives no spacing between neighbors in
						// different rows, so the order decides which gap is counted.
						var spacingBefore = GetSeparatorWidth(children, index, true, out _);
						sizes[0] = sizes[0].WithWidth(sizes[0].Width - (child.DesiredSize.Width + spacingBefore));
						SetChildRow(child, 1);
						var spacingAfter = GetSeparatorWidth(children, index + 1, true, out _);
						sizes[1] = sizes[1].WithWidth(sizes[1].Width + (child.DesiredSize.Width + spacingAfter));
					}
					else if (row == 2 && sizes[2].Width - child.DesiredSize.Width > sizes[1].Width) {
						// For a row 2 child, the gap that leaves row 2 is the one to its
						// right-hand neighbor, which is still in row 2.
						var spacingAfter = GetSeparatorWidth(children, index + 1, true, out _);
						sizes[2] = sizes[2].WithWidth(sizes[2].Width - (child.DesiredSize.Width + spacingAfter));
						SetChildRow(child, 1);
						var spacingBefore = GetSeparatorWidth(children, index, true, out _);
						sizes[1] = sizes[1].WithWidth(sizes[1].Width + (child.DesiredSize.Width + spacingBefore));
					}
					else
						break;
				}
			}

			SynchronizeStarSizedItemWidths(availableSize, children, sizes);

			// Height is the tallest row times 3 plus 4. This is the inverse of (Height - 4) / 3 in
			// arrange: a tallest row of 22 gives 70.
			return new Size(Math.Ceiling(Math.Max(sizes[0].Width, Math.Max(sizes[1].Width, sizes[2].Width))), (Math.Max(Math.Max(sizes[0].Height, sizes[1].Height), sizes[2].Height) * 3) + 4);
		}

		private Size MeasureOverrideForTwoRowLayoutMode(Size availableSize) {
			var children = GetOrderedChildren(false);

			DistributeChildrenToOuterRows(availableSize, children, 1);
			var sizes = CalculateRowSizes(children, false);
			SynchronizeStarSizedItemWidths(availableSize, children, sizes);

			// Uses the same three-row height formula, so a two-row panel is as tall as a three-row
			// one. Its rows are spread apart by topSpacing in arrange.
			return new Size(Math.Ceiling(Math.Max(sizes[0].Width, sizes[1].Width)), (Math.Max(sizes[0].Height, sizes[1].Height) * 3) + 4);
		}

		/// <summary>
		/// Measures the children and assigns them to the first and last rows, taking items alternately from both ends toward the narrower row.
		/// </summary>
		/// <param name="availableSize">The available size used to measure the children.</param>
		/// <param name="children">The children.</param>
		/// <param name="lastRow">The zero-based index of the last row.</param>
		/// <returns>The sizes of the rows.</returns>
		private static Size[] DistributeChildrenToOuterRows(Size availableSize, IList<Control> children, int lastRow) {
			foreach (var child in children)
				child.Measure(availableSize);

			var sizes = new Size[lastRow + 1];
			var firstIndex = 0;
			var lastIndex = children.Count - 1;
			while (firstIndex <= lastIndex) {
				// Ties go to the first row. For example, widths 30, 20, 40 put 30 in row 0, then
				// 40 in the last row, then 20 in row 0. These sums leave out spacing;
				// CalculateRowSizes recomputes them with spacing.
				var useFirstRow = sizes[0].Width <= sizes[lastRow].Width;
				var child = useFirstRow ? children[firstIndex++] : children[lastIndex--];
				var row = useFirstRow ? 0 : lastRow;

				SetChildRow(child, row);
				sizes[row] = new Size(sizes[row].Width + child.DesiredSize.Width, Math.Max(sizes[row].Height, child.DesiredSize.Height));
			}

			return sizes;
		}

		/// <summary>
		/// Calculates the sizes of the rows, including the spacing between items.
		/// </summary>
		/// <param name="children">The children (e.g., as obtained by calling <see cref="GetOrderedChildren"/>), already measured.</param>
		/// <param name="parentHasThreeRows"><c>true</c> if the parent panel has three rows.</param>
		/// <returns>The sizes of the rows.</returns>
		private static Size[] CalculateRowSizes(IList<Control> children, bool parentHasThreeRows) {
			var sizes = new Size[parentHasThreeRows ? 3 : 2];

			for (var index = 0; index < children.Count; index++) {
				var child = children[index];
				var row = GetChildRow(child);

				var spacingSize = GetSeparatorWidth(children, index, parentHasThreeRows, out _);
				sizes[row] = new Size(sizes[row].Width + spacingSize + child.DesiredSize.Width, Math.Max(sizes[row].Height, child.DesiredSize.Height));
			}

			return sizes;
		}

		/// <summary>
		/// Gets the width of the spacing between the given <paramref name="index"/> item and the previous item.
		/// </summary>
		/// <param name="children">The children.</param>
		/// <param name="index">The zero-based index of the child to the left of which we wish to know the separator width.</param>
		/// <param name="parentHasThreeRows"><c>true</c> if the parent panel has three rows.</param>
		/// <param name="separatorMode">The separator mode of <paramref name="index"/> item.</param>
		/// <returns>The width of the separator.</returns>
		private static double GetSeparatorWidth(IList<Control> children, int index, bool parentHasThreeRows, out SpaceBetweenResult separatorMode) {
			separatorMode = GetSpaceBetween(children, index, parentHasThreeRows);
			switch (separatorMode) {
				case SpaceBetweenResult.IncludingSeparator:
					// 2 on each side of a 1-wide separator line.
					return 5;

				case SpaceBetweenResult.ExcludingSeparator when index > 0:
					var previousChild = children[index - 1];
					var currentChild = children[index];
					BarsHelper.GetSpacerExtentAroundChild(previousChild, out var _, out var extentAfter);
					BarsHelper.GetSpacerExtentAroundChild(currentChild, out var extentBefore, out _);
					// A plain gap uses the larger facing spacer extent, with a minimum of 2.
					return Math.Max(2, Math.Max(extentAfter, extentBefore));
			}

			return 0;
		}

		/// <summary>
		/// Gets the rule governing how a separator should appear (or not) between the given indexed item and the one before it (if applicable).
		/// </summary>
		/// <param name="children">The children.</param>
		/// <param name="index">The zero-based index to consider.</param>
		/// <param name="parentHasThreeRows"><c>true</c> if the parent panel has three rows.</param>
		/// <returns>The rule governing how a separator should appear (or not) between the given indexed item.</returns>
		private static SpaceBetweenResult GetSpaceBetween(IList<Control> children, int index, bool parentHasThreeRows) {
			if (index <= 0 || index >= children.Count)
				return SpaceBetweenResult.NoSpacing;

			var lastVisibleChild = (Control?)null;
			for (var lastIndex = index - 1; lastVisibleChild == null && lastIndex >= 0; lastIndex--) {
				var child = children[lastIndex];
				if (child.IsVisible)
					lastVisibleChild = child;
			}

			if (lastVisibleChild == null)
				return SpaceBetweenResult.NoSpacing;

			var currentChild = children[index];
			// Neighbors in different rows get no spacing, so no gap crosses a row boundary.
			if (GetChildRow(lastVisibleChild) != GetChildRow(currentChild))
				return SpaceBetweenResult.NoSpacing;

			// A child that is not a RibbonControlGroup counts as wanting a separator here. Two
			// plain controls in the same row therefore get one.
			var previousIncludesSeparator = true;
			var currentIncludesSeparator = true;
			switch (lastVisibleChild) {
				case RibbonControlGroup previousRibbonControlGroup:
					previousIncludesSeparator = previousRibbonControlGroup.SeparatorMode switch {
						RibbonControlGroupSeparatorMode.Never => false,
						RibbonControlGroupSeparatorMode.MultiRowThreeRowOnly => parentHasThreeRows,
						RibbonControlGroupSeparatorMode.MultiRowTwoRowOnly => !parentHasThreeRows,
						_ => true,
					};
					break;
			}

			if (previousIncludesSeparator && currentChild is RibbonControlGroup currentRibbonControlGroup) {
				currentIncludesSeparator = currentRibbonControlGroup.SeparatorMode switch {
					RibbonControlGroupSeparatorMode.Never => false,
					RibbonControlGroupSeparatorMode.MultiRowThreeRowOnly => parentHasThreeRows,
					RibbonControlGroupSeparatorMode.MultiRowTwoRowOnly => !parentHasThreeRows,
					_ => true,
				};
			}

			// ExcludingSeparator still reserves a gap, but draws no line.
			return previousIncludesSeparator && currentIncludesSeparator ? SpaceBetweenResult.IncludingSeparator : SpaceBetweenResult.ExcludingSeparator;
		}

		/// <summary>
		/// Gets the rule governing whether a separator should appear between the given indexed item and the one before it when stacking.
		/// </summary>
		/// <param name="children">The children.</param>
		/// <param name="index">The zero-based index to consider.</param>
		/// <returns>The rule governing whether a separator should appear between the given indexed item.</returns>
		private static SpaceBetweenResult GetStackingSpaceBetween(IList<Control> children, int index) {
			if (index <= 0 || index >= children.Count)
				return SpaceBetweenResult.NoSpacing;

			var lastVisibleChild = (Control?)null;
			for (var lastIndex = index - 1; lastVisibleChild == null && lastIndex >= 0; lastIndex--) {
				var child = children[lastIndex];
				if (child.IsVisible)
					lastVisibleChild = child;
			}

			if (lastVisibleChild == null)
				return SpaceBetweenResult.NoSpacing;

			var currentChild = children[index];

			// null means the neighbor is not a RibbonControlGroup and expresses no preference.
			bool? previousIncludesSeparator = null;
			if (lastVisibleChild is RibbonControlGroup previousRibbonControlGroup)
				previousIncludesSeparator = IsStackingSeparatorIncluded(previousRibbonControlGroup.SeparatorMode, lastVisibleChild, currentChild);

			if (previousIncludesSeparator == false)
				return SpaceBetweenResult.NoSpacing;

			bool? currentIncludesSeparator = null;
			if (currentChild is RibbonControlGroup currentRibbonControlGroup)
				currentIncludesSeparator = IsStackingSeparatorIncluded(currentRibbonControlGroup.SeparatorMode, lastVisibleChild, currentChild);

			if (currentIncludesSeparator == false)
				return SpaceBetweenResult.NoSpacing;

			// A separator needs at least one group asking for it and neither group refusing. Two
			// plain controls get NoSpacing, and callers then use the plain gap.
			return previousIncludesSeparator == true || currentIncludesSeparator == true ? SpaceBetweenResult.IncludingSeparator : SpaceBetweenResult.NoSpacing;
		}

		/// <summary>
		/// Gets whether the separator mode calls for a separator between two stacked neighbors.
		/// </summary>
		/// <param name="separatorMode">The separator mode.</param>
		/// <param name="previousChild">The previous child.</param>
		/// <param name="currentChild">The current child.</param>
		/// <returns><c>true</c> if a separator is included; otherwise, <c>false</c>.</returns>
		private static bool IsStackingSeparatorIncluded(RibbonControlGroupSeparatorMode separatorMode, Control previousChild, Control currentChild)
			=> separatorMode switch {
				RibbonControlGroupSeparatorMode.Always => true,
				RibbonControlGroupSeparatorMode.StackingNeighborDifferentVariantSize => !(BarControlService.GetVariantSize(previousChild) == BarControlService.GetVariantSize(currentChild)),
				RibbonControlGroupSeparatorMode.StackingNeighborSameVariantSize => BarControlService.GetVariantSize(previousChild) == BarControlService.GetVariantSize(currentChild),
				_ => false,
			};

		/// <summary>
		/// Gets the children in their ordered form.
		/// </summary>
		/// <param name="sortForThreeRowIfNeeded"><c>true</c> if the list should be sorted using <see cref="RibbonMultiRowControlGroup.ThreeRowItemSortOrder"/>.</param>
		/// <returns>The children in their ordered form.</returns>
		private IList<Control> GetOrderedChildren(bool sortForThreeRowIfNeeded) {
			var count = Children.Count;

			IList<int>? sortOrder = null;
			if (sortForThreeRowIfNeeded) {
				sortOrder = new List<int>();
				var configuredOrder = Owner?.ThreeRowItemSortOrder;
				if (configuredOrder != null) {
					foreach (var sourceIndex in configuredOrder) {
						// Out-of-range and repeated indexes in the configured order are ignored.
						if (sourceIndex >= 0 && sourceIndex < count && !sortOrder.Contains(sourceIndex))
							sortOrder.Add(sourceIndex);
					}
				}

				// Indexes not in the configured order are appended in natural order. This gives
				// sortOrder exactly count entries, one per child.
				for (var index = 0; index < count; index++) {
					if (!sortOrder.Contains(index))
						sortOrder.Add(index);
				}
			}

			var children = new List<Control>(count);
			for (var index = 0; index < count; index++) {
				var sourceIndex = sortForThreeRowIfNeeded ? sortOrder![index] : index;
				var child = Children[sourceIndex];
				// Hidden children are dropped after ordering, so the configured indexes always
				// refer to positions in Children.
				if (child.IsVisible)
					children.Add(child);
			}

			return children;
		}

		/// <summary>
		/// Gets the row the child is part of.
		/// </summary>
		/// <param name="child">The child.</param>
		/// <returns>The row the child is part of.</returns>
		private static int GetChildRow(AvaloniaObject child)
			=> child.GetValue(rowIndexProperty);

		/// <summary>
		/// Gets the layout mode.
		/// </summary>
		/// <returns>The layout mode.</returns>
		private RibbonGroupPanelLayoutMode GetPanelLayoutMode()
			=> Owner?.PanelLayoutMode ?? RibbonGroupPanelLayoutMode.Stacking;

		/// <summary>
		/// Overridden. Handles arrangement layout of child elements.
		/// </summary>
		/// <param name="finalSize">The size of the parent control.</param>
		/// <returns>The actual arranged size of the child elements.</returns>
		protected override Size ArrangeOverride(Size finalSize) {
			// Without an owner the panel uses Stacking.
			var panelLayoutMode = GetPanelLayoutMode();

			// Default to normal mode
			Size newSize;
			if (panelLayoutMode == RibbonGroupPanelLayoutMode.TwoRow)
				newSize = ArrangeOverrideForTwoRowLayoutMode(finalSize);
			else if (panelLayoutMode == RibbonGroupPanelLayoutMode.ThreeRow)
				newSize = ArrangeOverrideForThreeRowLayoutMode(finalSize);
			else
				newSize = ArrangeOverrideForNormalLayoutMode(finalSize, panelLayoutMode);

			// If our parent is a scroll overflow presenter, it needs to know how wide we are...
			var overflowPresenter = this.FindAncestorOfType<ScrollableOverflowPresenter>();
			if (overflowPresenter == null)
				return finalSize;

			// The arranged content width is reported only through ChildExtent; the panel itself
			// always returns finalSize.
			overflowPresenter.ChildExtent = newSize.Width;
			return finalSize;
		}

		/// <summary>
		/// Measures the control in layout before arrangement.
		/// </summary>
		/// <param name="availableSize">The available size that the parent control can give to the child.</param>
		/// <returns>The desired size of the control.</returns>
		protected override Size MeasureOverride(Size availableSize) {
			var panelLayoutMode = GetPanelLayoutMode();

			// Default to normal mode
			if (panelLayoutMode == RibbonGroupPanelLayoutMode.TwoRow)
				return MeasureOverrideForTwoRowLayoutMode(availableSize);
			else if (panelLayoutMode == RibbonGroupPanelLayoutMode.ThreeRow)
				return MeasureOverrideForThreeRowLayoutMode(availableSize);
			else
				return MeasureOverrideForNormalLayoutMode(availableSize, panelLayoutMode);
		}

		/// <summary>
		/// Sets the row for the matched child.
		/// </summary>
		/// <param name="child">The child.</param>
		/// <param name="row">The row.</param>
		private static void SetChildRow(AvaloniaObject child, int row) {
			child.SetValue(rowIndexProperty, row);
		}

		/// <summary>
		/// Synchronizes the sizes of all items depending on the star-sizing requirements.
		/// </summary>
		/// <param name="availableSize">The size that is available.</param>
		/// <param name="children">The children.</param>
		/// <param name="sizes">The sizes obtained through a prior call to <see cref="CalculateRowSizes"/>.</param>
		private void SynchronizeStarSizedItemWidths(Size availableSize, IList<Control> children, Size[] sizes) {
			var starChildren = new ISupportsStarSizing?[sizes.Length];
			for (var index = 0; index < children.Count; index++) {
				var child = children[index];
				var row = GetChildRow(child);
				// Only the first star-capable child in each row is widened. Arrange picks the same
				// child, so the two must stay in agreement.
				if (child is ISupportsStarSizing { IsStarSizingAllowed: true } supportsStarSizing && starChildren[row] == null) {
					starChildren[row] = supportsStarSizing;
				}
			}

			var longestRowWidth = Math.Ceiling(sizes.Select(size => size.Width).Max());
			for (var index = 0; index < sizes.Length; index++) {
				var control = starChildren[index] as Control;
				if (control == null)
					continue;

				var width = Math.Max(0, longestRowWidth - sizes[index].Width);

				// The child is re-measured at its width plus the shortfall. sizes itself is not
				// updated.
				if (width > 0)
					control.Measure(new(control.DesiredSize.Width + width, availableSize.Height));
			}
		}
	}
}
