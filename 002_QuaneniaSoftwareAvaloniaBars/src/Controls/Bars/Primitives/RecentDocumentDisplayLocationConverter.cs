/*
 * Turns a Uri into display text: non-Uri values give an empty string, absolute file URIs give
 * their directory or full local path, other URIs give their string form, and converting back
 * reports a binding error.
 */
using System;
using System.Globalization;
using System.IO;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Converts a recently used document name into a display URI.
/// </summary>
public class RecentDocumentDisplayLocationConverter : IValueConverter
{
	/// <inheritdoc />
	public Object? Convert(Object? value, Type targetType, Object? parameter, CultureInfo culture)
	{
		if (value is not Uri uri)
			return String.Empty;

		try
		{
			if (uri.IsAbsoluteUri)
				switch (uri.Scheme ?? String.Empty)
				{
					case "file":
						var path = uri.LocalPath;
						// A parameter that converts to true, such as "True", keeps the full path
						// instead of its directory.
						if (true.Equals(System.Convert.ToBoolean(parameter)))
							return path;
						var directory = Path.GetDirectoryName(path);
						// A root path has no directory name, so the path itself is shown.
						return !String.IsNullOrEmpty(directory) ? directory : path;
				}
		}
		catch
		{
			// Ignore any bad values
		}

		return uri.ToString();
	}

	/// <inheritdoc />
	public Object ConvertBack(Object? value, Type targetType, Object? parameter, CultureInfo culture) => new BindingNotification(new NotImplementedException(), BindingErrorType.Error);
}
