using System;
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// Converts a <see cref="Thickness"/> to one that keeps only the filtered sides and takes the others from <see cref="BaseThickness"/>.
/// </summary>
public class ThicknessConverter : IValueConverter
{
	/// <summary>
	/// Gets or sets the sides kept from the converted value.
	/// </summary>
	public Sides Filter { get; set; }

	/// <summary>
	/// Gets or sets the thickness that gives the sides not in <see cref="Filter"/>.
	/// </summary>
	public Thickness BaseThickness { get; set; }

	/// <inheritdoc/>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
	{
		if (value is not Thickness thickness)
			return value;

		return new Thickness(
			Filter.HasFlag(Sides.Left) ? thickness.Left : BaseThickness.Left,
			Filter.HasFlag(Sides.Top) ? thickness.Top : BaseThickness.Top,
			Filter.HasFlag(Sides.Right) ? thickness.Right : BaseThickness.Right,
			Filter.HasFlag(Sides.Bottom) ? thickness.Bottom : BaseThickness.Bottom);
	}

	/// <inheritdoc/>
	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
