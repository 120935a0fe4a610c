/*
 * Lays out the children placed in an overflow area one after another, with ItemSpacing between
 * visible children, and always reports a horizontal orientation through IOrientedElement.
 * MeasureOverride shrinks a Separator at the start or end to zero extent so no stray divider
 * shows. It then hands the measured total to the nearest ScrollableOverflowPresenter ancestor as
 * ChildExtent. ArrangeOverride places each child at its desired extent, so those shrunken
 * separators take no room.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using System;

/// <summary>Represents an overflowed panel that automatically arranges separator controls.</summary>
public class OverflowingItemsControlOverflowPanel : global::Avalonia.Controls.Panel, QuaneniaSoftware.UI.Avalonia.Controls.Primitives.IOrientedElement {


	// Avalonia properties
	/// <summary>Identifies the <c>ItemSpacing</c> Avalonia property.</summary>
	public static readonly global::Avalonia.StyledProperty<double> ItemSpacingProperty = global::Avalonia.AvaloniaProperty.Register<QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowingItemsControlOverflowPanel, double>(nameof(ItemSpacing), 0);


	/// <inheritdoc />
	global::Avalonia.Layout.Orientation QuaneniaSoftware.UI.Avalonia.Controls.Primitives.IOrientedElement.Orientation
		=> global::Avalonia.Layout.Orientation.Horizontal;


	/// <inheritdoc />
	protected override global::Avalonia.Size ArrangeOverride(global::Avalonia.Size finalSize) {
		var offset = 0.0;
		var visibleIndex = 0;
		foreach (var childElement in this.Children) {
			if (childElement.IsVisible) {
				// Spacing goes before each visible child after the first.
				if (visibleIndex++ > 0) {
					offset += this.ItemSpacing;
				}
				// Each child spans the whole ascent of the final size.
				childElement.Arrange(this.CreateRect(offset, 0, this.GetSizeExtent(childElement.DesiredSize), this.GetSizeAscent(finalSize)));
				offset += this.GetSizeExtent(childElement.DesiredSize);
			}
		}
		return finalSize;
	}


	/// <summary>Gets or sets the distance between the items.</summary>
	public double ItemSpacing {
		get => this.GetValue<double>(ItemSpacingProperty);
		set => this.SetValue<double>(ItemSpacingProperty, value);
	}


	/// <inheritdoc />
	protected override global::Avalonia.Size MeasureOverride(global::Avalonia.Size availableSize) {
		var extent = 0.0;
		var ascent = 0.0;
		var visibleIndex = 0;

		global::Avalonia.Controls.Control lastMeasuredChild = null;
		foreach (var childElement in this.Children) {
			if (childElement.IsVisible) {
				// visibleIndex is incremented before the Separator test, so only the first visible
				// child can be shrunk here, and the child after it still gets spacing added.
				if (visibleIndex++ > 0) {
					extent += this.ItemSpacing;
				}
				else if (childElement is global::Avalonia.Controls.Separator) {
					// A leading Separator is measured at zero extent and kept out of the extent,
					// the ascent and lastMeasuredChild.
					childElement.Measure(this.CreateSize(0, this.GetSizeAscent(availableSize)));
					continue;
				}

				childElement.Measure(this.CreateSize(double.PositiveInfinity, this.GetSizeAscent(availableSize)));
				extent += this.GetSizeExtent(childElement.DesiredSize);
				ascent = Math.Max(ascent, this.GetSizeAscent(childElement.DesiredSize));
				lastMeasuredChild = childElement;
			}
		}

		// A trailing Separator has its extent taken back off the total, clamped at zero, and is
		// measured again at zero extent. The spacing added before it stays in the total.
		if (lastMeasuredChild is global::Avalonia.Controls.Separator) {
			extent = Math.Max(0, extent - this.GetSizeExtent(lastMeasuredChild.DesiredSize));
			lastMeasuredChild.Measure(this.CreateSize(0, this.GetSizeAscent(availableSize)));
		}

		// The search starts above this panel. If no such presenter ancestor exists, ChildExtent is
		// not set.
		var presenter = global::Avalonia.VisualTree.VisualExtensions.FindAncestorOfType<QuaneniaSoftware.UI.Avalonia.Controls.Primitives.ScrollableOverflowPresenter>(this, false);
		if (presenter is not null)
			presenter.ChildExtent = extent;

		return this.CreateSize(extent, ascent);
	}
}
