namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using System;

/// <summary>Represents a panel that hosts the items of an overflowing bar control and moves the items that do not fit into its overflow panel.</summary>
public class OverflowingItemsControlPanel : QuaneniaSoftware.UI.Avalonia.Controls.Primitives.OverflowingItemsControlPanelBase, QuaneniaSoftware.UI.Avalonia.Controls.Primitives.IOrientedElement {


	// Avalonia properties
	/// <summary>Identifies the <c>ItemSpacing</c> Avalonia property.</summary>
	public static readonly global::Avalonia.StyledProperty<double> ItemSpacingProperty = global::Avalonia.AvaloniaProperty.Register<QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowingItemsControlPanel, double>(nameof(ItemSpacing), 0);
	/// <summary>Identifies the <c>Orientation</c> Avalonia property.</summary>
	public static readonly global::Avalonia.StyledProperty<global::Avalonia.Layout.Orientation> OrientationProperty = global::Avalonia.AvaloniaProperty.Register<QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.OverflowingItemsControlPanel, global::Avalonia.Layout.Orientation>(nameof(Orientation), global::Avalonia.Layout.Orientation.Horizontal);


	/// <summary>Invalidates upward to the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Primitives.OverflowingItemsControlPanelBase" />.</summary>
	internal static void InvalidateMeasureForChildControlWhenOverflowed(global::Avalonia.Visual element) {
		if (element is null)
			return;

		// Acts only when the element is a direct child of an overflow panel whose templated parent
		// is an overflowing bar items control. The host panel is then remeasured, so a size change
		// in that item can move items between the host and the overflow.
		var itemsControl = (global::Avalonia.VisualTree.VisualExtensions.GetVisualParent(element) as OverflowingItemsControlOverflowPanel)?.TemplatedParent as IOverflowingBarItemsControl;
		if (itemsControl is null)
			return;

		if (itemsControl.ItemsHostPanel is OverflowingItemsControlPanel panel)
			panel.InvalidateMeasureForVisualAncestorPath<global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.IOverflowingBarItemsControl>(true);
	}


	/// <summary>Gets the items control.</summary>
	private IOverflowingBarItemsControl OverflowingBarItemsControl => this.ItemsControl as IOverflowingBarItemsControl;


	/// <summary>Copies the orientation and item spacing of the items control to this panel and its overflow panel.</summary>
	private void BeforeRender() {
		var itemsControl = this.OverflowingBarItemsControl;

		// Without an items control the panel falls back to Horizontal and zero spacing.
		this.Orientation = itemsControl?.Orientation ?? global::Avalonia.Layout.Orientation.Horizontal;
		this.ItemSpacing = itemsControl?.ItemSpacing ?? 0;

		var overflowPanel = (itemsControl as QuaneniaSoftware.UI.Avalonia.Controls.Primitives.IOverflowingItemsControl)?.OverflowPanel as OverflowingItemsControlOverflowPanel;
		if (overflowPanel is not null) {
			// The overflow panel uses the same spacing as the host.
			overflowPanel.ItemSpacing = this.ItemSpacing;
		}
	}


	/// <summary>Applies a variant size to a child before it is measured.</summary>
	/// <param name="childElement">The child element.</param>
	protected virtual void ApplyVariantSize(global::Avalonia.Controls.Control childElement) {
	}


	/// <inheritdoc />
	protected override global::Avalonia.Size ArrangeOverride(global::Avalonia.Size finalSize) {
		var offset = 0.0;
		var visibleIndex = 0;
		foreach (var childElement in this.Children) {
			if (childElement.IsVisible) {
				if (visibleIndex++ > 0) {
					offset += this.ItemSpacing;
				}
				childElement.Arrange(this.CreateRect(offset, 0, this.GetSizeExtent(childElement.DesiredSize), this.GetSizeAscent(finalSize)));
				offset += this.GetSizeExtent(childElement.DesiredSize);
			}
		}
		return finalSize;
	}


	/// <summary>Retrieves the next control in the specified direction.</summary>
	/// <param name="direction">The direction to get the next control.</param>
	/// <param name="from">The starting control from which to search, if any.</param>
	/// <param name="wrap">Whether to wrap around to the first control after searching the last control.</param>
	/// <returns>
	/// The control.
	/// If no next control is found, then <see langword="null" /> is returned.
	/// </returns>
	protected override global::Avalonia.Input.IInputElement GetControl(global::Avalonia.Input.NavigationDirection direction, global::Avalonia.Input.IInputElement from, bool wrap) {
		return QuaneniaSoftware.UI.Input.NavigableContainerExtensions.GetControlInDirectionForOrientedPanel(this, direction, from, wrap, null);
	}


	/// <summary>Gets or sets the distance between the items.</summary>
	public double ItemSpacing {
		get => this.GetValue<double>(ItemSpacingProperty);
		set => this.SetValue<double>(ItemSpacingProperty, value);
	}


