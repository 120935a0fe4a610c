namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System;
using System.Globalization;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Converters;
using global::Avalonia.Input;

/// <summary>Represents a class that provides the ability to derive a friendly display string based on the specified object's input gesture.</summary>
public class InputGestureDisplayStringProvider : IInputGestureDisplayStringProvider
{
	/// <summary>
	/// Created on first use and shared by every instance, since the field is static.
	/// </summary>
	private static PlatformKeyGestureConverter? PlatformKeyGestureConverter;

	/// <inheritdoc/>
	public virtual String? GetDisplayString(Object? source)
	{
		// If a source is specified ...
		if (source is AvaloniaObject avaloniaObject)
		{
			// First attempt to use an attached input gesture (e.g. from a bar button)
			var attachedInputGesture = BarControlService.GetInputGesture(avaloniaObject);
			// An attached gesture takes precedence. Without one, the type checks below still
			// apply, so a MenuItem falls back to its own InputGesture.
			if (attachedInputGesture != null)
			{
				return this.GetKeyGestureDisplayString(attachedInputGesture);
			}
		}

		// If still not resolved, attempt to use an input gesture as the main source
		if (source is KeyGesture keyGesture)
		{
			return this.GetKeyGestureDisplayString(keyGesture);
		}

		if (source is MenuItem menuItem)
		{
			return this.GetKeyGestureDisplayString(menuItem.InputGesture);
		}

		if (source is KeyBinding keyBindings)
		{
			return this.GetKeyGestureDisplayString(keyBindings.Gesture);
		}

		// Not resolved
		return default;
	}

	/// <summary>Gets the string used to display the specified <see cref="KeyGesture"/> instance.</summary>
	/// <param name="gesture">The gesture to convert.</param>
	/// <returns>The string used to display the specified <see cref="KeyGesture"/> instance.</returns>
	protected virtual String? GetKeyGestureDisplayString(KeyGesture? gesture)
	{
		// Null when the source has no gesture, e.g. a MenuItem with no InputGesture set.
		if (gesture == null)
		{
			return default;
		}

		// A converter result that is not a string yields null.
		return (PlatformKeyGestureConverter ??= new()).Convert(gesture, typeof(String), default, CultureInfo.CurrentCulture) as String;
	}
}
