using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// Converts a value to a <see cref="bool"/> that tells whether it compares to <see cref="CompareTo"/> by <see cref="Operator"/>.
/// </summary>
public class ComparisonConverter : IValueConverter
{
	/// <summary>Gets or sets the value compared with.</summary>
	public object? CompareTo { get; set; }

	/// <summary>Gets or sets the comparison.</summary>
	public ComparisonConverterOperator Operator { get; set; }

	/// <inheritdoc/>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
		=> Equals(value, this.CompareTo) == (this.Operator == ComparisonConverterOperator.Equal);

	/// <inheritdoc/>
	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
		=> throw new NotSupportedException();
}
