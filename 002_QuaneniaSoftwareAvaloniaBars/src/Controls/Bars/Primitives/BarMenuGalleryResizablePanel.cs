#pragma warning disable 1591

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
  using System;
  using System.ComponentModel;
  using System.Linq;
  using QuaneniaSoftware.UI.Avalonia;
  using QuaneniaSoftware.UI.Avalonia.Themes;
  using global::Avalonia;
  using global::Avalonia.Controls;
  using global::Avalonia.Controls.Metadata;
  using global::Avalonia.Input;
  using global::Avalonia.Layout;
  using global::Avalonia.Media;

  /// <summary>
  /// Represents a special panel for a <see cref="BarMenuGallery"/>.
  /// </summary>
  [ToolboxItem(false)]
  public class BarMenuGalleryResizablePanel : Panel
  {
    // Members
    private double minimumMeasureWidth;
    /// <summary>
    /// Arranges the content of the <see cref="Panel"/> element.
    /// </summary>
    /// <param name="finalSize">The final area within the <see cref="Panel"/> element to arrange its content.</param>
    /// <returns>
    /// The actual size that is used after the element is arranged in the layout.
    /// </returns>
    protected override Size ArrangeOverride(Size finalSize)
    {
      foreach (var child in this.Children.Where(e => e.IsVisible))
        child.Arrange(new Rect(new Point(), finalSize));
      // Only an active request follows the arranged size, so the next measure starts from what was
      // actually given; a null request stays null.
      if (this.RequestedSize.HasValue)
        this.RequestedSize = finalSize;
      return finalSize;
    }

    /// <summary>
    /// Calculates the minimum height for the panel.
    /// </summary>
    /// <returns>
    /// The minimum height for the panel.
    /// </returns>
    private double GetMinimumHeight()
    {
      // Lower bound is room for two scroll bars, e.g. 40 with the default size of 20.
      var result = 2 * this.ScrollBarSize;
      var gallery = this.OwnerGallery;
      if (gallery != null)
      {
        // Uses the first container's height (plus 26 when categorizing) if it is larger. E.g. a
        // 30-high item while categorizing gives max(40, 56) = 56.
        var container = gallery.ContainerFromIndex(0);
        if (container != null && container.IsVisible)
          result = Math.Max(result, (gallery.IsCategorizing ? 26 : 0) + container.Bounds.Height);
      }
      return result;
    }

    /// <summary>
    /// (Internal) Gets or sets the minimum width when measuring.
    /// </summary>
    internal double MinimumMeasureWidth
    {
      get
      {
        return this.minimumMeasureWidth;
      }
      set
      {
        // Setting the field does not invalidate layout; the new value takes effect on the next
        // measure pass.
        if (this.minimumMeasureWidth != value)
          this.minimumMeasureWidth = value;
      }
    }

    /// <summary>
    /// Measures the child elements of a <see cref="Panel"/> in anticipation of arranging them during the <see cref="Layoutable.Arrange"/> pass.
    /// </summary>
    /// <returns>
    /// A <see cref="Size"/> that represents the size that is required to arrange child content.
    /// </returns>
    /// <param name="constraint">An upper limit <see cref="Size"/> that should not be exceeded.</param>
    protected override Size MeasureOverride(Size constraint)
    {
      var width = 0d;
      var height = 0d;

      // Limit the constraint to the requested size
      if (this.RequestedSize.HasValue)
      {
        // Width reserves room for a scroll bar. E.g. request 300, minimum 0, bar 20, constraint
        // 1000 gives 320.
        var maxWidth = Math.Min(constraint.Width, Math.Max(this.MinimumMeasureWidth, this.RequestedSize.Value.Width) + this.ScrollBarSize);
        var maxHeight = Math.Min(constraint.Height, Math.Max(this.GetMinimumHeight(), this.RequestedSize.Value.Height));
        constraint = new Size(maxWidth, maxHeight);
      }

      foreach (var child in this.Children.Where(e => e.IsVisible))
      {
        child.Measure(constraint);
        // Rounding keeps fractional sizes from drifting, e.g. 120.5 becomes 121.
        width = Math.Max(width, Math.Round(child.DesiredSize.Width, MidpointRounding.AwayFromZero));
        height = Math.Max(height, Math.Round(child.DesiredSize.Height, MidpointRounding.AwayFromZero));
      }

      if (this.RequestedSize.HasValue)
      {
        // An active request acts as a lower bound even when the children want less; the clamp
        // below still applies.
        width = Math.Max(width, this.RequestedSize.Value.Width);
        height = Math.Max(height, this.RequestedSize.Value.Height);
      }

      // Do not exceed the constraint
      if (!double.IsPositiveInfinity(constraint.Width))
        width = Math.Min(constraint.Width, width);
      if (!double.IsPositiveInfinity(constraint.Height))
        height = Math.Min(constraint.Height, height);

      return new Size(width, height);
    }

    /// <summary>
    /// Gets the <see cref="BarMenuGallery"/> that owns this panel, if any.
    /// </summary>
    private BarMenuGallery? OwnerGallery
      => this.TemplatedParent as BarMenuGallery;

    /// <summary>
    /// Resets the requested size.
    /// </summary>
    internal void ResetRequestedSize()
    {
      // Invalidating before clearing is fine, since the measure pass runs later and sees no
      // request and no minimum width.
      this.InvalidateMeasure();

      this.RequestedSize = null;
      this.MinimumMeasureWidth = 0;
    }

    /// <summary>
    /// (Internal) Gets or sets the requested size.
    /// </summary>
    internal Size? RequestedSize { get; set; }

    /// <summary>
    /// Gets the scroll bar size from the theme resources, or a default of 20.
    /// </summary>
    private double ScrollBarSize
    {
      get
      {
        // Falls back to 20 when the resource is missing or is not a double.
        if (this.TryGetResource(ThemeResourceKind.ScrollBarSize.ToResourceKey(), out var value) && (value is double size))
          return size;
        return 20d;
      }
    }
  }
}
