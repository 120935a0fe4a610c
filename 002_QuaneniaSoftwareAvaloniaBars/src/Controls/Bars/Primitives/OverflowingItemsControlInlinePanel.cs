/*
 * Lays out a host's children in one row, sizing each by its attached OverflowVisibilityMode and by
 * whether the templated parent, when it is an IOverflowingBarItemsControl, reports IsOverflowed.
 * MeasureOverride measures each visible child except the first ItemsPresenter and keeps two
 * totals, one for the normal state and one for the overflowed state. It then gives the presenter
 * whatever extent is left and adds the presenter's size. It also sets each child's Focusable,
 * IsEnabled, IsHitTestVisible and Opacity, so hidden children stay in the tree but cannot be seen
 * or used. ArrangeOverride repeats the same mode test and gives hidden children zero extent.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using System;

/// <summary>Arranges children of an overflowing items control host based on control visibility.</summary>
public class OverflowingItemsControlInlinePanel : global::Avalonia.Controls.Panel, QuaneniaSoftware.UI.Avalonia.Controls.Primitives.IOrientedElement {


	// Avalonia properties
	/// <summary>Identifies the <c>ItemSpacing</c> Avalonia property.</summary>
	public static readonly global::Avalonia.StyledProperty<double> ItemSpacingProperty = global::Avalonia.AvaloniaProperty.Register<QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowingItemsControlInlinePanel, double>(nameof(ItemSpacing), 0);
	/// <summary>Identifies the <c>Orientation</c> Avalonia property.</summary>
	public static readonly global::Avalonia.StyledProperty<global::Avalonia.Layout.Orientation> OrientationProperty = global::Avalonia.AvaloniaProperty.Register<QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowingItemsControlInlinePanel, global::Avalonia.Layout.Orientation>(nameof(Orientation), global::Avalonia.Layout.Orientation.Horizontal);
	/// <summary>Identifies the <c>OverflowVisibilityMode</c> Avalonia property.</summary>
	public static readonly global::Avalonia.StyledProperty<QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowVisibilityMode> OverflowVisibilityModeProperty = global::Avalonia.AvaloniaProperty.RegisterAttached<global::Avalonia.Visual, QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowVisibilityMode>(nameof(OverflowVisibilityMode), typeof(QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowingItemsControlInlinePanel), QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowVisibilityMode.Default);


	/// <inheritdoc />
	protected override global::Avalonia.Size ArrangeOverride(global::Avalonia.Size finalSize) {
		var offset = 0.0;

		// A templated parent that is missing or is not an IOverflowingBarItemsControl counts as
		// not overflowed.
		var isOverflowed = (this.TemplatedParent as QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.IOverflowingBarItemsControl)?.IsOverflowed ?? false;
		var validItemIndex = 0;
		foreach (var childElement in this.Children) {
			if (childElement.IsVisible) {
				// Spacing goes before each visible child except the first, counted over all
				// visible children whether or not they are shown, so a hidden child still leaves
				// its spacing.
				var itemSpacing = (validItemIndex++ > 0) ? this.ItemSpacing : 0.0;
				// This is the same mode test as in MeasureOverride. For example, a
				// VisibleWhenOverflowed child gets its desired extent only while isOverflowed is
				// true and zero otherwise, and Default shows the child in both states.
				var itemSize = QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowingItemsControlInlinePanel.GetOverflowVisibilityMode(childElement) switch {
					QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowVisibilityMode.VisibleWhenOverflowed => isOverflowed,
					QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowVisibilityMode.CollapsedWhenOverflowed => !isOverflowed,
					QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowVisibilityMode.NeverVisible => false,
					_ => true,
				}
					? this.GetSizeExtent(childElement.DesiredSize)
					: 0.0;
				// Each child spans the full ascent of the final size, not its own desired ascent.
				childElement.Arrange(this.CreateRect(offset + itemSpacing, 0, itemSize, this.GetSizeAscent(finalSize)));
				offset += itemSize + itemSpacing;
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
		var overflowedExtent = 0.0;
		var ascent = 0.0;
		// Children get unbounded extent so each reports its natural size, and only the ascent is
		// limited.
		var childAvailableSize = this.CreateSize(double.PositiveInfinity, this.GetSizeAscent(availableSize));

		var itemsPresenter = default(global::Avalonia.Controls.Presenters.ItemsPresenter);
		foreach (var childElement in this.Children) {
			if (childElement.IsVisible) {
				// Only the first visible ItemsPresenter is set aside. It is measured last, with
				// the extent the other children leave over.
				if (itemsPresenter is null && childElement is global::Avalonia.Controls.Presenters.ItemsPresenter presenter) {
					itemsPresenter = presenter;
					continue;
				}

				childElement.Measure(childAvailableSize);

				var visibilityMode = QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowingItemsControlInlinePanel.GetOverflowVisibilityMode(childElement);
				if (visibilityMode != QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowVisibilityMode.NeverVisible) {
					// Each counted child adds ItemSpacing plus its extent, including the first
					// child. extent is the normal-state total, which skips VisibleWhenOverflowed,
					// and overflowedExtent is the overflowed total, which skips
					// CollapsedWhenOverflowed. With spacing 4, a Default child of 40 and a
					// VisibleWhenOverflowed child of 30, extent is 44 and overflowedExtent is 44 +
					// 34 = 78.
					if (visibilityMode != QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowVisibilityMode.VisibleWhenOverflowed)
						extent += this.ItemSpacing + this.GetSizeExtent(childElement.DesiredSize);
					if (visibilityMode != QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowVisibilityMode.CollapsedWhenOverflowed)
						overflowedExtent += this.ItemSpacing + this.GetSizeExtent(childElement.DesiredSize);
				}
				// Ascent also counts NeverVisible children, since they are still measured.
				ascent = Math.Max(ascent, this.GetSizeAscent(childElement.DesiredSize));
			}
		}

		// Without a presenter, the normal-state extent is returned even when the parent is
		// overflowed.
		if (itemsPresenter is null)
			return this.CreateSize(extent, ascent);

		// The presenter gets the space left in the normal state, clamped at zero. With 300
		// available and the extent of 44 above, it gets 256.
		itemsPresenter.Measure(this.CreateSize(Math.Max(0, this.GetSizeExtent(availableSize) - extent), this.GetSizeAscent(availableSize)));

		var isOverflowed = (this.TemplatedParent as QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.IOverflowingBarItemsControl)?.IsOverflowed ?? false;
		if (isOverflowed) {
			extent = overflowedExtent;
			// When overflowed, the presenter is measured again against the overflowed total, so in
			// the example above it gets 300 - 78 = 222.
			itemsPresenter.Measure(this.CreateSize(Math.Max(0, this.GetSizeExtent(availableSize) - extent), this.GetSizeAscent(availableSize)));
		}
		extent += this.GetSizeExtent(itemsPresenter.DesiredSize);
		ascent = Math.Max(ascent, this.GetSizeAscent(itemsPresenter.DesiredSize));

		foreach (var childElement in this.Children) {
			// This runs over all children, including invisible ones and the presenter, whose
			// default mode leaves it enabled. The three flags take one value, so a hidden child
			// can neither take focus, be enabled nor receive pointer input.
			childElement.Focusable =
			childElement.IsEnabled =
			childElement.IsHitTestVisible = QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowingItemsControlInlinePanel.GetOverflowVisibilityMode(childElement) switch {
				QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowVisibilityMode.VisibleWhenOverflowed => isOverflowed,
				QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowVisibilityMode.CollapsedWhenOverflowed => !isOverflowed,
				QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowVisibilityMode.NeverVisible => false,
				_ => true,
			};
			// Opacity follows the hit-test flag, so hidden children stay in the tree and are only
			// transparent.
			childElement.Opacity = childElement.IsHitTestVisible ? 1 : 0;
		}

		return this.CreateSize(extent, ascent);
	}


	/// <summary>Gets or sets the orientation.</summary>
	public global::Avalonia.Layout.Orientation Orientation {
		get => this.GetValue<global::Avalonia.Layout.Orientation>(OrientationProperty);
		set => this.SetValue<global::Avalonia.Layout.Orientation>(OrientationProperty, value);
	}


    // Avalonia properties

	/// <summary>Sets the value of an <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowingItemsControlInlinePanel.OverflowVisibilityModeProperty" />.</summary>
	/// <param name="obj">The object instance.</param>
	/// <param name="value">The value to set.</param>
	public static void SetOverflowVisibilityMode(global::Avalonia.Visual obj, QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowVisibilityMode value) {
		obj.SetValue<QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowVisibilityMode>(OverflowVisibilityModeProperty, value);
	}


	/// <summary>Gets the value for an <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowingItemsControlInlinePanel.OverflowVisibilityModeProperty" />.</summary>
	/// <param name="obj">The object instance.</param>
	/// <returns>The property value.</returns>
	public static QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowVisibilityMode GetOverflowVisibilityMode(global::Avalonia.Visual obj) {
		return obj.GetValue<QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowVisibilityMode>(OverflowVisibilityModeProperty);
	}
}
