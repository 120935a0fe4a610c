/*
 * Lays out an InfoBar template's parts, found by PART_ names among visible children: icon, close
 * button, title, message, action and content. Measure first tries one row, with the icon at the
 * left, the close button at the right and the center parts side by side, and the content below. If
 * that row is wider than the available width, it switches to a wrapped layout where only the first
 * content part shares the top row and the rest stack below. The choice is written to the owning
 * InfoBar's IsWrapped, and the metrics kept in fields are reused by arrange, so arrange relies on
 * a prior measure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using QuaneniaSoftware.Extensions;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives
{
	/// <summary>
	/// Represents the primary panel for the <see cref="InfoBar"/> control.
	/// </summary>
	public class InfoBarPanel : Panel
	{
		/// <summary>
		/// Copied from the owning InfoBar's Padding on each measure. Left separates the icon from
		/// the content and Right separates the content from the close button; all sides are zero
		/// when there is no owning InfoBar.
		/// </summary>
		private Thickness padding;
		/// <summary>
		/// Gap between the close button and the right edge, equal to the button's vertical
		/// centering offset plus Padding.Top.
		/// </summary>
		private double closeButtonOffset;
		private double closeButtonTopOffset;
		private double iconTopOffset;
		/// <summary>
		/// Tallest of the icon, close button and header heights, rounded; every first-row offset
		/// centers its part within this height.
		/// </summary>
		private double rowHeight;
		private double headerHeight;
		private double headerTopOffset;
		/// <summary>
		/// The part fields are set by InitializeChildren from visible children only, so a hidden
		/// part is laid out as if absent.
		/// </summary>
		private Control? actionPresenter;
		private Control? closeButton;
		private Control? contentPresenter;
		private Control? iconPresenter;
		private Control? messageElement;
		private Control? titleElement;

		/// <summary>
		/// Places the icon and close button at their centered offsets in the first row, with the
		/// first present content part between them. Every other content part is stacked below at
		/// the full content width, at its desired height and VerticalSpacing below the previous
		/// one; the panel claims the whole final size.
		/// </summary>
		private Size ArrangeWrap(Size finalSize) {
			var contentElements = new Control?[] { titleElement, messageElement, actionPresenter, contentPresenter };
			var firstElement = contentElements.FirstOrDefault(x => x != null);

			Size iconSize = iconPresenter?.DesiredSize ?? default;

			double firstRowHeight = rowHeight;
			double left = 0;
			// A zero-width icon reserves no space.
			if (iconSize.Width > 0) {
				iconPresenter!.Arrange(new Rect(0, iconTopOffset, iconSize.Width, iconSize.Height));

				firstRowHeight = Math.Max(firstRowHeight, iconSize.Height + iconTopOffset);
				left += iconSize.Width + padding.Left;
			}

			Size closeSize = closeButton?.DesiredSize ?? default;
			double right = finalSize.Width;
			if (closeSize.Width > 0) {
				closeButton!.Arrange(new Rect(finalSize.Width - closeSize.Width - closeButtonOffset, closeButtonTopOffset, closeSize.Width, closeSize.Height));

				firstRowHeight = Math.Max(firstRowHeight, closeSize.Height + closeButtonTopOffset);
				// Reserves the close width plus its right gap and Padding.Right; a final width of
				// 400, close 30, gap 4 and padding 8 leave right at 358.
				right -= closeSize.Width + padding.Right + closeButtonOffset;
			}

			// Clamped so a narrow panel gives content zero width rather than a negative one.
			double contentWidth = Math.Max(0, right - left);

			if (firstElement != null) {
				var firstSize = firstElement.DesiredSize;
				// Only a title or message gets the header centering offset; an action or content
				// part that comes first sits at the top.
				double topOffset = (firstElement == titleElement || firstElement == messageElement) ? headerTopOffset : 0;
				firstElement.Arrange(new Rect(left, topOffset, contentWidth, firstSize.Height));

				firstRowHeight = Math.Max(firstRowHeight, firstSize.Height + topOffset);
			}

			// Subtracting the header offset measures the gap from the header's bottom rather than
			// the row's bottom: row 32 and header 20 give offset 6, the header spans 6 to 26, and
			// the next part starts at 32 + 10 - 6 = 36.
			double y = firstRowHeight + VerticalSpacing;
			if (firstElement == titleElement || firstElement == messageElement) {
				y -= headerTopOffset;
			}
			foreach (var x in contentElements) {
				if ((x != null) && (x != firstElement)) {
					var size = x.DesiredSize;
					x.Arrange(new Rect(left, y, contentWidth, size.Height));
					y += size.Height + VerticalSpacing;
				}
			}

			return finalSize;
		}
		/// <summary>
		/// Centers every row part vertically in a line as tall as the tallest of them or rowHeight.
		/// The center parts sit side by side at their desired widths, separated by
		/// HorizontalSpacing, and the content part goes below the line at the content width.
		/// </summary>
		private Size ArrangeNoWrap(Size finalSize) {
			var centerElements = new Control?[] { titleElement, messageElement, actionPresenter };
			// Includes the center parts, since they may be taller than the header height that
			// rowHeight used.
			double lineHeight = Math.Max(rowHeight, centerElements.Concat(new[] { iconPresenter, closeButton }).Max(x => x?.DesiredSize.Height ?? 0));
			var lastElement = centerElements.LastOrDefault(x => x != null);

			Size iconSize = iconPresenter?.DesiredSize ?? default;
			double left = 0;
			if (iconSize.Width > 0) {
				iconPresenter!.Arrange(new Rect(0, (lineHeight - iconSize.Height) / 2, iconSize.Width, iconSize.Height));
				left += iconSize.Width + padding.Left;
			}

			Size closeSize = closeButton?.DesiredSize ?? default;
			double right = finalSize.Width;
			if (closeSize.Width > 0) {
				double closeX = finalSize.Width - closeSize.Width - closeButtonOffset;
				closeButton!.Arrange(new Rect(closeX, (lineHeight - closeSize.Height) / 2, closeSize.Width, closeSize.Height));
				// Unlike the wrapped layout, the right limit is taken from the close button's
				// actual left edge.
				right = closeX - padding.Right;
			}

			double x = left;
			foreach (var child in centerElements) {
				if (child != null) {
					var size = child.DesiredSize;
					bool isLast = child == lastElement;
					// The last center part stretches to fill what remains; with right at 358 and x
					// at 180 it is 178 wide.
					double width = isLast ? right - x : size.Width;
					child.Arrange(new Rect(x, (lineHeight - size.Height) / 2, width, size.Height));
					x += width + (isLast ? 0 : HorizontalSpacing);
				}
			}

			if (contentPresenter != null) {
				contentPresenter.Arrange(new Rect(left, lineHeight + VerticalSpacing, Math.Max(0, right - left), contentPresenter.DesiredSize.Height));
			}

			return finalSize;
		}
		/// <summary>
		/// Resets every part field before scanning, so a part that became hidden or was removed is
		/// dropped. Children are matched by Name, and an unrecognized name is never measured or
		/// arranged. With duplicate names the later child wins, and the returned list holds the
		/// found parts in a fixed order.
		/// </summary>
		private List<Control> InitializeChildren() {
			iconPresenter = null;
			closeButton = null;
			titleElement = null;
			messageElement = null;
			actionPresenter = null;
			contentPresenter = null;
			foreach (var child in this.Children.Where(child => child.IsVisible)) {
				switch (child.Name) {
					case "PART_IconPresenter":
						iconPresenter = child;
						break;
					case "PART_CloseButton":
						closeButton = child;
						break;
					case "PART_TitleElement":
						titleElement = child;
						break;
					case "PART_MessageElement":
						messageElement = child;
						break;
					case "PART_ActionPresenter":
						actionPresenter = child;
						break;
					case "PART_ContentPresenter":
						contentPresenter = child;
						break;
				}
			}

			return new[] { iconPresenter, closeButton, titleElement, messageElement, actionPresenter, contentPresenter }
				.Where(child => child != null)
				.Select(child => child!)
				.ToList();
		}
		private InfoBar? OwnerInfoBar => TemplatedParent as InfoBar;
		/// <summary>
		/// True for the title, message and action parts; used to count the gaps between them.
		/// </summary>
		private bool IsCenterElement(Control? element) {
			return (element != null) && (element != iconPresenter) && (element != closeButton);
		}
		/// <summary>
		/// Stored on the owning InfoBar so the measure decision lasts until arrange. Without an
		/// owner it reads false and writes are dropped, so the panel stays on one row.
		/// </summary>
		private bool IsWrapped {
			get => OwnerInfoBar?.IsWrapped ?? false;
			set {
				var ownerControl = OwnerInfoBar;
				if (ownerControl != null) ownerControl.IsWrapped = value;
			}
		}
		/// <summary>
		/// Sums the row parts' widths with padding, the close gap and the center gaps; height is
		/// the tallest row part plus any content below. Icon 20, title 50, message 100, close 30,
		/// paddings 8, close gap 4 and spacing 10 give 20 + 50 + 100 + 30 + 8 + 12 + 10 = 230.
		/// </summary>
		private Size MeasureNoWrap(Size availableSize) {
			// Initial size
			double width = 0;
			double height = rowHeight;

			// Sum the widths of the row elements and take the tallest one
			var rowElements = new Control?[] { iconPresenter, titleElement, messageElement, actionPresenter, closeButton };
			foreach (var child in rowElements) {
				if (child != null) {
					width += child.DesiredSize.Width;
					height = Math.Max(height, child.DesiredSize.Height);
				}
			}

			// Icon and close are limited to ends
			double contentWidth = availableSize.Width;
			if (iconPresenter != null) {
				width += padding.Left;
				contentWidth -= iconPresenter.DesiredSize.Width + padding.Left;
			}
			if (closeButton != null) {
				width += padding.Right + closeButtonOffset;
				contentWidth -= closeButton.DesiredSize.Width + padding.Right + closeButtonOffset;
			}

			// Spacing between the center elements
			int spacingCount = rowElements.Where(IsCenterElement).Count() - 1;
			width += Math.Max(0, spacingCount) * HorizontalSpacing;

			if (contentPresenter != null) {
				// Re-measured at the width left between the icon and close, so its height reflects
				// that width; its own width does not add to the row width.
				contentPresenter.Measure(new Size(contentWidth, double.PositiveInfinity));
				height += VerticalSpacing + contentPresenter.DesiredSize.Height;
				height += headerTopOffset;
			}

			return new Size(width, height);
		}
		/// <summary>
		/// The first present of title, message, action and content shares the top row with the icon
		/// and close button, and the rest stack below, each with VerticalSpacing above. Every
		/// content part is re-measured at the width between the icon and close reservations, and
		/// the returned width equals the available width.
		/// </summary>
		private Size MeasureWrap(Size availableSize) {
			var contentElements = new Control?[] { titleElement, messageElement, actionPresenter, contentPresenter };
			var firstElement = contentElements.FirstOrDefault(x => x != null);
			var rowElements = new Control?[] { iconPresenter, firstElement, closeButton };

			double left = 0;
			double right = 0;
			if (iconPresenter != null) {
				left = iconPresenter.DesiredSize.Width + padding.Left;
			}
			if (closeButton != null) {
				right = closeButton.DesiredSize.Width + padding.Right + closeButtonOffset;
			}
			double contentWidth = availableSize.Width - left - right;

			foreach (var child in contentElements) {
				child?.Measure(new Size(contentWidth, double.PositiveInfinity));
			}
			// Start at the row height
			double firstRowHeight = rowHeight;
			foreach (var child in rowElements) {
				if (child != null) {
					double spacing = 0;
					if (child == iconPresenter) {
						spacing = iconTopOffset;
					}
					else if (child == closeButton) {
						spacing = closeButtonTopOffset;
					}
					else if (child == titleElement || child == messageElement) {
						spacing = headerTopOffset;
					}
					// Each row part counts with its centering offset, so the row reaches at least
					// its lowest bottom edge.
					firstRowHeight = Math.Max(firstRowHeight, child.DesiredSize.Height + spacing);
				}
			}
			double otherContentHeight = 0;
			foreach (var child in contentElements) {
				if ((child != null) && (child != firstElement)) {
					otherContentHeight += VerticalSpacing + child.DesiredSize.Height;
				}
			}
			double height = firstRowHeight + otherContentHeight;
			
			return new Size(left + contentWidth + right, height);
		}
		/// <summary>
		/// Re-reads the parts, then follows the layout chosen by the last measure through
		/// IsWrapped.
		/// </summary>
		protected override Size ArrangeOverride(Size finalSize) {
			_ = InitializeChildren();
			return IsWrapped
				? ArrangeWrap(finalSize)
				: ArrangeNoWrap(finalSize);
		}
		/// <summary>
		/// Computes the shared row metrics, then picks a layout; an infinite available width can
		/// never be exceeded, so such a measure always keeps one row.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize) {
			var children = InitializeChildren();
			var ownerControl = OwnerInfoBar;
			padding = ownerControl?.Padding ?? default;

			// Use any visible title or message for the header height
			var headerElement = titleElement ?? messageElement;
			headerHeight = 0;
			if (headerElement != null) {
				// Measured with no width limit first, so headerHeight is its natural height,
				// before the loop below re-measures it at the available size.
				headerElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				headerHeight = headerElement.DesiredSize.Height;
			}
			children.ForEach(child => child.Measure(availableSize));

			// Included icon/close height
			double iconHeight = iconPresenter?.DesiredSize.Height ?? 0;
			double closeButtonHeight = closeButton?.DesiredSize.Height ?? 0;

			// Base max height on the highest of these
			rowHeight = new[] { iconHeight, closeButtonHeight, headerHeight }.Max().Round(RoundMode.Passive);

			// Determine vertical spacing for each item
			iconTopOffset = (rowHeight - iconHeight) / 2;
			// Each offset centers a part in rowHeight: icon 16, close 32 and header 20 give
			// rowHeight 32 and offsets 8, 0 and 6.
			closeButtonTopOffset = (rowHeight - closeButtonHeight) / 2;
			closeButtonOffset = closeButtonTopOffset + padding.Top;
			headerTopOffset = (rowHeight - headerHeight) / 2;

			// Measure Size
			var noWrapSize = MeasureNoWrap(availableSize);
			// Wrapping is chosen only when the one-row layout is strictly wider than the space
			// offered.
			if (noWrapSize.Width > availableSize.Width) {
				IsWrapped = true;
				return MeasureWrap(availableSize);
			}
			else {
				IsWrapped = false;
				return noWrapSize;
			}
		}
		/// <summary>
		/// Gets or sets the horizontal space between child item instances in the panel.
		/// </summary>
		public double HorizontalSpacing {
			get => GetValue(HorizontalSpacingProperty);
			set => SetValue(HorizontalSpacingProperty, value);
		}
		/// <summary>
		/// Gets or sets the vertical space between child item instances in the panel.
		/// </summary>
		public double VerticalSpacing {
			get => GetValue(VerticalSpacingProperty);
			set => SetValue(VerticalSpacingProperty, value);
		}
		/// <summary>
		/// Both spacings default to 10, and changing either invalidates measure, which re-runs the
		/// wrap decision.
		/// </summary>
		static InfoBarPanel() {
			HorizontalSpacingProperty = AvaloniaProperty.Register<InfoBarPanel, double>(
				nameof(HorizontalSpacing),
				10,
				defaultBindingMode: BindingMode.OneWay);
			VerticalSpacingProperty = AvaloniaProperty.Register<InfoBarPanel, double>(
				nameof(VerticalSpacing),
				10,
				defaultBindingMode: BindingMode.OneWay);
			Layoutable.AffectsMeasure<InfoBarPanel>(HorizontalSpacingProperty, VerticalSpacingProperty);
		}
		/// <summary>
		/// Identifies the <see cref="HorizontalSpacing"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<double> HorizontalSpacingProperty;
		/// <summary>
		/// Identifies the <see cref="VerticalSpacing"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<double> VerticalSpacingProperty;
	}
}
