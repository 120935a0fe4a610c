using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Example;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using System.Linq;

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
		// Showing only queues layout, and running the jobs gives the controls their bounds before
		// callers measure them.
		Dispatcher.UIThread.RunJobs();
		return window;
	}

	/// <summary>
	/// Clicks the middle of a control with the left mouse button.
	/// </summary>
	public static void Click(this Window window, Visual target)
	{
		var point = Center(target, window);
		window.MouseDown(point, MouseButton.Left);
		window.MouseUp(point, MouseButton.Left);
		// Handlers and state changes set off by the click run as queued jobs, so they are run here
		// for the test to see their effects at once.
		Dispatcher.UIThread.RunJobs();
	}

	/// <summary>
	/// Returns the first descendant of a type, with the name where one is given (a template part).
	/// </summary>
	public static T Part<T>(Visual root, string? name = null) where T : Visual
		=> root.GetVisualDescendants().OfType<T>().First(c => name is null || (c as StyledElement)?.Name == name);

	/// <summary>
	/// Runs the queued jobs, render ticks and layout passes.
	/// </summary>
	public static void Settle(Window window)
	{
		// A render tick can change layout and a layout pass can queue more jobs, so a single round
		// may leave work pending.
		for (var i = 0; i < 3; i++)
		{
			Dispatcher.UIThread.RunJobs();
			AvaloniaHeadlessPlatform.ForceRenderTimerTick();
			window.UpdateLayout();
		}
	}

	/// <summary>
	/// Returns the middle of a control in the coordinates of another.
	/// </summary>
	public static Point Center(Visual target, Visual relativeTo)
		=> target.TranslatePoint(new Point(target.Bounds.Width / 2, target.Bounds.Height / 2), relativeTo)!.Value;

	/// <summary>
	/// Shows the example's ribbon at the top of a ribbon window.
	/// </summary>
	public static (RibbonWindow Window, ExampleRibbon View, Ribbon Ribbon) ShowRibbon()
	{
		var view = new ExampleRibbon();
		var window = new RibbonWindow { Width = 900, Height = 500, Content = new DockPanel { Children = { view, new Border() } } };
		// Docked at the top, the ribbon takes its own height and the Border fills the rest of the
		// window.
		DockPanel.SetDock(view, Dock.Top);
		window.ShowAndLayout();
		Settle(window);
		return (window, view, view.Ribbon);
	}
}
