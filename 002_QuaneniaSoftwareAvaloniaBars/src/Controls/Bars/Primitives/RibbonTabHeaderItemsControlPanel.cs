namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
    using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Layout;
    using global::Avalonia.VisualTree;

    /// <summary>
    /// A panel that arranges the children for a <see cref="RibbonTabHeaderItemsControl"/> control.
    /// </summary>
    [System.ComponentModel.ToolboxItem(false)]
    public class RibbonTabHeaderItemsControlPanel : Panel, IOrientedElement
    {
        /// <summary>
        /// Gets an orientation for orientated child element.
        /// </summary>
        /// <value>An orientation for orientated child element.</value>
        Orientation IOrientedElement.Orientation => Orientation.Horizontal;

        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for a <see cref="Panel"/> derived class.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        protected override Size ArrangeOverride(Size finalSize) {
            // Visible children are laid left to right at their measured widths. The running total
            // becomes the content width reported to an enclosing overflow presenter.
            var thisExtent = 0d;
            foreach (var child in this.Children) {
                if (child.IsVisible) {
                    var childSize = child.DesiredSize;
                    // The slot is at least as tall as the child's desired height, so a header
                    // taller than the row keeps its full height.
                    child.Arrange(new Rect(thisExtent, 0, childSize.Width, Math.Max(finalSize.Height, childSize.Height)));
                    thisExtent += childSize.Width;
                }
            }

            // ChildExtent receives the summed arranged width. This can be larger than
            // finalSize.Width when the headers could not be shrunk enough.
            var scrollableOverflowPresenter = this.FindAncestorOfType<ScrollableOverflowPresenter>();
            if (scrollableOverflowPresenter != null)
                scrollableOverflowPresenter.ChildExtent = thisExtent;
            
            var ribbonTabHeaderItemsControl = this.RibbonTabHeaderItemsControl;
            // This runs only after every visible child has been arranged in this pass.
            ribbonTabHeaderItemsControl?.ArrangeSelectionElement(false);

            return finalSize;
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child elements and determines a size for a <see cref="Panel"/> derived class.
        /// </summary>
        /// <param name="availableSize">The available size that this object can give to child elements. Infinity can be specified as a value to indicate that the object will size to whatever content is available.</param>
        /// <returns>The size that this element determines it needs during layout, based on its calculations of child element sizes.</returns>
        protected override Size MeasureOverride(Size availableSize) {
            var measuredWidth = 0d;
            var measuredHeight = 0d;
            var overflowItemsAlwaysVisibleExtent = 0d;
            // Children are first measured with unlimited width so each reports its natural width.
            // Shrinking is attempted later, and only if that total does not fit.
            var childAvailableSize = new Size(double.PositiveInfinity, availableSize.Height);
            var calculationInfoList = new CalculationInfoList();

            foreach (var child in this.Children) {
                if (!child.IsVisible)
                    continue;

                // Tab headers are measured inside CalculationInfo at maximum padding and may later
                // be shrunk. Any other child is a fixed-width item that is never shrunk.
                if (child is RibbonTabHeader ribbonTabHeader) {
                    calculationInfoList.Add(new CalculationInfo(ribbonTabHeader, childAvailableSize));
                }
                else {
                    child.Measure(childAvailableSize);
                    overflowItemsAlwaysVisibleExtent += child.DesiredSize.Width;
                }

                measuredWidth += child.DesiredSize.Width;
                measuredHeight = Math.Max(measuredHeight, child.DesiredSize.Height);
            }

            // Example: available 300, fixed items 50, headers 400. The tabs are then fitted into
            // 250.
            if (!double.IsPositiveInfinity(availableSize.Width) && measuredWidth > availableSize.Width) {
                var tabsAvailableWidth = Math.Max(0, availableSize.Width - overflowItemsAlwaysVisibleExtent);
                // When TryMeasure returns false, measuredWidth keeps the natural total. This
                // happens when there are no headers or they already fit at their actual widths.
                if (calculationInfoList.TryMeasure(new Size(tabsAvailableWidth, availableSize.Height), out var extraWidth))
                    measuredWidth = overflowItemsAlwaysVisibleExtent + extraWidth;
            }

            // Only the width taken by the tab headers is passed on; fixed items are excluded.
            UpdateTabHeaders(calculationInfoList, measuredWidth - overflowItemsAlwaysVisibleExtent);

            return new Size(measuredWidth, measuredHeight);
        }

        /// <summary>
        /// Updates the separator opacity and content truncation state of the tab headers.
        /// </summary>
        /// <param name="calculationInfoList">The calculation information for the tab headers.</param>
        /// <param name="widthRemaining">The width used by the tab headers.</param>
        private static void UpdateTabHeaders(CalculationInfoList calculationInfoList, double widthRemaining) {
            // Every header gets the same separator opacity, derived from how far the whole set was
            // squeezed.
            var separatorOpacity = calculationInfoList.GetComparabilityFraction(widthRemaining);
            foreach (var calculationInfo in calculationInfoList) {
                calculationInfo.TabHeader.SeparatorOpacity = separatorOpacity;
                // A header counts as truncated when it was measured narrower than DesiredWidth,
                // its width at minimum padding.
                calculationInfo.TabHeader.IsContentTruncated = calculationInfo.TabHeader.DesiredSize.Width < calculationInfo.DesiredWidth;
            }
        }

        /// <summary>
        /// Gets the associated <see cref="RibbonTabHeaderItemsControl"/>.
        /// </summary>
        /// <value>The associated <see cref="RibbonTabHeaderItemsControl"/>.</value>
        private RibbonTabHeaderItemsControl? RibbonTabHeaderItemsControl
            => this.TemplatedParent as RibbonTabHeaderItemsControl;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
        private class CalculationInfoList : List<CalculationInfo> {

            /// <summary>
            /// Returns the comparability fraction for the specified amount of width remaining.
            /// </summary>
            /// <param name="widthRemaining">The amount of width remaining for which a comparability fraction is being retrieved.</param>
            /// <returns>The comparability  fraction for the specified amount of width remaining.</returns>
            public double GetComparabilityFraction(double widthRemaining) {
                // Returns 0 while the headers get at least their total actual width, and rises
                // linearly to 1 at their total minimum width. Example: actual 400, minimum 200,
                // remaining 300 gives 0.5.
                var result = 0d;
                widthRemaining = Math.Max(0, widthRemaining);
                var exactWidthThreshold = this.TotalMinimumWidth;
                var minimumWidthThreshold = this.TotalActualWidth;
                // The second test keeps the divisor positive, so equal totals never divide by
                // zero.
                if (widthRemaining < minimumWidthThreshold && minimumWidthThreshold > exactWidthThreshold)
                    result = Math.Max(0, Math.Min(1, (minimumWidthThreshold - widthRemaining) / (minimumWidthThreshold - exactWidthThreshold)));
                return result;
            }

            /// <summary>
            /// Attempts to measure for the specified amount of space to fit the tabs.
            /// </summary>
            /// <param name="availableSpace">The amount of space available to fit the tabs.</param>
            /// <param name="measuredExtent">Returns the extent of the measured tabs.</param>
            /// <returns>Whether the tabs were measured.</returns>
            public bool TryMeasure(Size availableSpace, out double measuredExtent) {
                // There are three outcomes. It returns false when there are no headers or they fit
                // at actual width. Only padding is reduced when they fit at desired width.
                // Otherwise header widths are reduced.
                measuredExtent = 0;
                if (this.Count <= 0)
                    return false;

                // widthRemaining is the amount by which the headers overshoot the available width.
                var widthRemaining = this.TotalDesiredWidth - availableSpace.Width;
                if (widthRemaining <= 0) {
                    widthRemaining = this.TotalActualWidth - availableSpace.Width;
                    if (widthRemaining <= 0)
                        return false;

                    // The overshoot is spread evenly and rounded up per header. The Math.Min cap
                    // stops the total reduction from exceeding the overshoot. Example: overshoot
                    // 10 over 3 headers gives reductions of 4, 4 and 2.
                    var comparabilityValue = Math.Ceiling(widthRemaining / this.Count);
                    foreach (var t in this) {
                        var tabHeaderWidthReduction = Math.Min(widthRemaining, comparabilityValue);
                        widthRemaining = Math.Max(0, widthRemaining - tabHeaderWidthReduction);
                        var width = Math.Max(0, t.ActualWidth - tabHeaderWidthReduction);
                        // Padding shrinks by half the reduction, matching the two-sided padding
                        // that DesiredWidth subtracts.
                        var paddingExtent = Math.Max(0, t.MaxPaddingExtent - tabHeaderWidthReduction / 2);
                        var measuredSize = t.TabHeader.MeasureWithHorizontalPadding(new Size(width, availableSpace.Height), paddingExtent);
                        measuredExtent += measuredSize.Width;
                    }

                    return true;
                }

                // This loop repeatedly trims the widest header, never below its MinimumWidth. It
                // trims no more than the gap to the next widest, and at least 1 when they are
                // equal, so widths converge from the top.
                if (this.Count > 1) {
                    var calculationInfoSorter = new CalculationInfoComparer();
                    while (widthRemaining > 0) {
                        this.Sort(calculationInfoSorter);
                        // The loop stops as soon as the widest header is at its minimum, even if
                        // overshoot remains. The headers then overflow.
                        if (this[0].ComputedWidth <= this[0].MinimumWidth)
                            break;

                        // Example: widths 120 and 100, minimums 60, overshoot 50. The first step
                        // removes 20; after that, the equal headers lose 1 each step until 50 is
                        // used.
                        var usableWidthRemaining = Math.Min(Math.Min(widthRemaining, this[0].ComputedWidth - this[0].MinimumWidth), Math.Max(1, this[0].ComputedWidth - this[1].ComputedWidth));
                        this[0].ComputedWidth -= usableWidthRemaining;
                        widthRemaining -= usableWidthRemaining;
                    }

                    foreach (var t in this) {
                        var measuredSize = t.TabHeader.MeasureWithHorizontalPadding(new Size(t.ComputedWidth, availableSpace.Height), t.MinPaddingExtent);
                        measuredExtent += measuredSize.Width;
                    }
                }
                else {
                    // A single header gets the whole tab width, but never less than its MinWidth.
                    // The result can therefore exceed the available width.
                    var width = Math.Max(availableSpace.Width, this[0].TabHeader.MinWidth);
                    var measuredSize = this[0].TabHeader.MeasureWithHorizontalPadding(new Size(width, availableSpace.Height), this[0].MinPaddingExtent);
                    measuredExtent += measuredSize.Width;
                }

                return true;
            }

            /// <summary>
            /// Gets the sum of <see cref="CalculationInfo.ActualWidth"/> for all instances.
            /// </summary>
            /// <value>The sum of <see cref="CalculationInfo.ActualWidth"/> for all instances.</value>
            public double TotalActualWidth
                => this.Sum(t => t.ActualWidth);

            /// <summary>
            /// Gets the sum of <see cref="CalculationInfo.DesiredWidth"/> for all instances.
            /// </summary>
            /// <value>The sum of <see cref="CalculationInfo.DesiredWidth"/> for all instances.</value>
            public double TotalDesiredWidth
                => this.Sum(t => t.DesiredWidth);

            /// <summary>
            /// Gets the sum of <see cref="CalculationInfo.MinimumWidth"/> for all instances.
            /// </summary>
            /// <value>The sum of <see cref="CalculationInfo.MinimumWidth"/> for all instances.</value>
            public double TotalMinimumWidth
                => this.Sum(t => t.MinimumWidth);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
        private class CalculationInfo {

            /// <summary>
            /// Initializes a new instance of the <see cref="CalculationInfo"/> class.
            /// </summary>
            /// <param name="tabHeader">The <see cref="RibbonTabHeader" />.</param>
            /// <param name="availableSize">The available size.</param>
            /// <exception cref="ArgumentNullException">Thrown when <paramref name="tabHeader"/> is <c>null</c>.</exception>
            public CalculationInfo(RibbonTabHeader tabHeader, Size availableSize) {
                // The constructor measures the header at maximum padding as a side effect. Later
                // measurements in TryMeasure replace that result.
                this.TabHeader = tabHeader ?? throw new ArgumentNullException(nameof(tabHeader));

                tabHeader.MeasureWithHorizontalPadding(availableSize, this.MaxPaddingExtent);
                this.ActualWidth = tabHeader.DesiredSize.Width;

                var paddingWidth = Math.Max(0, this.MaxPaddingExtent - this.MinPaddingExtent);
                
                // DesiredWidth removes the extra padding from both sides, floored at MinWidth.
                // Example: actual 100, max padding 7, min padding 4 gives 94.
                this.DesiredWidth = Math.Max(tabHeader.MinWidth, this.ActualWidth - 2 * paddingWidth);
                this.ComputedWidth = this.DesiredWidth;
                this.MinimumWidth = tabHeader.MinWidth;
            }

            /// <summary>
            /// The padding extent to use when at the maximum size.
            /// </summary>
            /// <value>The padding extent to use when at the maximum size.</value>
            public double MaxPaddingExtent => Math.Max(this.MinPaddingExtent + 3, this.TabHeader.MaxPaddingExtent);

            /// <summary>
            /// The padding extent to use when at the minimum size (before text is removed).
            /// </summary>
            /// <value>The padding extent to use when at the minimum size (before text is removed).</value>
            public double MinPaddingExtent => Math.Max(4, this.TabHeader.MinPaddingExtent);

            /// <summary>
            /// Returns the actual width used in the constraint threshold during available width calculations.
            /// </summary>
            /// <value>The actual width used in the constraint threshold during available width calculations.</value>
            public double ActualWidth { get; private set; }

            /// <summary>
            /// The desired width that should be used in available width calculations.
            /// </summary>
            /// <value>The desired width that should be used in available width calculations.</value>
            public double DesiredWidth { get; private set; }

            /// <summary>
            /// The computed width that should be used in available width calculations.
            /// </summary>
            /// <value>The computed width that should be used in available width calculations.</value>
            public double ComputedWidth { get; set; }

            /// <summary>
            /// Returns the minimum width that should be used in available width calculations.
            /// </summary>
            /// <value>The minimum width that should be used in available width calculations.</value>
            public double MinimumWidth { get; private set; }

            /// <summary>
            /// Returns the <see cref="RibbonTabHeader"/>.
            /// </summary>
            /// <value>The <see cref="RibbonTabHeader"/>.</value>
            public RibbonTabHeader TabHeader { get; private set; } = null!;
        }

        private class CalculationInfoComparer : IComparer<CalculationInfo> {
            public int Compare(CalculationInfo? x, CalculationInfo? y) {
                if (x == null)
                    return y != null ? 1 : -1;

                // Orders by ComputedWidth descending, so after sorting the widest header is at
                // index 0.
                return y == null ? 0 : -1 * x.ComputedWidth.CompareTo(y.ComputedWidth);
            }
        }
    }
}
