using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Themes.Fluent;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace Example;

/// <summary>
/// The example application: the Fluent theme with the QuaneniaSoftware <see cref="ModernTheme"/> on top.
/// </summary>
public class App : Application
{
	public override void Initialize()
	{
		this.Styles.Add(new FluentTheme());
		this.Styles.Add(new ModernTheme());
	}

	public override void OnFrameworkInitializationCompleted()
	{
		if (this.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
			desktop.MainWindow = new MainWindow();
		base.OnFrameworkInitializationCompleted();
	}
}
