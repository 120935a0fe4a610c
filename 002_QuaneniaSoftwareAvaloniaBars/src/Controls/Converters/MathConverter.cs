using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// Converts a number by an operation given as the converter parameter: an operator (<c>+ - * /</c>) and an operand, e.g. <c>"*2"</c>.
/// </summary>
public class MathConverter : IValueConverter
{
	/// <inheritdoc/>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
	{
		if (parameter is not string { Length: > 1 } operation)
			return value;

		try
		{
			var x = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
			var operand = double.Parse(operation.Substring(1), CultureInfo.InvariantCulture);
			return operation[0] switch
			{
				'+' => x + operand,
				'-' => x - operand,
				'*' => x * operand,
				'/' => x / operand,
				_ => BindingOperations.DoNothing,
			};
		}
		catch (Exception ex) when (ex is FormatException or InvalidCastException)
		{
			return BindingOperations.DoNothing;
		}
	}

	/// <inheritdoc/>
	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
