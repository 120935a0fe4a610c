using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Xunit;

namespace QuaneniaSoftware.Avalonia.Tests;

public class DockingTests
{
	private sealed record Site(Window Window, DockSite DockSite, ToolWindowContainer Tools, ToolWindow Solution, ToolWindow Properties, TabbedMdiContainer Docs, DocumentWindow Doc1, DocumentWindow Doc2);

	private static Site ShowSite()
	{
		var solution = new ToolWindow { Title = "Solution", Content = new TextBox { Text = "s" } };
		var properties = new ToolWindow { Title = "Properties", Content = new TextBox { Text = "p" } };
		var doc1 = new DocumentWindow { Title = "Doc1", Content = new TextBox { Text = "1" } };
		var doc2 = new DocumentWindow { Title = "Doc2", Content = new TextBox { Text = "2" } };
		var tools = new ToolWindowContainer { Windows = { solution, properties } };
		var docs = new TabbedMdiContainer { Windows = { doc1, doc2 } };
		var dockSite = new DockSite
		{
			Content = new SplitContainer
			{
				Children = { tools, new Workspace { Content = new TabbedMdiHost { Child = docs } } },
			},
		};
		var window = new Window { Width = 800, Height = 500, Content = dockSite };
		window.ShowAndLayout();
		return new Site(window, dockSite, tools, solution, properties, docs, doc1, doc2);
	}

	[AvaloniaFact]
	public void Probe()
	{
		var s = ShowSite();
		Assert.True(s.Solution.IsEffectivelyVisible);
		Assert.Equal(s.DockSite, s.Solution.DockSite);
		Assert.True(s.Doc1.IsEffectivelyVisible);
		Assert.True(s.Tools.Bounds.Width > 100);
		Assert.True(s.Solution.Close());
		Dispatcher.UIThread.RunJobs();
		Assert.False(s.Solution.IsOpen);
		Assert.Null(s.Solution.ParentContainer);
		Assert.Equal(new[] { s.Properties }, s.Tools.Windows);
		Assert.True(s.Properties.Close());
		Dispatcher.UIThread.RunJobs();
		Assert.False(s.Tools.IsVisible);
		s.Solution.Open();
		Dispatcher.UIThread.RunJobs();
		Assert.Same(s.Tools, s.Solution.ParentContainer);
		s.Properties.Activate();
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(new[] { s.Solution, s.Properties }, s.Tools.Windows);
		Assert.True(s.Properties.IsActive);
		Assert.Same(s.Properties, s.Tools.SelectedWindow);
		s.Doc1.Close();
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(new[] { s.Doc2 }, s.Docs.Windows);
		Assert.Null(s.Doc1.DockSite);
	}
}
public class DockingProbe
{
	[AvaloniaTheory]
	[InlineData("AutoHide")]
	[InlineData("Float")]
	[InlineData("DockAsDocument")]
	public void Probe3(string Name)
	{
		var window = new Example.MainWindow().ShowAndLayout();
		var site = window.DockSite;
		var tools = window.FundamentalsWindow.ParentContainer!;
		var log = "";
		site.DockingMenuOpening += (_, e) => log += "menu:" + e.Kind + ":" + string.Join(",", e.Menu.Items.OfType<MenuItem>().Select(i => i.Name)) + ";";
		var title = tools.GetVisualDescendants().OfType<TitleBarPanel>().First();
		var p = title.TranslatePoint(new Point(60, 8), window)!.Value;
		window.MouseDown(p, MouseButton.Right);
		window.MouseUp(p, MouseButton.Right);
		Dispatcher.UIThread.RunJobs();
		log += "popups:" + string.Join(",", window.GetVisualDescendants().OfType<MenuItem>().Select(m => m.Name)) + ";";
		var tl = TopLevel.GetTopLevel(window)!;
		log += "overlay:" + string.Join(",", global::Avalonia.Controls.Primitives.OverlayLayer.GetOverlayLayer(window)?.Children.Select(c => c.GetType().Name) ?? []) + ";";
		var item = window.GetVisualDescendants().OfType<MenuItem>().First(m => m.Name == Name);
		window.Click(item);
		Dispatcher.UIThread.RunJobs();
		var w = window.FundamentalsWindow;
		log += $"state:{w.GetStateValue()} open:{w.IsOpen} host:{w.DockHost == site.PrimaryDockHost} floating:{w.IsFloating} cont:{w.ParentContainer?.GetType().Name} left:{site.PrimaryDockHost.AutoHideLeftContainers.Count} right:{site.PrimaryDockHost.AutoHideRightContainers.Count} floats:{site.FloatingDockHosts.Count()} canvas:{window.GetVisualDescendants().OfType<Canvas>().FirstOrDefault(c => c.Name == "PART_FloatingWindowCanvas")?.Children.Count};";
		log += "child:" + site.PrimaryDockHost.Child?.GetType().Name + ";";
		var group = window.GetVisualDescendants().OfType<AutoHideTabGroup>().FirstOrDefault();
		if (group != null) { window.Click(group); log += $"back:{w.GetStateValue()} same:{w.ParentContainer == tools} vis:{tools.IsVisible} w:{tools.Bounds.Width};"; }
		Assert.Fail(log);
	}
}
