using System;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Layout;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Converts a tab strip placement (<see cref="Dock"/>) to an <see cref="Orientation"/>.
/// </summary>
internal class TabPlacementOrientationConverter : IValueConverter
{
	private bool isForTabPanel;

	/// <summary>
	/// Sets whether the result is the orientation of the tab panel (along the strip); otherwise it is the one across the strip.
	/// </summary>
	public void SetIsForTabPanel(bool value) => isForTabPanel = value;

	/// <inheritdoc/>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
	{
		if (value is not Dock dock)
			return null;

		var isAlongHorizontal = (dock == Dock.Top) || (dock == Dock.Bottom);
		return (isAlongHorizontal == isForTabPanel) ? Orientation.Horizontal : Orientation.Vertical;
	}

	/// <inheritdoc/>
	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
