using System;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Example;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using Xunit;

namespace QuaneniaSoftware.Avalonia.Tests;

/// <summary>
/// The quick access toolbar, application button, backstage, task tabs, recent documents and layout saving through the example's ribbon.
/// </summary>
public class RibbonQatBackstageTests
{
	private static (RibbonWindow Window, ExampleRibbon View, Ribbon Ribbon) ShowRibbon()
	{
		var view = new ExampleRibbon();
		var window = new RibbonWindow { Width = 900, Height = 500, Content = new DockPanel { Children = { view, new Border() } } };
		DockPanel.SetDock(view, Dock.Top);
		window.ShowAndLayout();
		Settle(window);
		return (window, view, view.Ribbon);
	}

	private static void Settle(Window window)
	{
		for (var i = 0; i < 3; i++)
		{
			Dispatcher.UIThread.RunJobs();
			AvaloniaHeadlessPlatform.ForceRenderTimerTick();
			window.UpdateLayout();
		}
	}

	private static T Part<T>(Visual parent, string? name = null) where T : Visual
		=> parent.GetVisualDescendants().OfType<T>().First(c => name is null || (c as Control)?.Name == name);

	private static BarButton Command(Visual parent, string key)
		=> parent.GetVisualDescendants().OfType<BarButton>().First(b => b.Key == key);

	// Right-clicks the middle of a control and returns the context menu the ribbon opened
	private static MenuFlyout RightClick(Window window, Ribbon ribbon, Control target)
	{
		MenuFlyout? menu = null;
		void OnOpening(object? s, BarMenuEventArgs e) => menu = e.Menu as MenuFlyout;
		ribbon.MenuOpening += OnOpening;
		var point = target.TranslatePoint(new Point(target.Bounds.Width / 2, target.Bounds.Height / 2), window)!.Value;
		window.MouseDown(point, MouseButton.Right);
		window.MouseUp(point, MouseButton.Right);
		Settle(window);
		ribbon.MenuOpening -= OnOpening;
		return menu!;
	}

	private static void ClickMenuItem(Window window, MenuFlyout menu, string key)
	{
		var item = menu.Items.OfType<BarMenuItem>().Single(m => m.Key == key);
		window.Click(item);
		Settle(window);
	}

	[AvaloniaFact]
	public void Quick_access_toolbar_sits_in_the_title_bar_and_takes_and_drops_commands()
	{
		var (window, _, ribbon) = ShowRibbon();
		var qat = Part<RibbonQuickAccessToolBar>(window);
		Assert.True(qat.IsInWindowTitleBar);
		Assert.IsType<RibbonQuickAccessToolBarHost>(qat.GetVisualParent());
		Assert.True(Command(qat, "Save").IsVisible);

		var added = 0;
		ribbon.QuickAccessToolBarItemAdded += (_, _) => added++;
		var menu = RightClick(window, ribbon, Command(ribbon, "Paste"));
		ClickMenuItem(window, menu, "AddToQuickAccessToolBar");
		Assert.Equal(1, added);
		var paste = Command(qat, "Paste");

		menu = RightClick(window, ribbon, paste);
		ClickMenuItem(window, menu, "RemoveFromQuickAccessToolBar");
		Assert.DoesNotContain(qat.GetVisualDescendants().OfType<BarButton>(), b => b.Key == "Paste");
	}
}
