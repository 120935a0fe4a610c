using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Rotates a <see cref="Thickness"/> given for a tab strip at the top to the <see cref="TabStripPlacement"/>.
/// </summary>
internal class RotatedValueConverter : IValueConverter
{
	/// <summary>
	/// Gets or sets the placement of the tab strip that the values are rotated to.
	/// </summary>
	public Dock TabStripPlacement { get; set; } = Dock.Top;

	/// <inheritdoc/>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
	{
		if (value is not Thickness t)
			return value;

		return TabStripPlacement switch
		{
			Dock.Bottom => new Thickness(t.Left, t.Bottom, t.Right, t.Top),
			Dock.Left => new Thickness(t.Top, t.Right, t.Bottom, t.Left),
			Dock.Right => new Thickness(t.Bottom, t.Left, t.Top, t.Right),
			_ => t,
		};
	}

	/// <inheritdoc/>
	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
