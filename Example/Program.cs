using Avalonia;

namespace Example;

/// <summary>
/// Starts the example application.
/// </summary>
public static class Program
{
	[System.STAThread]
	public static void Main(string[] args)
		=> BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

	/// <summary>
	/// Builds the application, as the designer and the tests do too.
	/// </summary>
	public static AppBuilder BuildAvaloniaApp()
		=> AppBuilder.Configure<App>().UsePlatformDetect().WithInterFont().LogToTrace();
}
