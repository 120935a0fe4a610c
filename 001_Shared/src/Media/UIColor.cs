using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Media;

/// <summary>
/// Represents a colour that can be read and changed in its HSL components.
/// </summary>
public struct UIColor
{
	private HslColor hsl;

	private UIColor(HslColor hsl) => this.hsl = hsl;

	/// <summary>
	/// Creates a <see cref="UIColor"/> from an RGB colour.
	/// </summary>
	public static UIColor FromRgb(Color color) => new(new HslColor(color));

	/// <summary>
	/// Gets or sets the HSL lightness, from <c>0</c> (black) to <c>1</c> (white).
	/// </summary>
	public double HslLightness
	{
		readonly get => this.hsl.L;
		set => this.hsl = new HslColor(this.hsl.A, this.hsl.H, this.hsl.S, value);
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
	/// Returns the RGB colour.
	/// </summary>
	public readonly Color ToRgb() => this.hsl.ToRgb();
}
