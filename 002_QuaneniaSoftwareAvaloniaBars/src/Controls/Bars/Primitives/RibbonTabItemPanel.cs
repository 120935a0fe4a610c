namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
    using System;
    using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Interactivity;
    using global::Avalonia.VisualTree;

    /// <summary>
    /// A panel that arranges the logical tabs in a <see cref="RibbonTabItem" /> control.
    /// </summary>
    [System.ComponentModel.ToolboxItem(false)]
    public class RibbonTabItemPanel : AnimatedPanelBase
    {
        /// <summary>
        /// Gets the associated <see cref="RibbonTabItem"/> instance.
        /// </summary>
        /// <value>The associated <see cref="RibbonTabItem"/> instance.</value>
        private RibbonTabItem? TabItem
            => this.TemplatedParent as RibbonTabItem;
        
        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for a <see cref="Panel"/> derived class.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        protected override Size ArrangeOverride(Size finalSize) {
            // Visible tabs are placed left to right at their desired widths, each at the full
            // height. Hidden tabs take no space.
            var thisExtent = 0d;
            foreach (var child in this.Children) {
                if (child.IsVisible) {
                    this.ArrangeChildWithAnimation(child, new Rect(thisExtent, 0, child.DesiredSize.Width, finalSize.Height), false);
                    thisExtent += child.DesiredSize.Width;
                }
            }

            // The summed width can exceed finalSize. It is handed to the presenter so it knows the
            // full scrollable extent.
            var scrollableOverflowPresenter = this.FindAncestorOfType<ScrollableOverflowPresenter>();
            if (scrollableOverflowPresenter != null)
                scrollableOverflowPresenter.ChildExtent = thisExtent;

            return finalSize;
        }

        /// <summary>
        /// Measures the size in layout required for child elements and determines a size.
        /// </summary>
        /// <param name="availableSize">The available size that this object can give to child elements. Infinity can be specified as a value to indicate that the object will size to whatever content is available.</param>
        /// <returns>The size that this object determines it needs during layout, based on its calculations of child object allocated sizes.</returns>
        protected override Size MeasureOverride(Size availableSize) {
            var size = default(Size);
            var nullable = this.TabItem?.IsOverflowButtonVisible;

            // At most two passes. A second pass runs only when the first pass changed the overflow
            // button's visibility, because that changes the width left for tabs.
            for (var i = 0; i < 2; i++) {
                // Variant sizing runs only after load. Before that the plain base measure is used.
                if (this.IsLoaded && this.TabItem is IVariantSizeItemContainer variantSizeItemContainer) {
                    size = variantSizeItemContainer.ApplyVariantSizing(availableSize);
                }
                else {
                    size = base.MeasureOverride(availableSize);
                }

                if (i != 0)
                    break;

                if (this.TabItem?.IsOverflowButtonVisible == nullable)
                    break;

                var overflowButton = this.TabItem?.OverflowButton;
                if (overflowButton == null)
                    break;

                overflowButton.Measure(new Size(double.PositiveInfinity, availableSize.Height));
                // The button was visible and is now hidden, so its width is freed, for example 300
                // + 24 = 324. Otherwise it just appeared and its width is taken away, for example
                // 300 - 24 = 276, clamped at 0.
                if (nullable == true)
                    availableSize = new Size(availableSize.Width + overflowButton.DesiredSize.Width, availableSize.Height);
                else
                    availableSize = new Size(Math.Max(0, availableSize.Width - overflowButton.DesiredSize.Width), availableSize.Height);
            }

            return size;
        }

        /// <summary>
        /// Performs operations when the element is defined and all properties are loaded in the object tree.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnLoaded(RoutedEventArgs e) {
            base.OnLoaded(e);
            // Re-measures once loaded so the variant sizing path, skipped before load, is applied.
            this.InvalidateMeasure();
        }
    }
}
