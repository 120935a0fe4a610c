namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Specifies how densely the user interface is laid out.
/// </summary>
public enum UserInterfaceDensity
{
	/// <summary>Compact: less spacing.</summary>
	Compact,

	/// <summary>Normal spacing.</summary>
	Normal,

	/// <summary>Spacious: more spacing.</summary>
	Spacious,
}
