/*
 * Lays out backstage header children in a vertical stack at full width: children aligned to the
 * bottom are packed against the bottom edge, and the rest stack downward from the top. Measuring
 * limits width to the owning backstage's maximum header width and sums the child heights.
 * Arranging reports the total extent to an enclosing scrollable overflow presenter.
 */
using System;

using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents the primary <see cref="Panel"/> of a <see cref="RibbonBackstage"/> control.
/// </summary>
[System.ComponentModel.ToolboxItem(false)]
public class RibbonBackstagePanel : Panel
{
	/// <inheritdoc />
	protected override Size ArrangeOverride(Size finalSize)
	{
		var headerHeight = 0.0;
		// Both passes reserve 16 units below the children. For example, footers of 30 and 20 in a
		// height of 400 start at 400 - 66 = 334 and end at 384.
		var footerHeight = 16d;
		foreach (var child in this.Children.Where(c => c.IsVisible))
		{
			if (RibbonBackstage.GetHeaderAlignment(child) == RibbonBackstageHeaderAlignment.Bottom)
			{
				footerHeight += child.DesiredSize.Height;
			}
			else
			{
				child.Arrange(new Rect(0, headerHeight, finalSize.Width, child.DesiredSize.Height));
				headerHeight += child.DesiredSize.Height;
			}
		}

		var footerTop = finalSize.Height - footerHeight;
		foreach (var child in this.Children.Where(c => c.IsVisible))
		{
			if (RibbonBackstage.GetHeaderAlignment(child) == RibbonBackstageHeaderAlignment.Bottom)
			{
				child.Arrange(new Rect(0, footerTop, finalSize.Width, child.DesiredSize.Height));
				footerTop += child.DesiredSize.Height;
			}
		}

		// The extent counts only header and footer heights plus the reserve, not any gap between
		// them, so the presenter sees the content size rather than finalSize.
		var scrollableOverflowPresenter = this.FindAncestorOfType<ScrollableOverflowPresenter>();
		if (scrollableOverflowPresenter is not null)
			scrollableOverflowPresenter.ChildExtent = headerHeight + footerHeight;

		return finalSize;
	}

	/// <inheritdoc />
	protected override Size MeasureOverride(Size availableSize)
	{
		var availableWidth = Math.Min(availableSize.Width, this.Owner?.MaxHeaderWidth ?? Double.PositiveInfinity);
		var availableAreaForCalculation = new Size(availableWidth, Double.PositiveInfinity);

		var desiredWidth = 0.0;
		var desiredHeight = 16d;
		foreach (var child in this.Children.Where(c => c.IsVisible))
		{
			child.Measure(availableAreaForCalculation);

			desiredHeight += child.DesiredSize.Height;
			desiredWidth = Math.Max(desiredWidth, child.DesiredSize.Width);
		}

		// With a bounded height, the panel asks for at least the full height.
		if (!Double.IsPositiveInfinity(availableSize.Height))
			desiredHeight = Math.Max(desiredHeight, availableSize.Height);

		return new Size(desiredWidth, desiredHeight);
	}

	internal RibbonBackstage? Owner => this.TemplatedParent as RibbonBackstage;
}
