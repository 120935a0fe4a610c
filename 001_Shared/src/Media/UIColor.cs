using System;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Media;

/// <summary>
/// Represents a colour in hue, saturation and lightness, with an alpha, for colour math such as shading, tinting and mixing.
/// </summary>
public struct UIColor
{
	private double hue;
	private double saturation;
	private double lightness;

	private UIColor(byte alpha, double hue, double saturation, double lightness)
	{
		this.RgbAlpha = alpha;
		this.hue = hue;
		this.saturation = saturation;
		this.lightness = lightness;
	}

	/// <summary>
	/// Gets or sets the alpha (0 to 255).
	/// </summary>
	public byte RgbAlpha { get; set; }

	/// <summary>
	/// Gets or sets the HSL lightness, from <c>0</c> (black) to <c>1</c> (white).
	/// </summary>
	public double HslLightness
	{
		readonly get => this.lightness;
		set => this.lightness = value;
	}

	/// <summary>
	/// Gets whether the colour looks light (its perceived brightness is over half), so dark text reads on it.
	/// </summary>
	public readonly bool IsLight
	{
		get
		{
			var rgb = this.ToRgb();
			return (0.299 * rgb.R + 0.587 * rgb.G + 0.114 * rgb.B) / 255 > 0.5;
		}
	}

	/// <summary>
	/// Creates a <see cref="UIColor"/> from an RGB colour.
	/// </summary>
	public static UIColor FromRgb(Color color) => (UIColor)color;

	/// <summary>
	/// Mixes two colours.
	/// </summary>
	/// <param name="from">The colour at a ratio of 0.</param>
	/// <param name="to">The colour at a ratio of 1.</param>
	/// <param name="ratio">The share of <paramref name="to"/>, from 0 to 1.</param>
	/// <param name="mode">The colour space in which the colours are mixed.</param>
	/// <returns>The mixed colour.</returns>
	public static UIColor FromMix(UIColor from, UIColor to, double ratio, ColorInterpolationMode mode)
	{
		ratio = Math.Clamp(ratio, 0, 1);
		var hueDelta = to.hue - from.hue;
		if (hueDelta > 180)
			hueDelta -= 360;
		else if (hueDelta < -180)
			hueDelta += 360;
		return new UIColor(
			(byte)Math.Round(from.RgbAlpha + (to.RgbAlpha - from.RgbAlpha) * ratio),
			(from.hue + hueDelta * ratio + 360) % 360,
			from.saturation + (to.saturation - from.saturation) * ratio,
			from.lightness + (to.lightness - from.lightness) * ratio);
	}

	/// <summary>
	/// Returns this colour tinted by another: the hue and saturation of the tint, with the lightness and alpha of this colour.
	/// </summary>
	/// <param name="tint">The tint colour.</param>
	/// <returns>The tinted colour.</returns>
	public readonly UIColor Tint(UIColor tint) => new(this.RgbAlpha, tint.hue, tint.saturation, this.lightness);

	/// <summary>
	/// Converts the colour to RGB.
	/// </summary>
	/// <returns>The RGB colour.</returns>
	public readonly Color ToRgb()
	{
		var rgb = new HslColor(1, this.hue, this.saturation, this.lightness).ToRgb();
		return new Color(this.RgbAlpha, rgb.R, rgb.G, rgb.B);
	}

	/// <summary>
	/// Converts an RGB colour to a <see cref="UIColor"/>.
	/// </summary>
	public static explicit operator UIColor(Color color)
	{
		var hsl = color.ToHsl();
		return new UIColor(color.A, hsl.H, hsl.S, hsl.L);
	}

	/// <summary>
	/// Converts a <see cref="UIColor"/> to an RGB colour.
	/// </summary>
	public static explicit operator Color(UIColor color) => color.ToRgb();
}
