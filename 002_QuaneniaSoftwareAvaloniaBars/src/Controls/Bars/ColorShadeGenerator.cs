namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System;
using System.Collections.Generic;
using QuaneniaSoftware.UI.Avalonia.Media;
using QuaneniaSoftware.Properties.Bars;
using global::Avalonia.Media;
using QuaneniaSoftware.UI.Avalonia;

/// <summary>Represents a utility class to generate shades based on an input color.</summary>
public static class ColorShadeGenerator
{
	/// <summary>Generates a list of <see cref="NamedColorShade"/> classes that contain progressively darker or lighter colors.</summary>
	/// <param name="sourceColor">The original color.</param>
	/// <param name="sourceColorName">The name of the original color.</param>
	/// <returns>A list of <see cref="NamedColorShade"/> classes.</returns>
	public static IList<NamedColorShade> Generate(Color sourceColor, String sourceColorName)
	{
		var result = new NamedColorShade[5];
		var originalColor = UIColor.FromRgb(sourceColor);

		// Generate 5 new colors
		int[] percentages;
		// Black has lightness 0, and a negative percentage only scales lightness, so it would
		// leave black unchanged. That is why black gets an all-lightening table.
		if (sourceColor == Colors.White)
		{
			percentages = new Int32[] { -5, -15, -25, -35, -50 };
		}
		else if (sourceColor == Colors.Black)
		{
			percentages = new Int32[] { 50, 35, 25, 15, 5 };
		}
		else if (originalColor.IsLight)
		{
			percentages = new Int32[] { -10, -25, -50, -75, -90 };
		}
		else
		{
			percentages = new Int32[] { 80, 60, 40, -25, -50 };
		}

		for (var index = 0; index < 5; index++)
		{
			var newColor = UIColor.FromRgb(sourceColor);

			String friendlyName;
			var percentage = percentages[index];
			// A negative percentage scales lightness, e.g. 0.60 at -25 gives 0.45. A positive one
			// moves lightness toward 1, e.g. 0.40 at 60 gives 0.40 + 0.60 × 0.60 = 0.76.
			if (percentage < 0)
			{
				newColor.HslLightness = newColor.HslLightness * (100 + percentage) / 100d;
				// Math.Abs keeps the label positive, e.g. -25 formats as 25% in the current
				// culture, because the format text already says darker.
				friendlyName = SR.GetString(SRName.UINamedColorShadeDarkerFormatText, sourceColorName, Math.Abs(percentage / 100d).ToString("P0"));
			}
			else
			{
				newColor.HslLightness += (1 - newColor.HslLightness) * percentage / 100d;
				friendlyName = SR.GetString(SRName.UINamedColorShadeLighterFormatText, sourceColorName, (percentage / 100d).ToString("P0"));
			}

			result[index] = new NamedColorShade(newColor.ToRgb(), friendlyName);
		}

		return result;
	}
}
