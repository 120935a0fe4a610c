/*
 * Headless tests that drive a dock site with simulated mouse and keyboard input and check its
 * state: auto-hide popups, document grids of tab groups, the windowed MDI host, the Ctrl+Tab
 * switcher and automation peers. Each test builds a new site with ShowSite, which puts a tool
 * container beside a workspace holding four tabbed documents. Timed behaviour, such as the popup
 * open and close delays, is awaited with WaitFor, which runs dispatcher frames. Posted work is
 * flushed with RunJobs, and UpdateLayout is called before bounds are read.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Xunit;
using static QuaneniaSoftware.Avalonia.Tests.TestHelpers;

namespace QuaneniaSoftware.Avalonia.Tests;

public class DockingAutoHideMdiTests
{
	#region Helpers

	/// <summary>
	/// Holds the controls ShowSite builds so tests can reach them by role; Docs keeps the four
	/// documents in their first tab order, Doc1 to Doc4.
	/// </summary>
	private sealed record Site(Window Window, DockSite DockSite, ToolWindowContainer Tools, ToolWindow Solution, ToolWindow Properties, TabbedMdiHost Mdi, DocumentWindow[] Docs);

	/// <summary>A dock site as the example builds it: a tool container beside a workspace of four documents.</summary>
	private static Site ShowSite()
	{
		// Each tool gets a TextBox as content, so a test can click inside a tool to focus it and
		// make it active.
		ToolWindow Tool(string title) => new() { Title = title, Content = new TextBox { Text = title } };
		var docs = Enumerable.Range(1, 4).Select(i => new DocumentWindow { Title = "Doc" + i, Content = new TextBox { Text = "Doc" + i } }).ToArray();
		var (solution, properties) = (Tool("Solution"), Tool("Properties"));
		var tools = new ToolWindowContainer { Windows = { solution, properties } };
		var container = new TabbedMdiContainer();
		foreach (var doc in docs)
			container.Windows.Add(doc);
		var mdi = new TabbedMdiHost { Child = container };
		// Short open and close delays keep the hover steps well inside WaitFor's default budget of
		// 50 frames of 20 ms each.
		var dockSite = new DockSite { Content = new SplitContainer { Children = { tools, new Workspace { Content = mdi } } }, AutoHidePopupOpenDelay = 100, AutoHidePopupCloseDelay = 100 };
		var window = new Window { Width = 800, Height = 500, Content = dockSite }.ShowAndLayout();
		return new Site(window, dockSite, tools, solution, properties, mdi, docs);
	}

	/// <summary>Runs the dispatcher (its timers included) until the condition holds; returns it.</summary>
	private static bool WaitFor(Func<bool> condition, int frames = 50)
	{
		// The condition is checked before every frame, so a condition that already holds costs no
		// frames. Each frame is a nested dispatcher loop that a one-shot 20 ms timer ends, and
		// other timers that fall due meanwhile, such as the popup delays, fire too.
		for (var i = 0; i < frames && !condition(); i++)
		{
			var frame = new DispatcherFrame();
			DispatcherTimer.RunOnce(() => frame.Continue = false, TimeSpan.FromMilliseconds(20));
			Dispatcher.UIThread.PushFrame(frame);
		}

		// The condition is checked once more so a change made during the last frame still counts.
		// A timeout returns false instead of throwing, so Assert.False(WaitFor(..., 10)) checks
		// that something did not happen within about 200 ms.
		return condition();
	}

	/// <summary>
	/// Finds an edge tab by its string content across all auto-hide tab groups; First throws if no
	/// tab has that title.
	/// </summary>
	private static ContentControl AutoHideTab(Window window, string title)
		=> window.GetVisualDescendants().OfType<AutoHideTabGroup>().SelectMany(x => x.GetVisualDescendants().OfType<ContentControl>()).First(x => x.Content as string == title);

	/// <summary>
	/// Only containers that hold windows count as tab groups, so a container emptied by a move is
	/// left out of the count.
	/// </summary>
	private static TabbedMdiContainer[] Groups(Site site)
		=> site.Mdi.GetVisualDescendants().OfType<TabbedMdiContainer>().Where(x => x.Windows.Count > 0).ToArray();

	#endregion // Helpers

	#region Jobs

	[AvaloniaFact]
	public void Auto_hidden_tools_slide_out_from_their_edge_tab_resize_by_the_splitter_and_dock_back()
	{
		var site = ShowSite();
		// The toggle hides the whole tool container, so both tools end up in the single left
		// auto-hide container.
		site.Window.Click(Part<Button>(site.Tools, "PART_ToggleAutoHideButton"));
		var host = site.DockSite.PrimaryDockHost;
		var container = host.AutoHideLeftContainers.Single();
		Assert.Equal(DockingWindowState.AutoHide, site.Solution.GetStateValue());

		// Hovering the tab opens the popup after the delay; the container slides out from the left edge
		var tab = AutoHideTab(site.Window, "Properties");
		site.Window.MouseMove(Center(tab, site.Window));
		// Right after the hover the popup is still closed, because opening waits for the open
		// delay.
		Assert.False(host.IsAutoHidePopupOpen);
		Assert.True(WaitFor(() => host.AutoHidePopupToolWindow == site.Properties));
		site.Window.UpdateLayout();
		var popup = host.AutoHidePopup;
		Assert.True(popup.IsVisible && container.IsEffectivelyVisible);
		// The popup's width is the tool's remembered auto-hide width plus the splitter strip on
		// its inner edge.
		Assert.Equal(site.Properties.ContainerAutoHideSize.Width + host.SplitterSize, popup.Bounds.Width);
		Assert.Equal(HorizontalAlignment.Left, popup.HorizontalAlignment);

		// The splitter on its inner edge resizes it and remembers the size
		var splitter = popup.GetVisualDescendants().OfType<Border>().First(x => x.Cursor is not null);
		// The drag runs 60 px outward, so the remembered width becomes the starting width plus 60,
		// which gives 310.
		var start = Center(splitter, site.Window);
		site.Window.MouseDown(start, MouseButton.Left);
		site.Window.MouseMove(start + new Point(60, 0));
		site.Window.MouseUp(start + new Point(60, 0), MouseButton.Left);
		site.Window.UpdateLayout();
		Assert.Equal(310, site.Properties.ContainerAutoHideSize.Width);
		Assert.Equal(310 + host.SplitterSize, popup.Bounds.Width);

		// Leaving the popup closes it after the delay
		site.Window.MouseMove(new Point(700, 400));
		Assert.True(WaitFor(() => !host.IsAutoHidePopupOpen));
		Assert.False(popup.IsVisible);

		// A click opens it too; the Dock command puts the windows back where they were
		site.Window.Click(AutoHideTab(site.Window, "Solution"));
		Assert.True(WaitFor(() => host.AutoHidePopupToolWindow == site.Solution));
		// Docking through the container's command closes the popup at once, without the close
		// delay.
		container.DockCommand.Execute(null);
		Assert.False(host.IsAutoHidePopupOpen);
		Assert.Same(site.Tools, site.Solution.ParentContainer);
		Assert.Equal(DockingWindowState.Docked, site.Properties.GetStateValue());
		// The left auto-hide containers may remain, but none of them holds a window any more.
		Assert.Empty(host.AutoHideLeftContainers.SelectMany(x => x.Windows));

		// Hidden to the bottom edge, a tool has its tab there and slides up from it
		site.DockSite.GetLayoutManager().AutoHideTool(site.Properties, Dock.Bottom);
		// The layout change is posted, so the queued jobs run before the bottom containers are
		// checked.
		Dispatcher.UIThread.RunJobs();
		Assert.Same(site.Properties.ParentContainer, host.AutoHideBottomContainers.Single());
		site.Window.Click(AutoHideTab(site.Window, "Properties"));
		Assert.True(WaitFor(() => host.AutoHidePopupToolWindow == site.Properties));
		Assert.Equal(VerticalAlignment.Bottom, popup.VerticalAlignment);
	}

	[AvaloniaFact]
	public void Documents_split_into_a_grid_of_tab_groups_move_between_them_and_merge_back()
	{
		var site = ShowSite();
		// With a maximum of 4 groups along the orientation and four documents, each document gets
		// a group of its own, in document order.
		site.DockSite.ArrangeDocumentsInGrid(Orientation.Horizontal, 4);
		site.Window.UpdateLayout();
		var groups = Groups(site);
		Assert.Equal(4, groups.Length);
		Assert.All(groups, x => Assert.True(x.IsEffectivelyVisible && x.Bounds.Width > 0));
		Assert.Equal(site.Docs, groups.Select(x => x.Windows.Single()));

		// The first document's tab menu moves it into the next group
		var tab = groups[0].GetVisualDescendants().OfType<DockingWindowContainerTabItem>().First();
		var point = Center(tab, site.Window);
		// A right press and release on the tab opens its context menu; RunJobs lets the menu open
		// before its items are searched.
		site.Window.MouseDown(point, MouseButton.Right);
		site.Window.MouseUp(point, MouseButton.Right);
		Dispatcher.UIThread.RunJobs();
		site.Window.Click(site.Window.GetVisualDescendants().OfType<MenuItem>().First(x => x.Name == "MoveToNextTabGroup"));
		site.Window.UpdateLayout();
		// Doc1's old group is now empty and Groups skips it, so three groups remain and the second
		// group holds Doc1.
		Assert.Equal(3, Groups(site).Length);
		Assert.Same(groups[1], site.Docs[0].ParentContainer);

		// Consolidating merges every group into one container, which replaces the grid as the
		// host's direct child.
		site.DockSite.ConsolidateMdiDocuments();
		site.Window.UpdateLayout();
		var group = Assert.Single(Groups(site));
		Assert.Same(group, site.Mdi.Child);
		Assert.Equal(4, group.Windows.Count);
	}

	[AvaloniaFact]
	public void A_standard_mdi_host_shows_the_documents_as_windows_that_activate_and_close_them()
	{
		var site = ShowSite();
		// Swapping the workspace's host moves the documents into the new StandardMdiHost, where
		// they show as WindowControls.
		var workspace = (Workspace)site.Mdi.Parent!;
		var host = new StandardMdiHost();
		workspace.Content = host;
		site.Window.UpdateLayout();
		var windows = host.GetVisualDescendants().OfType<WindowControl>().ToArray();
		Assert.Equal(new[] { "Doc1", "Doc2", "Doc3", "Doc4" }, windows.Select(x => x.Title));
		Assert.IsType<StandardMdiPanel>(windows[0].GetVisualParent());
		Assert.Equal(DockingWindowState.Document, site.Docs[0].GetStateValue());
		Assert.Equal(24, windows[1].Bounds.Left);

		// Clicking inside Doc4 activates it and raises its window above the others.
		site.Window.Click(site.Docs[3].Content as Control);
		Assert.Same(site.Docs[3], site.DockSite.ActiveWindow);
		Assert.True(windows[3].ZIndex > windows[2].ZIndex);

		windows[0].WindowState = WindowState.Maximized;
		site.Window.UpdateLayout();
		Assert.Equal(host.Bounds.Size, windows[0].Bounds.Size);

		// Closing a window closes its document as well, leaving three windows.
		windows[2].Close();
		site.Window.UpdateLayout();
		Assert.False(site.Docs[2].IsOpen);
		Assert.Equal(3, host.GetVisualDescendants().OfType<WindowControl>().Count());

		// Back to tabs: the open documents move with the host
		workspace.Content = new TabbedMdiHost();
		site.Window.UpdateLayout();
		// The new TabbedMdiHost takes over the three documents that are still open.
		Assert.Equal(3, ((TabbedMdiHost)workspace.Content).GetDocuments().Count);
	}

	[AvaloniaFact]
	public void Ctrl_tab_opens_the_switcher_tab_moves_its_selection_and_releasing_ctrl_activates_the_window()
	{
		var site = ShowSite();

		// With the focus nowhere too; Esc closes it without a change
		site.Window.KeyPress(Key.Tab, RawInputModifiers.Control, PhysicalKey.Tab, null);
		Assert.NotNull(site.DockSite.GetOpenSwitcher());
		site.Window.KeyPress(Key.Escape, RawInputModifiers.Control, PhysicalKey.Escape, null);
		Assert.Null(site.DockSite.GetOpenSwitcher());

		site.Window.Click(site.Docs[0].Content as Control);
		Assert.Same(site.Docs[0], site.DockSite.ActiveWindow);

		site.Window.KeyPress(Key.Tab, RawInputModifiers.Control, PhysicalKey.Tab, null);
		var switcher = site.DockSite.GetOpenSwitcher();
		Assert.NotNull(switcher);
		var items = switcher!.GetGrid().Children.OfType<StandardSwitcherItem>().ToArray();
		// Tools are listed first in column 0 and documents in column 1. The preselected item is
		// index 3 (Doc2), the one after the active Doc1, and the active window does not change
		// while the switcher is open.
		Assert.Equal(new[] { "Solution", "Properties", "Doc1", "Doc2", "Doc3", "Doc4" }, items.Select(x => ((DockingWindow)x.Content!).Title));
		Assert.Equal(new[] { 0, 0, 1, 1, 1, 1 }, items.Select(Grid.GetColumn));
		Assert.True(items[3].IsSelected && items[3].IsEffectivelyVisible);
		Assert.Same(site.Docs[0], site.DockSite.ActiveWindow);

		// The selection moves from index 3 to 4 on Tab, back to 3 on Shift+Tab and to 4 again, so
		// Doc3 ends up selected.
		site.Window.KeyPress(Key.Tab, RawInputModifiers.Control, PhysicalKey.Tab, null);
		site.Window.KeyPress(Key.Tab, RawInputModifiers.Control | RawInputModifiers.Shift, PhysicalKey.Tab, null);
		site.Window.KeyPress(Key.Tab, RawInputModifiers.Control, PhysicalKey.Tab, null);
		Assert.Equal(new[] { 4 }, items.Select((x, i) => (x, i)).Where(x => x.x.IsSelected).Select(x => x.i));

		// Releasing Ctrl closes the switcher and activates the selected window, which is also
		// selected in its tab container.
		site.Window.KeyRelease(Key.LeftCtrl, RawInputModifiers.None, PhysicalKey.ControlLeft, null);
		Dispatcher.UIThread.RunJobs();
		Assert.Null(site.DockSite.GetOpenSwitcher());
		Assert.Same(site.Docs[2], site.DockSite.ActiveWindow);
		Assert.Same(site.Docs[2], ((TabbedMdiContainer)site.Docs[2].ParentContainer!).SelectedWindow);
	}

	[AvaloniaFact]
	public void Automation_peers_list_the_auto_hide_tabs_popup_switcher_items_and_classic_documents()
	{
		var site = ShowSite();
		// Activating Properties while its container is auto-hidden opens the popup, so the host's
		// peer lists the popup as well as the tab group.
		site.Tools.AutoHideCommand.Execute(null);
		site.Properties.Activate();
		Dispatcher.UIThread.RunJobs();
		var hostPeer = ControlAutomationPeer.CreatePeerForElement(site.DockSite.PrimaryDockHost);
		var children = hostPeer.GetChildren();
		Assert.Contains(children, x => x.GetClassName() == nameof(AutoHideTabGroup));
		Assert.Contains(children, x => ((ControlAutomationPeer)x).Owner == site.DockSite.PrimaryDockHost.AutoHidePopup);

		site.Window.Click(site.Docs[0].Content as Control);
		site.Window.KeyPress(Key.Tab, RawInputModifiers.Control, PhysicalKey.Tab, null);
		var switcherPeer = ControlAutomationPeer.CreatePeerForElement(site.DockSite.GetOpenSwitcher()!);
		var itemPeers = switcherPeer.GetChildren();
		Assert.Equal("Solution", itemPeers[0].GetName());
		// The switcher's selection provider reports exactly one item; invoking that item activates
		// its window, just as releasing Ctrl does.
		var selected = Assert.Single(switcherPeer.GetProvider<ISelectionProvider>()!.GetSelection());
		((IInvokeProvider)selected).Invoke();
		Dispatcher.UIThread.RunJobs();
		Assert.Same(((StandardSwitcherItem)((ControlAutomationPeer)selected).Owner).Content, site.DockSite.ActiveWindow);

		var host = new StandardMdiHost();
		((Workspace)site.Mdi.Parent!).Content = host;
		site.Window.UpdateLayout();
		// Order() is applied because only the set of document peers is checked, not the order they
		// come in.
		Assert.Equal(new[] { "Doc1", "Doc2", "Doc3", "Doc4" }, ControlAutomationPeer.CreatePeerForElement(host).GetChildren().Select(x => ((DockingWindow)((ControlAutomationPeer)x).Owner).Title).Order());
	}

	[AvaloniaFact]
	public void Ctrl_tab_in_a_tool_window_opens_the_switcher_and_leaves_the_tools_tabs_alone()
	{
		var site = ShowSite();
		// The click focuses the TextBox inside Solution, so Ctrl+Tab is pressed inside the tool
		// container.
		site.Window.Click((Control)site.Solution.Content!);

		site.Window.KeyPress(Key.Tab, RawInputModifiers.Control, PhysicalKey.Tab, null);

		Assert.NotNull(site.DockSite.GetOpenSwitcher());
		// Solution stays the selected tab, so Ctrl+Tab did not switch the tool container's tabs.
		Assert.Same(site.Solution, site.Tools.SelectedWindow);
	}

	[AvaloniaFact]
	public void A_tool_window_among_the_documents_has_a_tab_menu_whose_dock_takes_it_back_to_the_tools()
	{
		var site = ShowSite();
		// Puts Properties among the documents, where its tab carries a context menu of its own.
		site.DockSite.GetLayoutManager().DockAsDocument(site.Properties, null);
		Dispatcher.UIThread.RunJobs();
		var tab = site.Mdi.GetVisualDescendants().OfType<DockingWindowContainerTabItem>().Single(x => x.Content == site.Properties);

		var point = Center(tab, site.Window);
		site.Window.MouseDown(point, MouseButton.Right);
		site.Window.MouseUp(point, MouseButton.Right);
		Dispatcher.UIThread.RunJobs();
		site.Window.Click(site.Window.GetVisualDescendants().OfType<MenuItem>().Single(x => x.Name == "Dock"));

		Assert.Equal(DockingWindowState.Docked, site.Properties.GetStateValue());
		Assert.Same(site.Tools, site.Properties.ParentContainer);
	}

	[AvaloniaFact]
	public void A_menu_opened_from_the_auto_hide_popup_keeps_it_open_and_its_dock_acts()
	{
		var site = ShowSite();
		site.Tools.AutoHideCommand.Execute(null);
		var host = site.DockSite.PrimaryDockHost;
		site.Window.Click(AutoHideTab(site.Window, "Solution"));
		Assert.True(WaitFor(() => host.AutoHidePopupToolWindow == site.Solution));
		site.Window.UpdateLayout();
		// Clicking inside Solution's content moves focus into the popup before the options menu is
		// opened.
		site.Window.Click((Control)site.Solution.Content!);

		site.Window.Click(Part<Button>(host.AutoHidePopup!, "PART_OptionsButton"));
		var dock = site.Window.GetVisualDescendants().OfType<MenuItem>().Single(x => x.Name == "Dock");
		site.Window.MouseMove(Center(dock, site.Window));
		// For 10 frames, which is longer than the 100 close delay, the popup stays open while the
		// pointer is on the menu item outside it.
		Assert.False(WaitFor(() => !host.IsAutoHidePopupOpen, 10));
		site.Window.Click(dock);

		Assert.Equal(DockingWindowState.Docked, site.Solution.GetStateValue());
	}

	#endregion // Jobs

	#region Rules

	[AvaloniaFact]
	public void The_popup_opens_on_hover_only_if_the_site_allows_it_leaving_early_cancels_it_and_a_suppressed_popup_stays_open()
	{
		var site = ShowSite();
		site.Tools.AutoHideCommand.Execute(null);
		var host = site.DockSite.PrimaryDockHost;
		// The controller drives the popup directly, without pointer events. The second argument of
		// Begin/EndAutoHide marks a forced request, as a click makes.
		var controller = host.GetAutoHidePopupController();

		// Leaving the tab before the open delay cancels the opening
		controller.BeginAutoHide(site.Solution, false);
		controller.EndAutoHide(site.Solution, false);
		// Ten frames cover about 200 ms, which is longer than the open delay, so a pending open
		// would have happened by then.
		Assert.False(WaitFor(() => host.IsAutoHidePopupOpen, 10));

		// Without hover opening, only a forced (clicked) request opens it
		site.DockSite.AutoHidePopupOpensOnMouseHover = false;
		controller.BeginAutoHide(site.Solution, false);
		Assert.False(WaitFor(() => host.IsAutoHidePopupOpen, 10));
		controller.BeginAutoHide(site.Solution, true);
		Assert.True(WaitFor(() => host.AutoHidePopupToolWindow == site.Solution));

		// Suppressed (while interacting) it outlasts the close delay; resumed, it closes
		controller.EndAutoHide(site.Solution, true);
		controller.SuppressAutoHide();
		Assert.False(WaitFor(() => !host.IsAutoHidePopupOpen, 10));
		controller.ResumeAutoHide();
		Assert.True(WaitFor(() => !host.IsAutoHidePopupOpen));

		// Focus inside keeps it open when the pointer leaves; focus elsewhere closes it
		controller.BeginAutoHide(site.Solution, true);
		Assert.True(WaitFor(() => host.IsAutoHidePopupOpen));
		site.Window.UpdateLayout();
		site.Window.Click((Control)site.Solution.Content!);
		site.Window.MouseMove(new Point(700, 400));
		Assert.False(WaitFor(() => !host.IsAutoHidePopupOpen, 10));
		site.Window.Click((Control)site.Docs[0].Content!);
		Assert.True(WaitFor(() => !host.IsAutoHidePopupOpen));
	}

	[AvaloniaFact]
	public void The_grid_has_at_most_the_square_root_of_the_documents_and_the_maximum_groups_along_the_orientation()
	{
		var site = ShowSite();
		// Four documents along a vertical orientation give a 2 by 2 grid: a vertical split of two
		// horizontal splits with two groups each.
		site.DockSite.ArrangeDocumentsInGrid(Orientation.Vertical, 4);
		var outer = Assert.IsType<SplitContainer>(site.Mdi.Child);
		Assert.Equal(Orientation.Vertical, outer.Orientation);
		Assert.Equal(new[] { 2, 2 }, outer.Children.OfType<SplitContainer>().Select(x => x.Children.Count));
		Assert.All(outer.Children.OfType<SplitContainer>(), x => Assert.Equal(Orientation.Horizontal, x.Orientation));

		site.DockSite.ConsolidateMdiDocuments();
		// A maximum of 1 along the horizontal orientation puts all four groups in a single column,
		// so they all share one Left.
		site.DockSite.ArrangeDocumentsInGrid(Orientation.Horizontal, 1);
		site.Window.UpdateLayout();
		Assert.Equal(4, Groups(site).Length);
		Assert.Single(Groups(site).Select(x => x.Bounds.Left).Distinct());
	}

	#endregion // Rules
}
