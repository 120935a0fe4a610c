using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// A decorator that draws a box shadow around its child, sized by its elevation.
/// </summary>
public class ShadowChrome : Decorator
{
	/// <summary>
	/// The direction in which the shadow is cast, in degrees counter-clockwise from the x-axis (straight down).
	/// </summary>
	private const double ShadowAngle = 270d;

	/// <summary>
	/// Identifies the <see cref="Elevation"/> styled property.
	/// </summary>
	public static readonly StyledProperty<int> ElevationProperty =
		AvaloniaProperty.Register<ShadowChrome, int>(nameof(Elevation), defaultValue: 4);

	/// <summary>
	/// Identifies the <see cref="IsShadowEnabled"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> IsShadowEnabledProperty =
		AvaloniaProperty.Register<ShadowChrome, bool>(nameof(IsShadowEnabled), defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="ShadowColor"/> styled property.
	/// </summary>
	public static readonly StyledProperty<Color> ShadowColorProperty =
		AvaloniaProperty.Register<ShadowChrome, Color>(nameof(ShadowColor), defaultValue: Colors.Black);

	/// <summary>
	/// Identifies the <see cref="ShadowOpacity"/> styled property.
	/// </summary>
	public static readonly StyledProperty<double> ShadowOpacityProperty =
		AvaloniaProperty.Register<ShadowChrome, double>(nameof(ShadowOpacity), defaultValue: 0.3d);

	/// <summary>
	/// Initializes static members of the <see cref="ShadowChrome"/> class.
	/// </summary>
	static ShadowChrome()
	{
		AffectsRender<ShadowChrome>(ElevationProperty, IsShadowEnabledProperty, ShadowColorProperty, ShadowOpacityProperty);
	}

	/// <summary>
	/// Gets or sets the elevation, which sets the offset and blur of the shadow; 0 draws no shadow.
	/// </summary>
	/// <value>The elevation.</value>
	public int Elevation
	{
		get => this.GetValue(ElevationProperty);
		set => this.SetValue(ElevationProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the shadow is drawn.
	/// </summary>
	/// <value><see langword="true"/> if the shadow is drawn; otherwise, <see langword="false"/>.</value>
	public bool IsShadowEnabled
	{
		get => this.GetValue(IsShadowEnabledProperty);
		set => this.SetValue(IsShadowEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets the shadow color.
	/// </summary>
	/// <value>The shadow color.</value>
	public Color ShadowColor
	{
		get => this.GetValue(ShadowColorProperty);
		set => this.SetValue(ShadowColorProperty, value);
	}

	/// <summary>
	/// Gets or sets the shadow opacity.
	/// </summary>
	/// <value>The shadow opacity, a value between 0 and 1.</value>
	public double ShadowOpacity
	{
		get => this.GetValue(ShadowOpacityProperty);
		set => this.SetValue(ShadowOpacityProperty, value);
	}

	/// <summary>
	/// Returns how far a shadow of the given elevation reaches beyond each side of the shadowed element.
	/// </summary>
	/// <param name="angle">The direction in which the shadow is cast, in degrees counter-clockwise from the x-axis (270 is straight down).</param>
	/// <param name="elevation">The elevation.</param>
	/// <returns>The extent of the shadow on each side.</returns>
	public static Thickness GetShadowThickness(double angle, int elevation)
	{
		var offset = GetShadowOffset(angle, elevation);
		double blur = Math.Max(0, elevation);
		return new Thickness(
			Math.Max(0d, blur - offset.X),
			Math.Max(0d, blur - offset.Y),
			Math.Max(0d, blur + offset.X),
			Math.Max(0d, blur + offset.Y));
	}

	/// <summary>
	/// Returns the offset of a shadow: half the elevation in the given direction.
	/// </summary>
	/// <param name="angle">The direction, in degrees counter-clockwise from the x-axis.</param>
	/// <param name="elevation">The elevation.</param>
	/// <returns>The shadow offset, with y pointing down.</returns>
	private static Vector GetShadowOffset(double angle, int elevation)
	{
		var radians = angle * Math.PI / 180d;
		var distance = Math.Max(0, elevation) / 2d;
		return new Vector(Math.Round(Math.Cos(radians) * distance, 3), Math.Round(-Math.Sin(radians) * distance, 3));
	}

	/// <inheritdoc/>
	public override void Render(DrawingContext context)
	{
		var elevation = this.Elevation;
		var child = this.Child;
		if (!this.IsShadowEnabled || (elevation <= 0) || (child is { IsVisible: false }))
			return;

		var color = this.ShadowColor;
		var alpha = (byte)Math.Round(color.A * Math.Clamp(this.ShadowOpacity, 0d, 1d));
		var offset = GetShadowOffset(ShadowAngle, elevation);
		var shadow = new BoxShadow
		{
			OffsetX = offset.X,
			OffsetY = offset.Y,
			Blur = elevation,
			Color = Color.FromArgb(alpha, color.R, color.G, color.B),
		};

		var cornerRadius = child switch
		{
			Border border => border.CornerRadius,
			ContentPresenter presenter => presenter.CornerRadius,
			TemplatedControl control => control.CornerRadius,
			_ => default,
		};

		var rect = child?.Bounds ?? new Rect(this.Bounds.Size);
		context.DrawRectangle(null, null, new RoundedRect(rect, cornerRadius), new BoxShadows(shadow));
	}
}
