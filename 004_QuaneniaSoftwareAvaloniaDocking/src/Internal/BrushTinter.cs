namespace QuaneniaSoftware.Internal;

using QuaneniaSoftware.UI.Avalonia.Media;
using Avalonia.Collections;
using Avalonia.Media;

/// <summary>
/// Provides helper methods for docking-related UI operations.
/// </summary>
internal abstract class BrushTinter
{
	/// <summary>
	/// Flattens a linear gradient to an opaque solid brush of its last stop's color; other brushes
	/// and empty gradients come back unchanged.
	/// </summary>
	public static IBrush GetLastStopBrush(IBrush brush)
	{
		if (brush is ILinearGradientBrush linearGradientBrush && ((IGradientBrush)linearGradientBrush).GradientStops.Count > 0)
		{
			IGradientStop gradientStop = ((IGradientBrush)linearGradientBrush).GradientStops[((IGradientBrush)linearGradientBrush).GradientStops.Count - 1];
			if (gradientStop != null)
			{
				return new SolidColorBrush(gradientStop.Color, 1.0);
			}
		}
		return brush;
	}

	/// <summary>
	/// Clones the <see cref="T:Avalonia.Media.IBrush" /> and then tints its colors.
	/// </summary>
	/// <param name="brush">The brush to clone and tint.</param>
	/// <param name="tint">The tint color.</param>
	/// <param name="useOpacity">
	/// <c>true</c> to use the opacity component of the tint color to mix it with the original color; otherwise, the tint is applied fully.
	/// </param>
	/// <returns>The tinted brush.</returns>
	public static IBrush TintBrush(IBrush brush, Color tint, bool useOpacity)
	{
		if (brush == null)
		{
			return null;
		}
		// The clone is tinted, never the brush passed in; a transparent tint returns the untouched
		// clone.
		IBrush iBrush = brush.Clone(true);
		if (tint != Colors.Transparent)
		{
			if (!(iBrush is SolidColorBrush solidColorBrush))
			{
				// Only solid and gradient brushes are tinted; any other brush type is returned as
				// an unchanged clone.
				if (iBrush is GradientBrush { GradientStops: var gradientStops })
				{
					foreach (GradientStop item in gradientStops)
					{
						item.Color = TintColor(item.Color, tint, useOpacity);
					}
				}
			}
			else
			{
				solidColorBrush.Color = TintColor(solidColorBrush.Color, tint, useOpacity);
			}
		}
		return iBrush;
	}

	/// <summary>
	/// Tints the specified color
	/// </summary>
	/// <param name="color">The source color.</param>
	/// <param name="tint">The tint color.</param>
	/// <param name="useOpacity">
	/// <c>true</c> to use the opacity component of the tint color to mix it with the original color; otherwise, the tint is applied fully.
	/// </param>
	/// <returns>A new color, as a result of tinting the original color.</returns>
	public static Color TintColor(Color color, Color tint, bool useOpacity)
	{
		UIColor uIColor = color.ToUIColor();
		UIColor tinted = uIColor.Tint((UIColor)tint);
		if (!useOpacity)
		{
			return (Color)tinted;
		}
		// The tint's alpha becomes the mix weight; alpha 128 gives about 0.5, halfway between
		// original and tinted in HSL.
		double opacityMix = tint.A / 255.0;
		UIColor mixed = UIColor.FromMix((UIColor)color, tinted, opacityMix, ColorInterpolationMode.Hsl);
		// Alpha moves from the original toward the mixed alpha by the same weight: original 200,
		// mixed 100, weight 0.5 gives 150, truncated to a byte.
		mixed.RgbAlpha = (byte)((double)(int)color.A - (double)(color.A - mixed.RgbAlpha) * opacityMix);
		tinted = (UIColor)mixed.ToRgb();
		return (Color)tinted;
	}
}
