using System;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// Converts a name to the initials an <see cref="Avatar"/> shows: the first letters of its first and last words.
/// </summary>
internal sealed class AvatarInitialsConverter : IValueConverter
{
	/// <summary>
	/// Gets the shared instance.
	/// </summary>
	public static AvatarInitialsConverter Instance { get; } = new();

	/// <inheritdoc/>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
	{
		var words = (value as string)?.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) ?? [];
		return words.Length switch
		{
			0 => string.Empty,
			1 => char.ToUpper(words[0][0], culture).ToString(),
			_ => string.Concat(char.ToUpper(words[0][0], culture), char.ToUpper(words.Last()[0], culture)),
		};
	}

	/// <inheritdoc/>
	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
