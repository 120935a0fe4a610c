using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using QuaneniaSoftware;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// A <see cref="Panel"/> that arranges <see cref="AvatarGroup"/> overflow items.
/// </summary>
public class AvatarGroupOverflowPanel : Panel, IOrientedElement
{
    /// <summary>
    /// Identifies the <see cref="Orientation"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<Orientation> OrientationProperty =
        AvaloniaProperty.Register<AvatarGroupOverflowPanel, Orientation>(nameof(Orientation));

    /// <summary>
    /// Gets the <see cref="AvatarGroup.ItemLength"/> representing the size of the avatars.
    /// </summary>
    /// <returns>The <see cref="AvatarGroup.ItemLength"/> value of the templated parent, or the default value if not found.</returns>
    private double ItemLength => this.TemplatedParent is AvatarGroup avatarGroup ? avatarGroup.ItemLength : AvatarGroup.ItemLengthProperty.GetDefaultValue(typeof(AvatarGroup));

    /// <summary>
    /// Gets the <see cref="AvatarGroup.OverlapPercentage"/>.
    /// </summary>
    /// <returns>The <see cref="AvatarGroup.OverlapPercentage"/> value of the templated parent, or the default value if not found.</returns>
    private double OverlapPercentage => this.TemplatedParent is AvatarGroup avatarGroup ? avatarGroup.OverlapPercentage : AvatarGroup.OverlapPercentageProperty.GetDefaultValue(typeof(AvatarGroup));

    /// <summary>
    /// Gets the <see cref="AvatarGroup"/> templated parent.
    /// </summary>
    /// <returns>The templated parent as an <see cref="AvatarGroup"/>, or null if not found.</returns>
    private AvatarGroup? AvatarGroup => this.TemplatedParent as AvatarGroup;

    /// <summary>
    /// Arranges the panel's children.
    /// </summary>
    protected override Size ArrangeOverride(Size finalSize)
    {
        var offsetPrimaryAxis = 0d;
        var secondaryAxis = this.GetSizeAscent(finalSize);

        var i = 0;
        foreach (var child in this.Children.Where(c => c.IsVisible))
        {
            var childSizeExtent = this.GetSizeExtent(child.DesiredSize);
            var childSizeAscent = this.GetSizeAscent(child.DesiredSize);

            if (i > 0)
            {
                // Each child after the first is pulled back by its own extent times
                // OverlapPercentage. This value is not clamped here. For example, 32 px avatars at
                // 0.25 start 24 px apart.
                offsetPrimaryAxis -= childSizeExtent * this.OverlapPercentage;
            }

            child.Arrange(this.CreateRect(
                offsetPrimaryAxis,
                (secondaryAxis - childSizeAscent) / 2,
                childSizeExtent,
                childSizeAscent));
            offsetPrimaryAxis += childSizeExtent;
            i++;
        }

        // The length is n*extent - (n-1)*extent*overlap. For example, three 32 px avatars at 0.25
        // give 96 - 16 = 80.
        return this.CreateSize(offsetPrimaryAxis, secondaryAxis);
    }

    /// <summary>
    /// Measures the size the panel would prefer to be.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        var sizePrimaryAxis = 0d;
        var sizeSecondaryAxis = 0d;

        var itemLength = this.ItemLength;
        // Children are measured against an ItemLength square, whatever availableSize is, so
        // overflow avatars match the inline size.
        var childSize = new Size(itemLength, itemLength);
        var availableSizeExtent = this.GetSizeExtent(availableSize);

        // The array index counts only visible children, matching the i used in ArrangeOverride.
        var visibleChildren = this.Children.Where(c => c.IsVisible).ToArray();
        for (var i = 0; i < visibleChildren.Length; i++)
        {
            var child = visibleChildren[i];

            child.Measure(childSize);

            var childSizeExtent = this.GetSizeExtent(child.DesiredSize);
            var childSizeAscent = this.GetSizeAscent(child.DesiredSize);

            sizePrimaryAxis += childSizeExtent;
            sizeSecondaryAxis = Math.Max(sizeSecondaryAxis, childSizeAscent);

            if (i > 0)
            {
                // This subtraction mirrors ArrangeOverride so the measured length equals the
                // arranged length.
                sizePrimaryAxis -= childSizeExtent * this.OverlapPercentage;
            }
        }

        return this.CreateSize(sizePrimaryAxis, sizeSecondaryAxis);
    }

    /// <summary>
    /// Gets or sets the orientation of the panel.
    /// </summary>
    public Orientation Orientation
    {
        get => GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }
}
