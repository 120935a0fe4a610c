#pragma warning disable 1591

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
  using QuaneniaSoftware.UI.Avalonia;
  using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
  using QuaneniaSoftware.UI.Avalonia.Input;
  using QuaneniaSoftware.UI.Avalonia.Themes;
  using global::Avalonia;
  using global::Avalonia.Controls;
  using global::Avalonia.Input;
  using global::Avalonia.Layout;
  using global::Avalonia.Media;
  using global::Avalonia.Threading;
  using global::Avalonia.VisualTree;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;

  /// <summary>
  /// Represents a special panel for a <see cref="BarMenu"/> or <see cref="ContextBarMenu"/>.
  /// </summary>
  [ToolboxItem(false)]
  public class BarMenuPanel : Panel, ICustomKeyboardNavigation, INavigableContainer, IRenderingControl
  {
    /// <summary>
    /// This is looked up through the visual tree on each access. It is null when the panel is not
    /// inside a ResizablePopupContentHost.
    /// </summary>
    private ResizablePopupContentHost ResizablePopupContentHost => this.FindAncestorOfType<ResizablePopupContentHost>();

    // Members
    private readonly List<double> galleryScrollBarHeights = new List<double>();
    static BarMenuPanel()
    {
      // The panel itself can hold keyboard focus, but Tab does not stop on it.
      FocusableProperty.OverrideDefaultValue<BarMenuPanel>(true);
      IsTabStopProperty.OverrideDefaultValue<BarMenuPanel>(false);
    }

    /// <summary>
    /// (ICustomKeyboardNavigation) Gets the next control.
    /// </summary>
    /// <param name="element">The current <see cref="IInputElement" />.</param>
    /// <param name="direction">The <see cref="NavigationDirection" />.</param>
    /// <returns>
    /// <see langword="true" /> if the navigation is handled; otherwise, <see langword="false" />.
    /// </returns>
    (bool handled, IInputElement? next) ICustomKeyboardNavigation.GetNext(IInputElement element, NavigationDirection direction)
    {
      // A null result reports the navigation as unhandled.
      var next = this.GetNextWithWrapping(element, direction);
      return (next != null, next);
    }

    /// <summary>
    /// (INavigableContainer) Gets the <see cref="IInputElement" /> that is the navigation target for this container.
    /// </summary>
    /// <param name="direction">The <see cref="NavigationDirection" /> used for navigation.</param>
    /// <param name="from">The navigation source.</param>
    /// <param name="wrap">Whether to wrap the navigation.</param>
    /// <returns>
    /// The <see cref="IInputElement" />.
    /// </returns>
    IInputElement? INavigableContainer.GetControl(NavigationDirection direction, IInputElement? from, Boolean wrap)
    {
      return this.GetNextWithWrapping(from, direction);
    }

    /// <summary>
    /// Returns the next element to navigate to, wrapping to the last or first element when navigating up or down past the ends.
    /// </summary>
    /// <param name="element">The <see cref="IInputElement" />.</param>
    /// <param name="direction">The <see cref="NavigationDirection" />.</param>
    /// <returns>
    /// The next element to navigate to, if any.
    /// </returns>
    private IInputElement? GetNextWithWrapping(IInputElement? element, NavigationDirection direction)
    {
      var result = KeyboardNavigationHelper.GetNext(element!, direction, this);

      if (result == null)
      {
        // Only Up and Down wrap. Other directions return null when nothing follows.
        if (direction == NavigationDirection.Up)
          result = KeyboardNavigationHelper.GetNext(element!, NavigationDirection.Last, this);
        else if (direction == NavigationDirection.Down)
          result = KeyboardNavigationHelper.GetNext(element!, NavigationDirection.First, this);
      }

      return result;
    }

    /// <summary>
    /// (IRenderingControl) Renders to the specified <see cref="DrawingContext" />.
    /// </summary>
    /// <param name="context">The <see cref="DrawingContext" />.</param>
    void IRenderingControl.Render(DrawingContext context)
    {
      // Nothing is drawn until an arrange pass has recorded separator positions, or when the
      // disabled bar item brush cannot be resolved for the current theme variant.
      if (this.galleryScrollBarHeights.Any() && (Application.Current?.TryGetResource(ThemeResourceKind.BarItemBrushDisabled.ToResourceKey(), this.ActualThemeVariant, out var brushObject) == true) && (brushObject is IBrush brush))
        foreach (var galleryScrollBarHeight in this.galleryScrollBarHeights)
          context.DrawRectangle(brush, null, new Rect(0, galleryScrollBarHeight, this.Bounds.Width, 1));
    }
    /// <summary>
    /// Arranges the content of the <see cref="Panel" /> element.
    /// </summary>
    /// <param name="finalSize">The final area within the <see cref="Panel" /> element to arrange its content.</param>
    /// <returns>
    /// The actual size that is used after the element is arranged in the layout.
    /// </returns>
    protected override Size ArrangeOverride(Size finalSize)
    {
      // Create special list
      this.GetSortedChildren(out var childElements, out var firstGallery, out var autoHiddenChildElements);

      // Always clear auto hidden children
      if (autoHiddenChildElements is not null)
        foreach (var child in autoHiddenChildElements)
          child.Arrange(new Rect(-100, -100, 0, 0));

      // Calculate the height of all children apart from the passed-in firstGallery
      var galleryHeight = 0d;
      // The gap rule here must match MeasureOverride and the arrange loop below, or the heights
      // will not add up. 3 px goes before the element after a gallery with surrounding separators,
      // and before such a gallery unless nothing above it has height yet. Adjacent galleries share
      // one gap.
      Boolean separatorAdded = false;
      foreach (var childElement in childElements)
      {
        var gallery = childElement as BarMenuGallery;
        var isSeparator = (gallery is not null) && gallery.AreSurroundingSeparatorsAllowed;

        // Add separators to height
        if (separatorAdded || isSeparator && galleryHeight > 0d)
          galleryHeight += 3;

        separatorAdded = isSeparator;

        // The first gallery's own height is left out so it can take whatever remains. Example: a
        // final height of 300 with other children of 100 plus two 3 px gaps gives the gallery 194,
        // and never less than 0.
        if (childElement != firstGallery)
          galleryHeight += childElement.DesiredSize.Height;
      }

      // Arrange now
      var adjustGalleryHeight = Math.Max(0, finalSize.Height - galleryHeight);
      var top = 0d;
      separatorAdded = false;
      // The list is rebuilt on every arrange so Render draws lines only for the current layout.
      this.galleryScrollBarHeights.Clear();
      foreach (var childElement in childElements)
      {
        var gallery = childElement as BarMenuGallery;
        var isSeparator = (gallery is not null) && gallery.AreSurroundingSeparatorsAllowed;

        // Add separators to height
        if (separatorAdded || isSeparator && top > 0d)
        {
          // This records the middle of the 3 px gap, where Render draws a 1 px line. With a 20 px
          // item above a gallery, the line sits at y=21 and the gallery starts at y=23.
          this.galleryScrollBarHeights.Add(top + 1);
          top += 3;
        }

        separatorAdded = isSeparator;

        // Check for the one that might require being a different height
        var bounds = (childElement == firstGallery ?
          new Rect(0, top, Math.Max(0, finalSize.Width), adjustGalleryHeight) :
          new Rect(0, top, Math.Max(0, finalSize.Width), childElement.DesiredSize.Height));

        // Arrange
        childElement.Arrange(bounds);

        top += bounds.Height;
      }

      return finalSize;
    }

    /// <summary>
    /// Measures the child elements of a <see cref="Panel" /> in anticipation of arranging them during the <see cref="Layoutable.Arrange" /> pass.
    /// </summary>
    /// <returns>
    /// A <see cref="Size" /> that represents the size that is required to arrange child content.
    /// </returns>
    /// <param name="constraint">An upper limit <see cref="Size" /> that should not be exceeded.</param>
    protected override Size MeasureOverride(Size constraint)
    {
      // Create special list
      this.GetSortedChildren(out var childElements, out var firstGallery, out var _);

      var width = 0d;
      var height = 0d;

      // Measure all children other than galleries first
      var otherHeight = 0d;
      Boolean separatorAdded = false;
      foreach (var childElement in childElements)
      {
        var gallery = childElement as BarMenuGallery;
        var isSeparator = (gallery is not null) && gallery.AreSurroundingSeparatorsAllowed;

        // Add separators to height
        if (separatorAdded || isSeparator && otherHeight > 0d)
          otherHeight += 3;

        separatorAdded = isSeparator;

        // Galleries are skipped here so that the widest ordinary item can be passed to them as
        // SurroundingMenuItemMaxWidth.
        if (gallery is null)
        {
          childElement.Measure(constraint);
          width = Math.Max(width, childElement.DesiredSize.Width);
          otherHeight += childElement.DesiredSize.Height;
        }
      }

      // Get the remaining height to fill with the first gallery
      var galleryHeight = (!double.IsPositiveInfinity(constraint.Height) ? Math.Max(0, constraint.Height - otherHeight) : double.PositiveInfinity);

      // Measure the galleries
      if (firstGallery != null)
      {
        foreach (var childElement in childElements)
          if (childElement is BarMenuGallery gallery)
          {
            gallery.SurroundingMenuItemMaxWidth = width;
            // Only the first gallery is limited to the height left after the other items and gaps.
            // With an infinite constraint height, it is unbounded as well.
            gallery.Measure(new Size(constraint.Width, (childElement == firstGallery ? galleryHeight : constraint.Height)));
            width = Math.Max(width, gallery.DesiredSize.Width);
          }
      }

      // Calculate the total height
      separatorAdded = false;
      foreach (var childElement in childElements)
      {
        var gallery = childElement as BarMenuGallery;
        var isSeparator = (gallery is not null) && gallery.AreSurroundingSeparatorsAllowed;

        // Add separators to height
        if (separatorAdded || isSeparator && height > 0d)
          height += 3;

        separatorAdded = isSeparator;

        height += childElement.DesiredSize.Height;
      }

      // Round
      width = Math.Round(width, MidpointRounding.AwayFromZero);
      // Rounding happens before clamping so the result never exceeds a finite constraint.
      height = Math.Round(height, MidpointRounding.AwayFromZero);

      // Do not exceed the constraint
      if (!double.IsPositiveInfinity(constraint.Width))
        width = Math.Min(constraint.Width, width);
      if (!double.IsPositiveInfinity(constraint.Height))
        height = Math.Min(constraint.Height, height);

      // Let the popup host resize with the first gallery
      var popupHost = this.ResizablePopupContentHost;
      // The host is assigned only when it changes, so each measure pass does not queue another
      // refresh.
      if ((popupHost != null) && (popupHost.DragResizableControl != firstGallery))
      {
        popupHost.DragResizableControl = firstGallery;
        // The refresh is queued rather than run inline, so the ancestors are invalidated after
        // this measure pass instead of during it.
        Dispatcher.UIThread.InvokeAsync(this.RefreshMeasurement, DispatcherPriority.Send);
      }

      return new Size(width, height);
    }

    /// <summary>
    /// Invalidates the measurement of this panel and its ancestors up to the <see cref="ResizablePopupContentHost"/>.
    /// </summary>
    private void RefreshMeasurement()
    {
      this.InvalidateMeasureForVisualAncestorPath<ResizablePopupContentHost>(true);
    }

    /// <summary>
    /// Gets the visible <see cref="BarMenuPanel"/> children without any separators that are redundant, leading, trailing or next to a <see cref="BarMenuGallery"/> that provides its own surrounding separators.
    /// </summary>
    /// <param name="childElements">The sorted collection of child elements.</param>
    /// <param name="firstGallery">The first <see cref="BarMenuGallery"/> that was encountered, if any.</param>
    /// <param name="autoHiddenChildElements">An optional collection of hidden child elements that were moved to this collection.</param>
    private void GetSortedChildren(out IList<Control> childElements, out BarMenuGallery? firstGallery, out IList<Control>? autoHiddenChildElements)
    {
      // Create special list
      childElements = this.Children.Where(c => c.IsVisible).ToList();

      firstGallery = null;
      autoHiddenChildElements = null;

      // Treat the end of the list like a separator so that trailing separators are hidden
      Boolean isFollowedBySeparator = true;
      // The walk runs backwards so each decision only needs to know what follows the current
      // element. Removals at or after position do not shift the elements still to visit.
      var position = childElements.Count - 1;

      while (position >= 0)
      {
        var childElement = childElements[position];

        // Check for a BarMenuGallery
        if (childElement is BarMenuGallery gallery)
        {
          // Hide a separator after a gallery that provides its own surrounding separators
          if (isFollowedBySeparator && gallery.AreSurroundingSeparatorsAllowed && (position + 1 < childElements.Count)
            && (childElements[position + 1] is BarMenuSeparator nextSeparator))
          {
            // This is reached only when the following separator survived, because
            // isFollowedBySeparator is then true. It is dropped since the gallery already provides
            // its own separator.
            childElements.RemoveAt(position + 1);
            if (autoHiddenChildElements == null)
              autoHiddenChildElements = new List<Control>();
            autoHiddenChildElements.Add(nextSeparator);
          }

          // Because the walk runs from the end backwards, each earlier gallery overwrites this, so
          // it ends as the topmost visible gallery.
          firstGallery = gallery;
          // A gallery with its own surrounding separators counts as a separator for the element
          // before it, so a separator directly above it is hidden.
          isFollowedBySeparator = gallery.AreSurroundingSeparatorsAllowed;
        }
        // Check for a BarMenuSeparator
        else if (childElement is BarMenuSeparator)
        {
          // Hide a separator that is followed by another separator
          if (isFollowedBySeparator)
          {
            // A separator followed by another separator, a surrounding-separator gallery or the
            // end of the list is dropped. The kept one still marks its predecessor as followed by
            // a separator.
            childElements.RemoveAt(position);
            if (autoHiddenChildElements == null)
              autoHiddenChildElements = new List<Control>();
            autoHiddenChildElements.Add(childElement);
          }

          isFollowedBySeparator = true;
        }
        else
          isFollowedBySeparator = false;

        // Iterate
        position--;
      }

      // Hide a leading separator
      var previousSeparator = (childElements.FirstOrDefault() as BarMenuSeparator);
      // At most one separator can remain at the start, because consecutive ones were already
      // collapsed.
      if (previousSeparator != null)
      {
        childElements.RemoveAt(0);
        if (autoHiddenChildElements == null)
          autoHiddenChildElements = new List<Control>();
        autoHiddenChildElements.Add(previousSeparator);
      }
    }
  }
}
