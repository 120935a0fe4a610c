using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.VisualTree;
using QuaneniaSoftware;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Identifies the primary panel used by <see cref="AvatarGroup"/>.
/// </summary>
public class AvatarGroupPanel : OverflowingItemsControlPanelBase, IOrientedElement
{
    /// <summary>
    /// Gets a list visible realized containers.
    /// </summary>
    private IList<Control> RealizedContainers
    {
        // A null result becomes an empty list. The copy to an array gives MeasureOverride a fixed
        // list while it moves containers between panels.
        get => this.GetRealizedContainers()?.Where(c => c.IsVisible).ToArray() ?? Array.Empty<Control>();
    }

    /// <summary>
    /// Gets the <see cref="AvatarGroup.ItemLength"/> representing the size of the avatars.
    /// </summary>
    /// <returns>The <see cref="AvatarGroup.ItemLength"/> value of the <see cref="ItemsPresenter.ItemsControl"/>, or the default value if not found.</returns>
    private double ItemLength => this.AvatarGroup is AvatarGroup avatarGroup ? avatarGroup.ItemLength : AvatarGroup.ItemLengthProperty.GetDefaultValue(typeof(AvatarGroup));

    /// <summary>
    /// Gets the <see cref="AvatarGroup.MaxInlineCount"/>.
    /// </summary>
    /// <returns>The <see cref="AvatarGroup.MaxInlineCount"/> value of the <see cref="ItemsPresenter.ItemsControl"/>, or the default value if not found.</returns>
    private int MaxInlineCount => this.AvatarGroup is AvatarGroup avatarGroup ? avatarGroup.MaxInlineCount : AvatarGroup.MaxInlineCountProperty.GetDefaultValue(typeof(AvatarGroup));

    /// <summary>
    /// Gets the <see cref="AvatarGroup.OverlapPercentage"/>.
    /// </summary>
    /// <returns>The <see cref="AvatarGroup.OverlapPercentage"/> value of the <see cref="ItemsPresenter.ItemsControl"/>, or the default value if not found.</returns>
    private double OverlapPercentage
    {
        // Only the upper end is capped. At 1 every avatar lands on the same offset, and higher
        // values would step backwards.
        get => Math.Min(1d, this.AvatarGroup is AvatarGroup avatarGroup ? avatarGroup.OverlapPercentage : AvatarGroup.OverlapPercentageProperty.GetDefaultValue(typeof(AvatarGroup)));
    }

    /// <summary>
    /// Gets the <see cref="AvatarGroup"/> <see cref="ItemsPresenter.ItemsControl"/>.
    /// </summary>
    /// <returns>The <see cref="ItemsPresenter.ItemsControl"/> as an <see cref="AvatarGroup"/>, or null if not found.</returns>
    private AvatarGroup? AvatarGroup => this.ItemsControl as AvatarGroup;

    /// <summary>
    /// Arranges the panel's children.
    /// </summary>
    protected override Size ArrangeOverride(Size finalSize)
    {
        var offsetPrimaryAxis = 0d;
        var secondaryAxis = this.GetSizeAscent(finalSize);

        var itemLength = this.ItemLength;

        var i = 0;
        foreach (var child in this.Children.Where(c => c.IsVisible))
        {
            if (i > 0)
            {
                // Each step is itemLength * (1 - overlap). For example, 32 px at 0.25 gives 24 px.
                offsetPrimaryAxis -= itemLength * this.OverlapPercentage;
            }

            // Every child is placed as an ItemLength square, whatever its DesiredSize is.
            child.Arrange(this.CreateRect(
                offsetPrimaryAxis,
                (secondaryAxis - itemLength) / 2,
                itemLength,
                itemLength));

            offsetPrimaryAxis += itemLength;
            i++;
        }

        return this.CreateSize(offsetPrimaryAxis, secondaryAxis);
    }

    /// <summary>
    /// Gets the control that should be selected when pressing an arrow key.
    /// </summary>
    /// <param name="direction">The direction of the navigation.</param>
    /// <param name="from">The control that is currently selected.</param>
    /// <param name="wrap">Whether selection should wrap at the ends of the items collection.</param>
    /// <returns>The control that should be selected.</returns>
    protected override IInputElement? GetControl(NavigationDirection direction, IInputElement? from, bool wrap)
    {
        var itemCount = this.Children.Count;
        var fromContainer = from as Control;

        // Without a current container, only First can yield a target.
        if (itemCount == 0 || (fromContainer is null && direction != NavigationDirection.First))
            return null;

        var horizontal = this.Orientation == Orientation.Horizontal;
        // This is -1 when there is no current container, and it is capped at the last index.
        var fromIndex = Math.Min(itemCount - 1, fromContainer is not null ? this.IndexFromContainer(fromContainer) : -1);
        var index = fromIndex;

        switch (direction)
        {
            case NavigationDirection.First:
                index = 0;
                break;
            case NavigationDirection.Last:
                index = itemCount - 1;
                break;
            case NavigationDirection.Next:
                index++;
                break;
            case NavigationDirection.Previous:
                index--;
                break;
            // Up and Down move only in a vertical layout, and Left and Right only in a horizontal
            // one. A key on the other axis leaves the index unchanged.
            case NavigationDirection.Up:
                if (!horizontal)
                    index--;
                break;
            case NavigationDirection.Down:
                if (!horizontal)
                    index++;
                break;
            case NavigationDirection.Left:
                if (horizontal)
                    index--;
                break;
            case NavigationDirection.Right:
                if (horizontal)
                    index++;
                break;
            default:
                return null;
        }

        // An unchanged index returns the current element without scrolling.
        if (index == fromIndex)
            return from;

        if (wrap)
        {
            // Wrapping jumps to the opposite end. For example, with 5 items, Next from index 4
            // gives 0.
            if (index < 0)
                index = itemCount - 1;
            else if (index >= itemCount)
                index = 0;
        }

        return this.ScrollIntoView(index);
    }

