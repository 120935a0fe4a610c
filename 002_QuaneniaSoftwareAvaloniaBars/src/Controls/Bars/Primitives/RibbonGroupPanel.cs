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

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a <see cref="Panel"/> that arranges a <see cref="RibbonGroup"/> with built-in animation support.
///
/// Note: This panel only supports arranging <see cref="Control"/> derived children.
/// </summary>
[ToolboxItem(false)]
public partial class RibbonGroupPanel : QuaneniaSoftware.UI.Avalonia.Controls.Primitives.AnimatedPanelBase, IRenderingControl {
	/// <summary>
	/// Separator rectangles computed during arrange and drawn in Render. Null means no wide
	/// separator is needed.
	/// </summary>
	private List<Rect>? separatorList;

	/// <summary>
	/// Performs optional rendering, if a visual element that implements this interface supports it.
	/// </summary>
	/// <param name="context">The drawing context to use for any rendering operations.</param>
	void IRenderingControl.Render(DrawingContext context) {
		// Render group separators
		if (separatorList == null)
			return;
		// Without a brush nothing is drawn, even if separator rectangles exist.
		var separatorBrush = Owner?.SeparatorBrush;
		if (separatorBrush == null)
			return;

		foreach (var rect in separatorList)
			context.DrawRectangle(separatorBrush, null, rect);
	}

	/// <summary>
	/// Returns the <see cref="Orientation"/> the owner, <see cref="RibbonGroup"/>, is in.
	/// </summary>
	/// <returns>The <see cref="Orientation"/> the owner, <see cref="RibbonGroup"/>, is in.</returns>
	private Orientation GetOwnerOrientation() => Owner?.LayoutOrientation ?? Orientation.Vertical;

	/// <summary>
	/// Arranges content with the specified orientation.
	/// </summary>
	/// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
	/// <param name="orientation">The <see cref="Orientation"/> the owner, <see cref="RibbonGroup"/>, is in.</param>
	/// <returns>The actual size that is used after the element is arranged in layout.</returns>
	private Size ArrangeOverrideLogic(Size finalSize, Orientation orientation) {
		// Reset on every arrange so separators from an earlier layout are never drawn.
		separatorList = null;

		var offset = 0.0;
		var renderedChildCount = 0;
		var previousPadding = 0.0;
		// Simplified layout centers each child at its desired height. Otherwise children stretch
		// to the full panel height.
		var simplifiedLayout = Owner?.LayoutMode == RibbonLayoutMode.Simplified;
		var isVertical = orientation == Orientation.Vertical;

		// Cache children as a list for cheap indexing
		var children = Children.Where((e) => e.IsVisible).ToList();

		for (var index = 0; index < children.Count; index++) {
			var child = children[index];
			BarsHelper.GetSpacerExtentAroundChild(child, out var leadingSpacerExtent, out var trailingSpacerExtent);

			// Add margins if there's an item before
			if (renderedChildCount++ > 0 && child.DesiredSize.Width > 0) {
				// First, check for a wide ribbon group separator
				if (isVertical && GetWideSeparatorRequirementAfter(children, index) == WideSeparatorRequirement.Required) {
					// The gap is the larger of the previous trailing spacer and this leading
					// spacer. Wide separators use at least 6, so with spacers 3 and 2 the padding
					// is 6 and the offset advances 1 + 12 = 13.
					var padding = Math.Max(6, Math.Max(previousPadding, leadingSpacerExtent)); // At least 6px padding each side
					separatorList ??= new List<Rect>();
					// A 1px line inset 7px from top and bottom. A height of 14 or less gives a
					// zero-height line.
					separatorList.Add(new Rect(offset + padding, 7, 1, Math.Max(0, finalSize.Height - 14)));
					offset += 1 + (2 * padding);
				} else {
					// For example, a trailing spacer of 3 and a leading spacer of 1 give a 3px
					// gap. With no spacers the gap is 2px.
					offset += Math.Max(2, Math.Max(previousPadding, leadingSpacerExtent)); // At least 2px padding
				}
			}

			// Arrange child
			var childRect = simplifiedLayout
				? new Rect(
					offset,
					((finalSize.Height - child.DesiredSize.Height) / 2).Round(),
					child.DesiredSize.Width,
					child.DesiredSize.Height)
				: new Rect(
					offset,
					0,
					child.DesiredSize.Width,
					finalSize.Height);

			ArrangeChildWithAnimation(child, childRect, false);

			// Add child width
			offset += child.DesiredSize.Width;
			previousPadding = trailingSpacerExtent;
		}

		// Rounded up the same way as in measure, so a width of 120.3 becomes 121 in both and the
		// last child is not clipped.
		offset = Math.Ceiling(offset);

		return new Size(offset, finalSize.Height);
	}

