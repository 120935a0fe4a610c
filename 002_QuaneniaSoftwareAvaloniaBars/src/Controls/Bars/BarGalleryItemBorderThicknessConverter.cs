/*
 * Turns a gallery item's layout behavior into a border thickness, so that stacked items in a group
 * share single edges instead of drawing doubled lines between them. The conversion only works one
 * way.
 */
using System;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
  /// <summary>
  /// Converts a value representing a <see cref="BarGalleryItemLayoutBehavior"/> to a <see cref="Thickness"/>.
  /// </summary>
  public class BarGalleryItemBorderThicknessConverter : IValueConverter
  {
    /// <inheritdoc/>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
      int uniformThickness = 1;
      // Null or any value that is not a layout behavior skips the switch and gets the uniform
      // border.
      if (value is BarGalleryItemLayoutBehavior valueToCheck)
      {
        switch (valueToCheck)
        {
          case BarGalleryItemLayoutBehavior.GroupStart:
            // Worked example: GroupStart gives 1,1,1,0, which leaves the bottom edge to the next
            // item's top.
            return new Thickness(uniformThickness, uniformThickness, uniformThickness, 0);
          case BarGalleryItemLayoutBehavior.GroupInner:
            return new Thickness(uniformThickness, 0, uniformThickness, 0);
          case BarGalleryItemLayoutBehavior.GroupEnd:
            return new Thickness(uniformThickness, 0, uniformThickness, uniformThickness);
        }
      }
      return new Thickness(uniformThickness);
    }

    /// <inheritdoc/>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
      // Reports a binding error instead of throwing.
      return new BindingNotification(new NotImplementedException(), BindingErrorType.Error);
    }
  }
}
