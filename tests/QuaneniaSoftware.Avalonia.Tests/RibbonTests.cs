using System;
using System.Linq;
using Avalonia;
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
using Xunit.Abstractions;

namespace QuaneniaSoftware.Avalonia.Tests;

public class RibbonTests
{
	private readonly ITestOutputHelper output;

	public RibbonTests(ITestOutputHelper output) => this.output = output;

	// Shows the example's ribbon in a ribbon window
	private static (RibbonWindow Window, ExampleRibbon View, Ribbon Ribbon) ShowRibbon(double width = 900)
	{
		var view = new ExampleRibbon();
		var window = new RibbonWindow { Width = width, Height = 500, Content = new DockPanel { Children = { view, new Border() } } };
		DockPanel.SetDock(view, Dock.Top);
		window.ShowAndLayout();
		Dispatcher.UIThread.RunJobs();
		window.UpdateLayout();
		return (window, view, view.Ribbon);
	}

	[AvaloniaFact]
	public void Dump()
	{
		var (window, _, ribbon) = ShowRibbon();
		void Walk(Visual v, int d)
		{
			if (d > 30) return;
			this.output.WriteLine($"{new string(' ', d)}{v.GetType().Name} {(v as Control)?.Name} {v.Bounds} vis={v.IsVisible} {(v as TextBlock)?.Text}");
			foreach (var c in v.GetVisualChildren()) Walk(c, d + 1);
		}
		var cic = ribbon.GetVisualDescendants().OfType<RibbonContextualTabGroupItemsControl>().Single();
		this.output.WriteLine($"ctx count={cic.ItemCount} c0={cic.ContainerFromIndex(0)} tab={((RibbonTabItem)ribbon.Items[2]!).ContextualTabGroup} root={BarControlService.GetRootBarControl(cic)}");
		Walk(ribbon, 0);
	}
}
