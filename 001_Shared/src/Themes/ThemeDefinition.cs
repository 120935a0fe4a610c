namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Describes the settings of a <see cref="ModernTheme"/>.
/// </summary>
public class ThemeDefinition
{
	/// <summary>Gets or sets the density of the user interface.</summary>
	public UserInterfaceDensity UserInterfaceDensity { get; set; } = UserInterfaceDensity.Normal;
}
