using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Globalization;
using QuaneniaSoftware.UI.Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// Provides a (hard-coded) converter for text on standard buttons.
/// </summary>
public class UserPromptUIButtonTextConverter : IValueConverter
{
	/// <summary>
	/// Converts a value.
	/// </summary>
	/// <param name="value">The value produced by the bound source.</param>
	/// <param name="targetType">The type of the target property, as a type reference.</param>
	/// <param name="parameter">An optional parameter to be used in the converter logic.</param>
	/// <param name="culture">The culture to use in the converter.</param>
	/// <returns>The converted value. If the method returns null, the valid null value is used.</returns>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
	{
		// Three input shapes are accepted: a MessageBoxResult, a Button carrying its attached
		// result, or text naming a result.
		if (value is MessageBoxResult messageBoxResult)
		{
			return messageBoxResult.ToUIButtonText();
		}
		if (value is Button button)
		{
			MessageBoxResult buttonResult = UserPromptControl.GetButtonResult(button);
			return buttonResult.ToUIButtonText();
		}
		string? text = value?.ToString();
		// Text that does not parse as a MessageBoxResult is returned unchanged, and a null value
		// yields null.
		if (!Enum.TryParse<MessageBoxResult>(text, out var result))
		{
			return text;
		}
		return result.ToUIButtonText();
	}

	/// <summary>
	/// Converts a value.
	/// </summary>
	/// <param name="value">The value that is produced by the binding target.</param>
	/// <param name="targetType">The type to convert to.</param>
	/// <param name="parameter">An optional parameter to be used in the converter logic.</param>
	/// <param name="culture">The culture to use in the converter.</param>
	/// <returns>The converted value.</returns>
	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
	{
		// The converter is one-way. Reporting a binding error avoids throwing during binding.
		return new BindingNotification(new NotImplementedException(), BindingErrorType.Error);
	}
}
