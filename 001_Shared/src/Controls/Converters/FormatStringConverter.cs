using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// Formats the values after the first with the composite format string given as the first value.
/// </summary>
internal sealed class FormatStringConverter : IMultiValueConverter
{
	/// <summary>
	/// Gets the shared instance.
	/// </summary>
	public static FormatStringConverter Instance { get; } = new();

	/// <inheritdoc/>
	public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
		=> values.Count > 0 && values[0] is string format ? string.Format(culture, format, values.Skip(1).ToArray()) : null;
}
