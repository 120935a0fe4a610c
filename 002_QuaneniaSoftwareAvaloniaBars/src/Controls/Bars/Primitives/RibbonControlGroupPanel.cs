namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	using QuaneniaSoftware.Extensions;
	using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

	using global::Avalonia;
	using global::Avalonia.Controls;
	using global::Avalonia.Layout;

	using System;
	using System.Linq;

	/// <summary>
	/// Provides a panel for the primitives of a <see cref="RibbonControlGroup"/>.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class RibbonControlGroupPanel : AnimatedPanelBase, IOrientedElement
	{
		/// <summary>
		/// Identifies the <see cref="Orientation"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<Orientation> OrientationProperty = AvaloniaProperty.Register<RibbonControlGroupPanel, Orientation>(
			nameof(Orientation),
			defaultValue: Orientation.Horizontal,
			defaultBindingMode: global::Avalonia.Data.BindingMode.OneWay);

		/// <summary>
		/// Header rectangles for each visible child. Only the vertical arrange fills this.
		/// </summary>
		private Rect[]? childPositions;

		/// <summary>
		/// Arranges the children in a single row, giving any remaining width to the first child that allows star sizing.
		/// </summary>
		/// <param name="finalSize">The final size of the panel.</param>
		/// <returns>The final size of the panel.</returns>
		private Size ArrangeOverride_Horizontal(Size finalSize) {
			// Determine the total width of the visible children and the child that may fill the remaining width
			double totalWidth = 0;
			int index = 0;
			double previousTrailingSpacerExtent = 0;
			ISupportsStarSizing? starSizingChild = null;
			foreach (var child in this.Children) {
				if (!child.IsVisible)
					continue;

				BarsHelper.GetSpacerExtentAroundChild(child, out var leadingSpacerExtent, out var trailingSpacerExtent);
				// The gap between neighbours is the larger of their facing spacer extents, never
				// below 2. Example: trailing 0 and leading 4 give 4; both 0 give 2. The measure
				// pass uses the same rule, so totalWidth matches the measured width.
				if (index++ > 0)
					totalWidth += Math.Max(2, Math.Max(previousTrailingSpacerExtent, leadingSpacerExtent));
				totalWidth += child.DesiredSize.Width;
				previousTrailingSpacerExtent = trailingSpacerExtent;

				// Only the first visible child that allows star sizing is chosen, matching the
				// child measured last in MeasureOverride_Horizontal.
				if ((child is ISupportsStarSizing starSizing) && (starSizing.IsStarSizingAllowed) && (starSizingChild == null))
					starSizingChild = starSizing;
			}

			// Arrange the children
			double x = 0;
			index = 0;
			previousTrailingSpacerExtent = 0;
			foreach (var child in this.Children) {
				if (child.IsVisible) {
					BarsHelper.GetSpacerExtentAroundChild(child, out var leadingSpacerExtent, out var trailingSpacerExtent);
					if (index++ > 0)
						x += Math.Max(2, Math.Max(previousTrailingSpacerExtent, leadingSpacerExtent));

					// Centered vertically and rounded to whole pixels.
					var bounds = new Rect(x, ((finalSize.Height - child.DesiredSize.Height) / 2).Round(RoundMode.Round), child.DesiredSize.Width, child.DesiredSize.Height);
					if (object.ReferenceEquals(starSizingChild, child)) {
						// The star child only grows into width beyond the measured total. It is
						// never shrunk below its desired width.
						var extraWidth = Math.Max(0, finalSize.Width - totalWidth);
						if (extraWidth > 0)
							bounds = bounds.WithWidth(bounds.Width + extraWidth);
					}

					this.ArrangeChildWithAnimation(child, bounds, false);
					x += bounds.Width;
					previousTrailingSpacerExtent = trailingSpacerExtent;
				}

				// Runs for hidden children too. In horizontal orientation every external header
				// gets an empty rectangle at the origin.
				ArrangeExternalHeader(child, default);
			}

			return finalSize;
		}

		/// <summary>
		/// Arranges the children in columns of up to three rows, placing external headers to the left of their children.
		/// </summary>
		/// <param name="finalSize">The final size of the panel.</param>
		/// <returns>The size used by the columns.</returns>
		private Size ArrangeOverride_Vertical(Size finalSize) {
			var maxHeaderWidth = this.GetMaxExternalHeaderWidth();
			var visibleChildCount = this.Children.Count(c => c.IsVisible);
			this.childPositions = new Rect[visibleChildCount];

			// Determine the size of each column
			var index = 0;
			var headerWidths = new double[visibleChildCount];
			// One column per three visible children, with at least one column. Example: 7 children
			// give 6/3+1 = 3 columns; 0 children give 1.
			var columnSizes = new Size[Math.Max(0, visibleChildCount - 1) / 3 + 1];
			foreach (var child in this.Children) {
				if (!child.IsVisible)
					continue;

				var column = index / 3;
				var columnSize = columnSizes[column];
				// Every child that has a header reserves the widest header width, so children in
				// all columns line up after their headers.
				var headerWidth = (GetExternalHeaderWidth(child) > 0 ? maxHeaderWidth : 0);
				headerWidths[index] = headerWidth;
				columnSize = columnSize.WithWidth(Math.Max(columnSize.Width, headerWidth + child.DesiredSize.Width));
				// A 2-pixel gap goes before every row except the first in a column.
				if (columnSize.Height > 0)
					columnSize = columnSize.WithHeight(columnSize.Height + 2);
				columnSize = columnSize.WithHeight(columnSize.Height + child.DesiredSize.Height);
				columnSizes[column] = columnSize;
				index++;
			}

			// Columns are separated by 2 pixels.
			var width = columnSizes.Sum(s => s.Width) + (columnSizes.Length - 1) * 2;
			// The three row slots share the height minus two 2-pixel gaps. Example: height 66
			// gives rowHeight 20.67 and row offsets 0, 23 and 45 (top, centered, bottom).
			var rowHeight = (finalSize.Height - 4) / 3;
			var rowOffsets = new double[] { 0, Math.Round((finalSize.Height - rowHeight) / 2), Math.Round(finalSize.Height - rowHeight) };

			// Arrange the children
			index = 0;
			double columnX = 0;
			var currentColumn = 0;
			var horizontalAlignment = this.Owner?.HorizontalContentAlignment ?? HorizontalAlignment.Left;
			foreach (var child in this.Children) {
				if (!child.IsVisible) {
					// A hidden child's header is collapsed so it does not keep an earlier
					// position.
					ArrangeExternalHeader(child, default);
					continue;
				}

				var column = index / 3;
				var columnSize = columnSizes[column];
				// The column changes every third visible child. Shift right by the finished
				// column's width plus the 2-pixel gap.
				if (column != currentColumn) {
					columnX += columnSizes[currentColumn].Width + 2;
					currentColumn = column;
				}

				var row = index - column * 3;
				var headerWidth = headerWidths[index];
				// The child is centered in its row slot, rounded up.
				var y = Math.Ceiling(rowOffsets[row] + (rowHeight - child.DesiredSize.Height) / 2);
				var bounds = new Rect(columnX + headerWidth, y, child.DesiredSize.Width, child.DesiredSize.Height);
				var availableWidth = columnSize.Width - headerWidth;
				// Left alignment keeps the child at its desired width right after the header.
				switch (horizontalAlignment) {
					case HorizontalAlignment.Stretch:
						bounds = bounds.WithWidth(availableWidth);
						break;
					case HorizontalAlignment.Center:
						bounds = bounds.WithX(bounds.X + Math.Floor((availableWidth - bounds.Width) / 2));
						break;
					case HorizontalAlignment.Right:
						bounds = bounds.WithX(bounds.X + (availableWidth - bounds.Width));
						break;
				}

				this.ArrangeChildWithAnimation(child, bounds, false);

				// The header takes the area to the left of the child, with the child's row and
				// height.
				this.childPositions[index] = new Rect(columnX, y, headerWidth, child.DesiredSize.Height);
				ArrangeExternalHeader(child, this.childPositions[index]);
				index++;
			}

			return new Size(width, finalSize.Height);
		}

		/// <summary>
		/// Returns the desired width of the external header of the specified child.
		/// </summary>
		/// <param name="child">The child to examine.</param>
		/// <returns>The desired width of the external header, or <c>0</c> if there is none.</returns>
		private static double GetExternalHeaderWidth(Control child) {
			// Hidden children add no header width, so they never widen the shared header column.
			if (!child.IsVisible)
				return 0;

			var headerPresenter = ExternalHeaderPresenter.GetExternalHeaderPresenter(child);
			if (headerPresenter == null)
				return 0;

			return headerPresenter.DesiredSize.Width;
		}

		/// <summary>
		/// Returns the largest desired width of the external headers of the children.
		/// </summary>
		/// <returns>The largest desired external header width.</returns>
		private double GetMaxExternalHeaderWidth() {
			double maxWidth = 0;
			foreach (var child in this.Children)
				maxWidth = Math.Max(maxWidth, GetExternalHeaderWidth(child));
			return maxWidth;
		}

		/// <summary>
		/// Gets whether child positions have been arranged in a vertical orientation.
		/// </summary>
		private bool HasVerticalChildPositions => (this.childPositions?.Length > 0) && (this.Orientation == Orientation.Vertical);

		/// <summary>
		/// Measures the external headers of the visible children.
		/// </summary>
		private void MeasureExternalHeaders() {
			foreach (var child in this.Children) {
				if (!child.IsVisible)
					continue;

				var headerPresenter = ExternalHeaderPresenter.GetExternalHeaderPresenter(child);
				if (headerPresenter != null)
					headerPresenter.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			}
		}

		/// <summary>
		/// Measures the children for a single row, giving any remaining width to the first child that allows star sizing.
		/// </summary>
		/// <param name="availableSize">The available size.</param>
		/// <returns>The desired size of the panel.</returns>
		private Size MeasureOverride_Horizontal(Size availableSize) {
			double totalWidth = 0;
			double maxHeight = 0;
			int index = 0;
			double previousTrailingSpacerExtent = 0;
			// The leading flag comes only from the first visible child. The trailing flag is
			// overwritten each pass, so it ends up from the last visible child.
			bool? hasLeadingSpacer = null;
			bool hasTrailingSpacer = false;
			Control? starSizingChild = null;

			foreach (var child in this.Children) {
				if (!child.IsVisible)
					continue;

				// The first child that allows star sizing is measured after all others
				if ((starSizingChild == null) && (child is ISupportsStarSizing starSizing) && (starSizing.IsStarSizingAllowed))
					starSizingChild = child;
				else
					child.Measure(new Size(double.PositiveInfinity, availableSize.Height));

				BarsHelper.GetSpacerExtentAroundChild(child, out var leadingSpacerExtent, out var trailingSpacerExtent);
				if (!hasLeadingSpacer.HasValue)
					hasLeadingSpacer = leadingSpacerExtent > 0;
				hasTrailingSpacer = trailingSpacerExtent > 0;

				if (index++ > 0)
					totalWidth += Math.Max(2, Math.Max(previousTrailingSpacerExtent, leadingSpacerExtent));
				// The star child's size is added only after it is measured with the remaining
				// width below.
				if (starSizingChild != child) {
					totalWidth += child.DesiredSize.Width;
					maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
				}
				previousTrailingSpacerExtent = trailingSpacerExtent;
			}

			if (starSizingChild != null) {
				// The star child gets the width left after all other children and gaps, floored at
				// 0. With an infinite width it stays unbounded.
				starSizingChild.Measure(new Size(Math.Max(0, availableSize.Width - totalWidth), availableSize.Height));
				totalWidth += starSizingChild.DesiredSize.Width;
				maxHeight = Math.Max(maxHeight, starSizingChild.DesiredSize.Height);
			}

			var owner = this.Owner;
			if (owner != null) {
				BarControlService.SetPanelSpacingSuggestion(owner,
					(hasLeadingSpacer == true ? PanelSpacingSuggestion.Leading : default)
					| (hasTrailingSpacer ? PanelSpacingSuggestion.Trailing : default));
			}

			return new Size(totalWidth, maxHeight);
		}

		/// <summary>
		/// Measures the children for columns of up to three rows.
		/// </summary>
		/// <param name="availableSize">The available size.</param>
		/// <returns>The desired size of the panel.</returns>
		private Size MeasureOverride_Vertical(Size availableSize) {
			this.MeasureExternalHeaders();

			var maxHeaderWidth = this.GetMaxExternalHeaderWidth();
			var visibleChildCount = this.Children.Count(c => c.IsVisible);
			var index = 0;
			// Same column count rule as the vertical arrange: ceil(count / 3), at least 1.
			var columnSizes = new Size[Math.Max(0, visibleChildCount - 1) / 3 + 1];
			double maxChildHeight = 0;

			foreach (var child in this.Children) {
				if (!child.IsVisible)
					continue;

				// Unbounded width gives each child its natural width before column widths are
				// taken.
				child.Measure(new Size(double.PositiveInfinity, availableSize.Height));

				var column = index / 3;
				var columnSize = columnSizes[column];
				var headerWidth = (GetExternalHeaderWidth(child) > 0 ? maxHeaderWidth : 0);
				columnSize = columnSize.WithWidth(Math.Max(columnSize.Width, headerWidth + child.DesiredSize.Width));
				if (columnSize.Height > 0)
					columnSize = columnSize.WithHeight(columnSize.Height + 2);
				columnSize = columnSize.WithHeight(columnSize.Height + child.DesiredSize.Height);
				columnSizes[column] = columnSize;

				maxChildHeight = Math.Max(maxChildHeight, child.DesiredSize.Height);
				index++;
			}

			var width = columnSizes.Sum(s => s.Width) + (columnSizes.Length - 1) * 2;
			var height = columnSizes.Max(s => s.Height);

			// Reserve room for the empty rows of a single partially filled column
			if (columnSizes.Length == 1) {
				// Example: one child of height 22 adds 2 * (2 + 22) = 48. With no visible
				// children, three empty rows of 2 are added.
				var emptyRowCount = 3 - index;
				if (emptyRowCount > 0)
					height += emptyRowCount * (2 + maxChildHeight);
			}

			this.ClearValue(BarControlService.PanelSpacingSuggestionProperty);

			return new Size(width, height);
		}

		/// <summary>
		/// Gets the owner control group.
		/// </summary>
		internal RibbonControlGroup? Owner => this.TemplatedParent as RibbonControlGroup;

		/// <summary>
		/// Gets the ribbon that contains the owner control group.
		/// </summary>
		private Ribbon? Ribbon => BarsHelper.GetRootBarControlVisualAncestor(this.Owner) as Ribbon;

		/// <summary>
		/// Positions and sizes the external header of the specified child.
		/// </summary>
		/// <param name="child">The child whose external header is arranged.</param>
		/// <param name="bounds">The bounds of the external header.</param>
		private static void ArrangeExternalHeader(Control child, Rect bounds) {
			var headerPresenter = ExternalHeaderPresenter.GetExternalHeaderPresenter(child);
			if (headerPresenter == null)
				return;

			Canvas.SetLeft(headerPresenter, bounds.X);
			Canvas.SetTop(headerPresenter, bounds.Y);
			headerPresenter.SetRequestedSize(bounds.Size);
		}

		/// <summary>
		/// Updates the orientation from the owner control group.
		/// </summary>
		private void UpdateOrientation() {
			// Orientation follows the owner on every measure. Without an owner it falls back to
			// horizontal.
			this.Orientation = this.Owner?.Orientation ?? Orientation.Horizontal;
		}

		/// <summary>
		/// Measures the child elements of a <see cref="Layoutable"/> in preparation for arranging them during the <see cref="Layoutable.ArrangeCore"/> pass.
		/// </summary>
		/// <param name="availableSize">The available size that parent elements can give to child elements.</param>
		/// <returns>The desired size of a <see cref="AnimatedPanelBase"/>, assessed from its children.</returns>
		protected override Size MeasureOverride(Size availableSize) {
			// Must run before branching, because ArrangeOverride reuses the orientation picked
			// here.
			this.UpdateOrientation();

			return this.Orientation == Orientation.Horizontal
				? this.MeasureOverride_Horizontal(availableSize)
				: this.MeasureOverride_Vertical(availableSize);
		}

		/// <summary>
		/// Arranges child elements of a <see cref="Panel"/>.
		/// </summary>
		/// <param name="finalSize">The size the <see cref="Panel"/> must use to arrange its child elements.</param>
		/// <returns>The <see cref="Size"/> that represents the final size of the arranged child elements.</returns>
		protected override Size ArrangeOverride(Size finalSize) {
			if (this.Orientation == Orientation.Horizontal)
				return this.ArrangeOverride_Horizontal(finalSize);
			else {
				// The vertical branch returns finalSize, not the summed column width it computes.
				this.ArrangeOverride_Vertical(finalSize);
				return finalSize;
			}
		}

		/// <summary>
		/// Gets or sets the orientation.
		/// </summary>
		public Orientation Orientation {
			get => this.GetValue(OrientationProperty);
			private set => this.SetValue(OrientationProperty, value);
		}
	}
}
