using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using QuaneniaSoftware;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// A <see cref="Panel"/> that arranges <see cref="AvatarGroup"/> inline items.
/// </summary>
public class AvatarGroupInlinePanel : Panel, IOrientedElement
{
    /// <summary>
    /// Identifies the <see cref="Orientation"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<Orientation> OrientationProperty =
        AvaloniaProperty.Register<AvatarGroupInlinePanel, Orientation>(nameof(Orientation));

    /// <summary>
    /// Arranges the panel's children.
    /// </summary>
    protected override Size ArrangeOverride(Size finalSize)
    {
        var offsetPrimaryAxis = 0d;
        // The secondary size comes from finalSize, not from the children, so shorter children are
        // centered in it. For example, a 40 px panel with a 32 px child gives an offset of 4.
        var secondaryAxis = this.GetSizeAscent(finalSize);

        foreach (var child in this.Children.Where(c => c.IsVisible))
        {
            var childSizeExtent = this.GetSizeExtent(child.DesiredSize);
            var childSizeAscent = this.GetSizeAscent(child.DesiredSize);
            child.Arrange(this.CreateRect(
                offsetPrimaryAxis,
                (secondaryAxis - childSizeAscent) / 2,
                childSizeExtent,
                childSizeAscent));
            // Children sit end to end with no overlap, unlike the overflow panel.
            offsetPrimaryAxis += childSizeExtent;
        }

        return this.CreateSize(offsetPrimaryAxis, secondaryAxis);
    }

    /// <summary>
    /// Measures the size the panel would prefer to be.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        var sizePrimaryAxis = 0d;
        var sizeSecondaryAxis = 0d;

        foreach (var child in this.Children.Where(c => c.IsVisible))
        {
            // Each child gets the full available size rather than the space left over, so the sum
            // can exceed availableSize.
            child.Measure(availableSize);

            var childSizeExtent = this.GetSizeExtent(child.DesiredSize);
            var childSizeAscent = this.GetSizeAscent(child.DesiredSize);

            sizePrimaryAxis += childSizeExtent;
            // The panel is as thick as its thickest visible child.
            sizeSecondaryAxis = Math.Max(sizeSecondaryAxis, childSizeAscent);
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