    /// <summary>
    /// Measures the size the panel would prefer to be.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        var sizePrimaryAxis = 0d;
        var sizeSecondaryAxis = 0d;

        var itemLength = this.ItemLength;
        var childSize = new Size(itemLength, itemLength);
        var overflowingWidth = itemLength * this.OverlapPercentage;
        var availableSizeExtent = this.GetSizeExtent(availableSize);
        // This runs before RealizedContainers is read below, so the inline/overflow split sees the
        // containers it produces.
        this.RealizeAllContainers();
        var isOverflowSupported = this.IsOverflowSupported;
        // If one avatar doesn't fit, every item overflows from the start.
        var isOverflowing = isOverflowSupported && itemLength > availableSizeExtent;

        // If the max inline count is 0, that means we want to display all inline
        var maxInlineCount = this.MaxInlineCount;

        var inlineCount = 0;
        var overflowCount = 0;

        var realizedContainers = this.RealizedContainers;
        foreach (var child in realizedContainers)
        {
            child.Measure(childSize);

            if (!isOverflowing)
            {
                // The count limit applies even when overflow is not supported. Only the width
                // check depends on support.
                var countExceedsMax = maxInlineCount > 0 && (inlineCount >= maxInlineCount);
                // This is the length after adding this avatar with overlap. For example, at 32 px
                // and 0.25 (overlap 8), two inline avatars measure 56, and a third makes 56 - 8 +
                // 32 = 80.
                var widthExceedsAvailable = (sizePrimaryAxis - ((inlineCount > 0) ? overflowingWidth : 0d)) + itemLength > availableSizeExtent;
                isOverflowing = countExceedsMax || (isOverflowSupported && widthExceedsAvailable);

                // Special Calc: If we're overflowing, but the additional "+x" hides at least 2 more avatars, remove one to show it
                if (isOverflowSupported && !isOverflowing)
                {
                    // This also checks room for one more overlapped slot after this avatar, e.g.
                    // 80 - 8 + 32 = 104.
                    if ((sizePrimaryAxis - ((inlineCount > 0) ? overflowingWidth : 0d)) + itemLength - overflowingWidth + itemLength > availableSizeExtent)
                    {
                        // Until overflow starts, every earlier child went inline, so inlineCount
                        // is this child's index. The last child may take the slot because nothing
                        // would follow it.
                        if (inlineCount < realizedContainers.Count - 1)
                        {
                            isOverflowing = true;
                        }
                    }
                }

                if (!isOverflowing)
                {
                    // Once isOverflowing is true it never resets, so all later items go to the
                    // overflow panel in their original order.
                    this.MoveChildToThisPanel(inlineCount++, child);

                    // The first avatar adds its full length, and each later one adds itemLength
                    // minus the overlap.
                    sizePrimaryAxis += ((inlineCount > 1) ? -overflowingWidth : 0d) + itemLength;
                    sizeSecondaryAxis = Math.Max(sizeSecondaryAxis, itemLength);
                }
            }

            if (isOverflowing)
            {
                this.MoveChildToOverflowPanel(overflowCount++, child);
            }
        }

        if (this.IsOverflowSupported && (isOverflowing && sizePrimaryAxis > 0d))
        {
            // When anything overflowed, one more overlap is trimmed, floored at 0. For example,
            // three inline avatars at 80 become 72.
            sizePrimaryAxis = Math.Max(0d, sizePrimaryAxis - overflowingWidth);
        }

        // Store the number of overflowing items
        var itemsControl = this.ItemsControl;
        // The count is stored on the items control and skipped when there is none.
        if (itemsControl is not null) OverflowingItemsControlPanelBase.SetOverflowedItemCount(itemsControl, overflowCount);

        return this.CreateSize(sizePrimaryAxis, sizeSecondaryAxis);
    }

    /// <summary>
    /// Gets the orientation of the panel.
    /// </summary>
    public Orientation Orientation => this.AvatarGroup?.Orientation ?? Orientation.Horizontal;
}
