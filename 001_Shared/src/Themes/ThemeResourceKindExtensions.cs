namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Provides extension methods for <see cref="ThemeResourceKind"/>.
/// </summary>
public static class ThemeResourceKindExtensions
{
	/// <summary>
	/// Gets the key under which the theme resources hold the resource.
	/// </summary>
	/// <param name="kind">The resource kind.</param>
	/// <returns>The resource key.</returns>
	public static object ToResourceKey(this ThemeResourceKind kind) => kind switch
	{
		ThemeResourceKind.ScrollBarThickness => "ScrollBarSize", // Fluent theme's key
		_ => kind.ToString(),
	};
}
