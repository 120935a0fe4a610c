using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Themes.Fluent;
using QuaneniaSoftware.UI.Avalonia.Themes;
using QuaneniaSoftware.UI.Avalonia.Themes.Bars.Mvvm;

namespace Example;

/// <summary>
/// The example application: the Fluent theme with the QuaneniaSoftware <see cref="ModernTheme"/> on top, and the bar view-model templates.
/// </summary>
public class App : Application
{
	public override void Initialize()
	{
		this.Styles.Add(new FluentTheme());
		this.Styles.Add(new ModernTheme());
		this.Styles.Add(new BarsMvvmResources());
	}

	public override void OnFrameworkInitializationCompleted()
	{
		if (this.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
			desktop.MainWindow = new MainWindow();
		base.OnFrameworkInitializationCompleted();
	}
}
