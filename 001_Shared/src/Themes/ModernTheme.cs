using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using System.IO;
using System.Reflection;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Styling;

namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Provides the control themes of the QuaneniaSoftware controls; add it to <c>Application.Styles</c> after the Fluent theme.
/// </summary>
/// <remarks>
/// It merges the <c>src/Themes/Generic.axaml</c> resource dictionary of the Shared assembly and, where the application
/// references them, of the Bars and Docking assemblies.
/// </remarks>
public class ModernTheme : Styles
{
	private static readonly string[] AssemblyNames = { "QuaneniaSoftware.Avalonia.Shared", "QuaneniaSoftware.Avalonia.Bars", "QuaneniaSoftware.Avalonia.Docking" };

	/// <summary>
	/// Initializes a new instance of the <see cref="ModernTheme"/> class.
	/// </summary>
	public ModernTheme()
	{
		foreach (var assemblyName in AssemblyNames)
		{
			try
			{
				Assembly.Load(assemblyName);
			}
			catch (FileNotFoundException)
			{
				continue;
			}
			var baseUri = new Uri($"avares://{assemblyName}/");
			this.Resources.MergedDictionaries.Add(new ResourceInclude(baseUri) { Source = new Uri(baseUri, "src/Themes/Generic.axaml") });
		}
	}

	/// <summary>
	/// Gets or sets the settings of the theme.
	/// </summary>
	public ThemeDefinition? Definition { get; set; }

	/// <summary>
	/// Finds the <see cref="ModernTheme"/> in the styles of the current application.
	/// </summary>
	/// <param name="theme">The theme, if found.</param>
	/// <returns>Whether the application uses the theme.</returns>
	public static bool TryGetCurrent([NotNullWhen(true)] out ModernTheme? theme)
	{
		theme = Application.Current?.Styles.OfType<ModernTheme>().FirstOrDefault();
		return theme is not null;
	}
}
