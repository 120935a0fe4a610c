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
	[AvaloniaFact]
	public void Probe4()
	{
		var window = new Example.MainWindow().ShowAndLayout();
		var site = window.DockSite;
		var log = "";
		var w = window.FundamentalsWindow;
		var tools = w.ParentContainer!;
		site.CreateDockingMenu(w).Items.OfType<MenuItem>().First(x => x.Name == "Float").Command!.Execute(null);
		Dispatcher.UIThread.RunJobs();
		var fc = w.ParentContainer!;
		var title = fc.GetVisualDescendants().OfType<TitleBarPanel>().First();
		var fwc = fc.FindAncestorOfType<FloatingWindowControl>();
		log += $"floating {w.IsFloating} kind={w.DockHost.LayoutKind} fwc={fwc != null} state={fwc?.WindowState};";
		var p = title.TranslatePoint(new Point(30, 8), window)!.Value;
		window.MouseDown(p, MouseButton.Left); window.MouseUp(p, MouseButton.Left);
		window.MouseDown(p, MouseButton.Left); window.MouseUp(p, MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		log += $" after dbl state={fwc?.WindowState};";
		site.FloatingToolWindowContainerTitleBarDoubleClickMode = FloatingWindowTitleBarDoubleClickMode.Dock;
		p = title.TranslatePoint(new Point(30, 8), window)!.Value;
		window.MouseDown(p, MouseButton.Left); window.MouseUp(p, MouseButton.Left);
		window.MouseDown(p, MouseButton.Left); window.MouseUp(p, MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		log += $" after dock floating={w.IsFloating} same={w.ParentContainer == tools} idx={w.GetIndexInContainer()} floats={site.FloatingDockHosts.Count()} canvas={window.GetVisualDescendants().OfType<Canvas>().First(c => c.Name == "PART_FloatingWindowCanvas").Children.Count};";
		Assert.Fail(log);
	}
}
