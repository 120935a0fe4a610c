using Avalonia;
using Avalonia.Headless;
using QuaneniaSoftware.Avalonia.Tests;

[assembly: AvaloniaTestApplication(typeof(TestAppBuilder))]

namespace QuaneniaSoftware.Avalonia.Tests;

/// <summary>
/// The headless test application: the example's <see cref="Example.App"/> (Fluent theme and ModernTheme).
/// </summary>
public class TestAppBuilder
{
	/// <summary>
	/// Runs the example application on the headless platform, so tests need no display.
	/// </summary>
	public static AppBuilder BuildAvaloniaApp()
		=> AppBuilder.Configure<Example.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