	/// <inheritdoc />
	protected override global::Avalonia.Size MeasureOverride(global::Avalonia.Size availableSize) {
		// Orientation and spacing must be copied before any child is measured.
		this.BeforeRender();

		var maxExtent = this.GetSizeExtent(availableSize);
		var extent = 0.0;
		var ascent = 0.0;

		var hasCollapsedItems = false;
		var hasOverflowed = false;

		var orientation = this.Orientation;
		var isVertical = orientation == global::Avalonia.Layout.Orientation.Vertical;
		var itemsControl = this.OverflowingBarItemsControl;
		var ownerPanel = (itemsControl as QuaneniaSoftware.UI.Avalonia.Controls.Primitives.IOverflowingItemsControl)?.OverflowPanel;

		// Every container is realized so that each item can be placed either here or in the
		// overflow panel.
		this.RealizeAllContainers();
		// Without an items control or an overflow panel, no child is placed and the size is zero.
		if (itemsControl is not null && ownerPanel is not null) {
			var hostItemIndex = 0;
			var overflowItemIndex = 0;
			var isPreviousCollapsed = false;
			global::Avalonia.Controls.Control lastMeasuredChild = null;
			var containers = this.GetRealizedContainers();
			if (containers is not null) {
				foreach (var childElement in containers) {
					this.ApplyVariantSize(childElement);
					BarControlService.SetItemLayoutOrientation(childElement, orientation);

					// Once one item overflows, all later items follow it, keeping their order. In
					// vertical orientation, items without vertical layout support always go to the
					// overflow.
					var isCollapsed =
						hasOverflowed ||
						(isVertical && !BarControlService.GetIsVerticalLayoutOrientationSupported(childElement));

					childElement.Measure(this.CreateSize(double.PositiveInfinity, this.GetSizeAscent(availableSize)));
					var childExtent = this.GetSizeExtent(childElement.DesiredSize);
					// A separator right after an overflowed item overflows too.
					if (isPreviousCollapsed && childElement is global::Avalonia.Controls.Separator)
						isCollapsed = true;
					if (!isCollapsed) {
						var isSeparator = childElement is global::Avalonia.Controls.Separator;
						// Spacing counts only once a host item exists. With maxExtent 100, extent
						// 80, spacing 4 and a child of 20, 104 exceeds 100 and overflow starts.
						if (extent + (hostItemIndex > 0 ? this.ItemSpacing : 0) + childExtent > maxExtent) {
							hasOverflowed = true;
							isCollapsed = true;
							// Treating the overflowing item as a separator means a separator left
							// last in the host gets shrunk below.
							isSeparator = true;
						}
						// A host separator followed by another separator, or by the start of
						// overflow, is shrunk to zero extent and its extent is taken back.
						if (isSeparator && lastMeasuredChild is global::Avalonia.Controls.Separator) {
							extent = Math.Max(0, extent - this.GetSizeExtent(lastMeasuredChild.DesiredSize));
							lastMeasuredChild.Measure(this.CreateSize(0, this.GetSizeAscent(availableSize)));
						}
					}

					hasCollapsedItems |= isCollapsed;

					if (!isCollapsed) {
						this.MoveChildToThisPanel(hostItemIndex++, childElement);
						// hostItemIndex is already incremented here, so spacing is added only from
						// the second host item on.
						if (hostItemIndex > 1) {
							extent += this.ItemSpacing;
						}
						extent += childExtent;
						ascent = Math.Max(ascent, this.GetSizeAscent(childElement.DesiredSize));

						lastMeasuredChild = childElement;
					} else {
						// Overflowed items keep their relative order through their own index.
						this.MoveChildToOverflowPanel(overflowItemIndex++, childElement);

						// If we were in vertical orientation, reset item to horizontal and re-measure
						if (orientation != global::Avalonia.Layout.Orientation.Horizontal) {
							BarControlService.SetItemLayoutOrientation(childElement, global::Avalonia.Layout.Orientation.Horizontal);
							childElement.Measure(this.CreateSize(double.PositiveInfinity, this.GetSizeAscent(availableSize)));
						}
					}
					isPreviousCollapsed = isCollapsed;
				}
			}

			var baseItemsControl = this.ItemsControl;
			// The overflowed item count is stored on the items control on every measure, zero
			// included.
			if (baseItemsControl is not null)
				QuaneniaSoftware.UI.Avalonia.Controls.Primitives.OverflowingItemsControlPanelBase.SetOverflowedItemCount(baseItemsControl, overflowItemIndex);

			// One more ItemSpacing is reserved whenever any item overflowed.
			if (hasCollapsedItems) {
				extent += this.ItemSpacing;
			}
		}
		return this.CreateSize(extent, ascent);
	}


	/// <summary>Gets or sets the orientation.</summary>
	public global::Avalonia.Layout.Orientation Orientation {
		get => this.GetValue<global::Avalonia.Layout.Orientation>(OrientationProperty);
		// Set only from BeforeRender, which copies it from the items control.
		private set => this.SetValue<global::Avalonia.Layout.Orientation>(OrientationProperty, value);
	}
}
