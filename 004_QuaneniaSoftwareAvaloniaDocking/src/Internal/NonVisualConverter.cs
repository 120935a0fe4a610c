using System;
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Passes a value through unless it is a <see cref="Visual"/>, which cannot be shown twice, and then returns <see langword="null"/>.
/// </summary>
internal class NonVisualConverter : IValueConverter
{
	/// <inheritdoc/>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is Visual ? null : value;

	/// <inheritdoc/>
	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
