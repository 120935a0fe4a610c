namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Provides the layout settings that sizes in the control themes derive from.
/// </summary>
public class LayoutSettings
{
	/// <summary>
	/// Gets the shared instance.
	/// </summary>
	public static LayoutSettings Instance { get; } = new();

	/// <summary>
	/// Gets or sets the unit (in pixels) that spacing and sizes are multiples of; <c>4</c> by default.
	/// </summary>
	public double ScaleUnit { get; set; } = 4;

	/// <summary>
	/// Gets or sets the density of the user interface.
	/// </summary>
	public UserInterfaceDensity UserInterfaceDensity { get; set; } = UserInterfaceDensity.Normal;

	/// <summary>
	/// Scales a value in units to pixels.
	/// </summary>
	/// <param name="value">The value in units.</param>
	/// <param name="scaleUnit">The unit to use instead of <see cref="ScaleUnit"/>.</param>
	/// <returns>The value in pixels.</returns>
	public double ScaleDouble(double value, double? scaleUnit = null) => value * (scaleUnit ?? this.ScaleUnit);
}
