using System;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Styling;

namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Provides the control themes of the QuaneniaSoftware controls; add it to <c>Application.Styles</c> after the Fluent theme.
/// </summary>
public class ModernTheme : Styles
{
	private static readonly Uri BaseUri = new("avares://QuaneniaSoftware.Avalonia.Shared/");

	/// <summary>
	/// Initializes a new instance of the <see cref="ModernTheme"/> class.
	/// </summary>
	public ModernTheme()
	{
		foreach (var name in new[] { "InfoBar" })
			this.Resources.MergedDictionaries.Add(new ResourceInclude(BaseUri) { Source = new Uri($"avares://QuaneniaSoftware.Avalonia.Shared/src/Themes/{name}.axaml") });
	}
}