	/// <summary>
	/// Determines the wide ribbon group separator requirement after an item in a list.
	/// </summary>
	/// <param name="childList">The list of children for the group.</param>
	/// <param name="index">The index to check for.</param>
	/// <returns>The wide ribbon group separator requirement.</returns>
	private static WideSeparatorRequirement GetWideSeparatorRequirementAfter(IList<Control> childList, int index) {
		// The first item has no predecessor, and an out-of-range index yields no separator.
		if (index > 0 && index < childList.Count) {
			// Get the previous visible control
			Control? previousControl = null;
			for (var i = index - 1; previousControl == null && i >= 0; i--) {
				var check = childList[i];
				if (check.IsVisible)
					previousControl = check;
			}

			// If there's a previous control...
			if (previousControl != null) {
				// Check for a separator mode
				var rightControl = childList[index];
				// Null means the left item is not a RibbonControlGroup and expresses no
				// preference. False vetoes the separator outright.
				bool? shouldShow1 = (previousControl as RibbonControlGroup)?.SeparatorMode switch {
					null => null,
					RibbonControlGroupSeparatorMode.Always => true,
					RibbonControlGroupSeparatorMode.StackingNeighborDifferentVariantSize => BarControlService.GetVariantSize(previousControl) != BarControlService.GetVariantSize(rightControl),
					RibbonControlGroupSeparatorMode.StackingNeighborSameVariantSize => BarControlService.GetVariantSize(previousControl) == BarControlService.GetVariantSize(rightControl),
					_ => false,
				};
				if (shouldShow1 != false) {
					bool? shouldShow2 = (rightControl as RibbonControlGroup)?.SeparatorMode switch {
						null => null,
						RibbonControlGroupSeparatorMode.Always => true,
						RibbonControlGroupSeparatorMode.StackingNeighborDifferentVariantSize => BarControlService.GetVariantSize(previousControl) != BarControlService.GetVariantSize(rightControl),
						RibbonControlGroupSeparatorMode.StackingNeighborSameVariantSize => BarControlService.GetVariantSize(previousControl) == BarControlService.GetVariantSize(rightControl),
						_ => false,
					};
					// A separator is required only when neither side vetoes and at least one side
					// asks for it. Two plain controls never get one.
					if (shouldShow2 != false) {
						if (shouldShow1 == true || shouldShow2 == true)
							return WideSeparatorRequirement.Required;
					}
				}
			}
		}

		return WideSeparatorRequirement.None;
	}

	/// <summary>
	/// Measures content with the specified orientation.
	/// </summary>
	/// <param name="availableSize">The available size that parent can give the child.</param>
	/// <param name="orientation">The <see cref="Orientation"/> the owner, <see cref="RibbonGroup"/>, is in.</param>
	/// <returns>
	/// A size desired by child.
	/// </returns>
	private Size MeasureOverrideLogic(Size availableSize, Orientation orientation) {
		var totalWidth = 0.0;
		var totalHeight = 0.0;
		var measuredChildCount = 0;
		var previousPadding = 0.0;

		var isVertical = orientation == Orientation.Vertical;

		// Cache children as a list for cheap indexing
		var children = Children.Where((e) => e.IsVisible).ToList();
		for (var index = 0; index < children.Count; index++) {
			var child = children[index];
			// Unbounded width lets each child report its natural width, while height stays limited
			// to the group.
			child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
			var size = child.DesiredSize;

			// Skip children without width
			if (!(size.Width > 0))
				continue;

			// Zero-width children were skipped above, so they neither add gaps nor pass their
			// trailing spacer on.
			BarsHelper.GetSpacerExtentAroundChild(child, out var spacerBefore, out var spacerAfter);

			// Add margins if there's an item before
			if (measuredChildCount++ > 0) {
				// First, check for a wide ribbon group separator
				if (isVertical && GetWideSeparatorRequirementAfter(children, index) == WideSeparatorRequirement.Required) {
					// Must match the spacing in ArrangeOverrideLogic, or the measured width would
					// differ from the arranged width.
					totalWidth += 1 + (2 * Math.Max(6, Math.Max(previousPadding, spacerBefore))); // At least 6px padding each side
				} else {
					totalWidth += Math.Max(2, Math.Max(previousPadding, spacerBefore));
				}
			}

			totalWidth += size.Width;
			totalHeight = Math.Max(totalHeight, size.Height);
			previousPadding = spacerAfter;
		}

		totalWidth = Math.Ceiling(totalWidth);

		return new Size(totalWidth, totalHeight);
	}

	/// <summary>
	/// When overridden in a derived class, positions child elements and determines a size for the <see cref="T:Avalonia.Controls.Panel"/>-derived class.
	/// </summary>
	/// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
	/// <returns>The actual size that is used after the element is arranged in layout.</returns>
	protected override Size ArrangeOverride(Size finalSize) {
		var orientation = GetOwnerOrientation();
		var measuredSize = ArrangeOverrideLogic(finalSize, orientation);

		// The arranged content width is passed to an enclosing overflow presenter. The panel
		// itself still returns finalSize.
		var popupPanel = this.FindAncestorOfType<ScrollableOverflowPresenter>();
		if (popupPanel != null)
			popupPanel.ChildExtent = measuredSize.Width;

		return finalSize;
	}

	/// <summary>
	/// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the <see cref="T:Avalonia.Controls.Panel"/>-derived class.
	/// </summary>
	/// <param name="availableSize">The size available.</param>
	/// <returns>The size required.</returns>
	protected override Size MeasureOverride(Size availableSize) {
		var orientation = GetOwnerOrientation();
		return MeasureOverrideLogic(availableSize, orientation);
	}

	/// <summary>
	/// Gets the <see cref="RibbonGroup"/> that owns this <see cref="RibbonGroupPanel"/>.
	/// </summary>
	/// <value>The owner.</value>
	internal RibbonGroup? Owner => TemplatedParent as RibbonGroup;
}
