using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;

namespace QuaneniaSoftware.Avalonia.Tests;

/// <summary>
/// Acts on controls as a user would, through the headless window's input.
/// </summary>
internal static class TestHelpers
{
	/// <summary>
	/// Shows the window and lets it lay out.
	/// </summary>
	public static T ShowAndLayout<T>(this T window) where T : Window
	{
		window.Show();
		Dispatcher.UIThread.RunJobs();
		return window;
	}

	/// <summary>
	/// Clicks the middle of a control with the left mouse button.
	/// </summary>
	public static void Click(this Window window, Visual target)
	{
		var point = target.TranslatePoint(new Point(target.Bounds.Width / 2, target.Bounds.Height / 2), window)!.Value;
		window.MouseDown(point, MouseButton.Left);
		window.MouseUp(point, MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
	}
}
