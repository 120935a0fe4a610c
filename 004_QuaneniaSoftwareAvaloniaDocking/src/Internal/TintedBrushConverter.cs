using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Converts a brush and a tint colour (the <c>TintColor</c> of a tab) to the brush tinted by <see cref="BrushTinter"/>.
/// </summary>
internal class TintedBrushConverter : IMultiValueConverter
{
	/// <inheritdoc/>
	public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
	{
		if ((values.Count < 2) || (values[0] is not IBrush brush))
			return null;

		return values[1] is Color tint ? BrushTinter.TintBrush(brush, tint, true) : brush;
	}
}
