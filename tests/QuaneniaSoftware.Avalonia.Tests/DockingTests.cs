/*
 * Headless Avalonia UI tests for the docking controls. ShowSite builds a fresh window per test,
 * with a tool container split beside a document workspace. Each test drives that window through
 * simulated mouse and keyboard input, docking-menu commands or the layout manager. It then checks
 * bounds, container membership, window states and raised events. After input or state changes the
 * tests pump the dispatcher or update layout before asserting, so that queued work has run. No
 * state is shared between tests.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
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
using static QuaneniaSoftware.Avalonia.Tests.TestHelpers;

namespace QuaneniaSoftware.Avalonia.Tests;

public class DockingTests
{
	#region Helpers

	/// <summary>A dock site with a tool container (Solution, Properties) beside a workspace of documents (Doc1, Doc2).</summary>
	private sealed record Site(Window Window, DockSite DockSite, ToolWindowContainer Tools, ToolWindow Solution, ToolWindow Properties, Workspace Workspace, TabbedMdiContainer Docs, DocumentWindow Doc1, DocumentWindow Doc2);

	/// <summary>
	/// Builds DockSite &gt; SplitContainer &gt; [tools, Workspace &gt; TabbedMdiHost &gt; docs] in
	/// an 800x500 window. Solution and Doc1 come first in their containers, and the first test
	/// relies on them being the visible selections. Every pane's content is a TextBox, which gives
	/// the keyboard-focus assertions a focusable element to land on.
	/// </summary>
	private static Site ShowSite()
	{
		ToolWindow Tool(string title) => new() { Title = title, Content = new TextBox { Text = title } };
		DocumentWindow Doc(string title) => new() { Title = title, Content = new TextBox { Text = title } };
		var (solution, properties, doc1, doc2) = (Tool("Solution"), Tool("Properties"), Doc("Doc1"), Doc("Doc2"));
		var tools = new ToolWindowContainer { Windows = { solution, properties } };
		var docs = new TabbedMdiContainer { Windows = { doc1, doc2 } };
		var workspace = new Workspace { Content = new TabbedMdiHost { Child = docs } };
		var dockSite = new DockSite { Content = new SplitContainer { Children = { tools, workspace } } };
		var window = new Window { Width = 800, Height = 500, Content = dockSite }.ShowAndLayout();
		return new Site(window, dockSite, tools, solution, properties, workspace, docs, doc1, doc2);
	}

	/// <summary>
	/// Keeps only effectively visible tab items, so tabs of hidden containers are excluded. The
	/// Header cast yields null for any header that is not a string.
	/// </summary>
	private static IEnumerable<string?> TabHeaders(Control container)
		=> container.GetVisualDescendants().OfType<DockingWindowContainerTabItem>().Where(x => x.IsEffectivelyVisible).Select(x => x.Header as string);

	/// <summary>
	/// Presses and releases the right button at the target's centre, converted to window
	/// coordinates. RunJobs then lets a context menu opened through the dispatcher appear before
	/// the caller inspects the menu items.
	/// </summary>
	private static void RightClick(Window window, Visual target)
	{
		var point = Center(target, window);
		window.MouseDown(point, MouseButton.Right);
		window.MouseUp(point, MouseButton.Right);
		Dispatcher.UIThread.RunJobs();
	}

	/// <summary>
	/// Two consecutive clicks on the same target; the title-bar tests depend on these being
	/// recognised as a double-click.
	/// </summary>
	private static void DoubleClick(Window window, Visual target)
	{
		window.Click(target);
		window.Click(target);
	}

	/// <summary>
	/// Returns the names of every MenuItem in the window's visual tree. The result is empty when no
	/// menu is shown, which the cancelled-menu check depends on.
	/// </summary>
	private static IEnumerable<string?> OpenMenuItems(Window window) => window.GetVisualDescendants().OfType<MenuItem>().Select(x => x.Name);

	#endregion // Helpers

	#region Jobs

	[AvaloniaFact]
	public void Dock_site_shows_titled_tabbed_tool_panes_beside_the_document_tabs_and_a_splitter_resizes_them()
	{
		var site = ShowSite();

		Assert.Equal("Solution", Part<TextBlock>(site.Tools, "PART_Title").Text);
		Assert.Equal(new[] { "Solution", "Properties" }, TabHeaders(site.Tools));
		Assert.Equal(new[] { "Doc1", "Doc2" }, TabHeaders(site.Docs));
		Assert.True(site.Solution.IsEffectivelyVisible && site.Doc1.IsEffectivelyVisible);
		Assert.True(site.Tools.Bounds.Right <= site.Workspace.Bounds.Left);

		// Only one splitter is hit-test visible here; Single would throw if the layout exposed
		// more or none.
		var splitter = site.Window.GetVisualDescendants().OfType<SplitContainerSplitter>().Single(x => x.IsHitTestVisible);
		var (toolsWidth, workspaceWidth) = (site.Tools.Bounds.Width, site.Workspace.Bounds.Width);
		var start = Center(splitter, site.Window);
		site.Window.MouseDown(start, MouseButton.Left);
		site.Window.MouseMove(start + new Vector(60, 0));
		site.Window.MouseUp(start + new Vector(60, 0), MouseButton.Left);
		Dispatcher.UIThread.RunJobs();

		// The 60 px drag must move exactly 60 px from the workspace to the tools, and the tools
		// container must also record the new width as its DockedSize.
		Assert.Equal(toolsWidth + 60, site.Tools.Bounds.Width);
		Assert.Equal(workspaceWidth - 60, site.Workspace.Bounds.Width);
		Assert.Equal(toolsWidth + 60, site.Tools.DockedSize.Width);

		// Squeezed below the panes' minimum sizes, the splitter can still be dragged
		site.Window.Width = 70;
		// At 70 px wide both panes are below their minimums; the drag must still work without the
		// tools overlapping the workspace.
		Settle(site.Window);
		start = Center(splitter, site.Window);
		site.Window.MouseDown(start, MouseButton.Left);
		site.Window.MouseMove(start + new Vector(5, 0));
		site.Window.MouseUp(start + new Vector(5, 0), MouseButton.Left);
		Assert.True(site.Tools.Bounds.Right <= site.Workspace.Bounds.Left);
	}

	[AvaloniaFact]
	public void Close_button_and_shift_escape_close_windows_with_cancelable_events_and_focus_goes_to_the_last_active_window()
	{
		var site = ShowSite();
		var events = new List<string>();
		var cancel = true;
		// The Closing handler reads the shared cancel flag. The first click is vetoed and the
		// second goes through, so events gets two Closing entries but only one Closed.
		site.DockSite.WindowsClosing += (_, e) => { events.Add("Closing:" + e.Windows.Single().Title); e.Cancel = cancel; };
		site.DockSite.WindowsClosed += (_, e) => events.Add("Closed:" + e.Windows.Single().Title);
		// Activating Doc1 before Solution makes Doc1 the last active window, so it receives
		// activation and focus once Solution closes.
		site.Doc1.Activate();
		site.Solution.Activate();
		Dispatcher.UIThread.RunJobs();
		Assert.True(site.Solution.IsActive);
		Assert.Contains(":active", site.Tools.Classes);

		var close = Part<Button>(site.Tools, "PART_CloseButton");
		site.Window.Click(close);
		// A cancelled close leaves the window open and still parented to the same container.
		Assert.True(site.Solution.IsOpen);
		Assert.Same(site.Tools, site.Solution.ParentContainer);

		cancel = false;
		site.Window.Click(close);
		Assert.False(site.Solution.IsOpen);
		Assert.Equal(new[] { "Closing:Solution", "Closing:Solution", "Closed:Solution" }, events);
		Assert.Same(site.Doc1, site.DockSite.ActiveWindow);
		Assert.True(site.Doc1.IsKeyboardFocusWithin);

		site.Properties.Activate();
		Dispatcher.UIThread.RunJobs();
		Assert.True(site.Properties.IsKeyboardFocusWithin);
		// Shift+Escape closes the window holding keyboard focus. With both tools closed the
		// container itself is hidden, and activation falls back to Doc1 again.
		site.Window.KeyPress(Key.Escape, RawInputModifiers.Shift);
		Dispatcher.UIThread.RunJobs();
		Assert.False(site.Properties.IsOpen);
		Assert.False(site.Tools.IsVisible);
		Assert.Same(site.Doc1, site.DockSite.ActiveWindow);

		// A document tab's close button closes through the site too
		var doc2Tab = site.Docs.GetVisualDescendants().OfType<DockingWindowContainerTabItem>().Single(x => x.Content == site.Doc2);
		site.Window.Click(Part<Button>(doc2Tab, "PART_CloseButton"));
		Assert.Equal("Closed:Doc2", events.Last());
		Assert.Equal(new DockingWindow[] { site.Doc1 }, site.Docs.Windows);
	}

	[AvaloniaFact]
	public void Closed_and_auto_hidden_windows_come_back_to_where_they_were()
	{
		var site = ShowSite();
		// Solution closes before Properties, yet reopening Properties first and then Solution
		// restores the order Solution, Properties. Each window returns to its recorded place, not
		// to the end of the list.
		site.Solution.Close();
		site.Properties.Close();
		Assert.False(site.Tools.IsVisible);

		site.Properties.Open();
		site.Solution.Activate();
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(new DockingWindow[] { site.Solution, site.Properties }, site.Tools.Windows);
		Assert.Same(site.Solution, site.Tools.SelectedWindow);
		Assert.True(site.Tools.IsVisible);

		// The tools sit left of the workspace, so auto-hiding puts their tab group on the left
		// auto-hide strip.
		site.Window.Click(Part<Button>(site.Tools, "PART_ToggleAutoHideButton"));
		Assert.Equal(DockingWindowState.AutoHide, site.Solution.GetStateValue());
		var tab = site.Window.GetVisualDescendants().OfType<AutoHideTabGroup>().Single();
		Assert.Contains(tab, Part<AutoHideTabStrip>(site.DockSite, "PART_AutoHideTabStripLeft").GetVisualDescendants());

		// Executing the left auto-hide container's DockCommand re-docks Solution into the same
		// Tools container, keeping the window order and sitting left of the workspace again.
		site.DockSite.PrimaryDockHost.AutoHideLeftContainers.Single().DockCommand.Execute(null);
		site.Window.UpdateLayout();
		Assert.Equal(DockingWindowState.Docked, site.Solution.GetStateValue());
		Assert.Same(site.Tools, site.Solution.ParentContainer);
		Assert.Equal(new DockingWindow[] { site.Solution, site.Properties }, site.Tools.Windows);
		Assert.True(site.Tools.Bounds.Right <= site.Workspace.Bounds.Left);
	}

	[AvaloniaFact]
	public void A_window_new_to_the_site_opens_at_its_default_place_and_activating_a_document_selects_and_focuses_it()
	{
		var site = ShowSite();
		// Output is added to the site's ToolWindows but to no container, so Open places it by
		// DefaultDockSide. That is a container inside the root split, to the right of the
		// workspace. Open alone does not activate it.
		var output = new ToolWindow { Title = "Output", DefaultDockSide = Dock.Right, Content = new TextBox() };
		site.DockSite.ToolWindows.Add(output);
		output.Open();
		Dispatcher.UIThread.RunJobs();
		Assert.True(output.IsOpen);
		Assert.Same(site.DockSite.PrimaryDockHost.Child, output.ParentContainer!.FindAncestorOfType<SplitContainer>());
		Assert.True(output.ParentContainer.Bounds.Left >= site.Workspace.Bounds.Right);
		Assert.False(output.IsActive);

		// Activating a background document selects its tab, moves keyboard focus into it and makes
		// it the site's PrimaryDocument.
		site.Doc2.Activate();
		Dispatcher.UIThread.RunJobs();
		Assert.Same(site.Doc2, site.Docs.SelectedWindow);
		Assert.True(site.Doc2.IsKeyboardFocusWithin);
		Assert.Same(site.Doc2, site.DockSite.PrimaryDocument);
	}

	[AvaloniaFact]
	public void Options_button_and_right_clicks_open_the_docking_menu_which_the_event_can_change()
	{
		var site = ShowSite();
		var kinds = new List<DockingMenuKind>();
		var cancel = false;
		MenuFlyout? menu = null;
		// The handler records each menu kind, appends a Custom item, applies the shared cancel
		// flag and keeps the menu so the test can hide it before the next open.
		site.DockSite.DockingMenuOpening += (_, e) =>
		{
			kinds.Add(e.Kind);
			e.Menu.Items.Add(new MenuItem { Name = "Custom", Header = "Custom" });
			e.Cancel = cancel;
			menu = e.Menu;
		};

		RightClick(site.Window, Part<TitleBarPanel>(site.Tools, "PART_TitleBar"));
		// A title-bar right-click lists the five standard commands followed by the handler's
		// Custom item.
		Assert.Equal(new[] { "Float", "Dock", "AutoHide", "DockAsDocument", "Close", "Custom" }, OpenMenuItems(site.Window));
		menu!.Hide();

		site.Window.Click(Part<Button>(site.Tools, "PART_OptionsButton"));
		Assert.Contains("AutoHide", OpenMenuItems(site.Window));
		menu!.Hide();

		// Right-clicking the last tab first selects Properties, so the menu's DockAsDocument acts
		// on Properties and moves it into the document container.
		RightClick(site.Window, site.Tools.GetVisualDescendants().OfType<DockingWindowContainerTabItem>().Last());
		Assert.Contains("Custom", OpenMenuItems(site.Window));
		Assert.Same(site.Properties, site.Tools.SelectedWindow);
		site.Window.Click(site.Window.GetVisualDescendants().OfType<MenuItem>().First(x => x.Name == "DockAsDocument"));
		Assert.Equal(DockingWindowState.Document, site.Properties.GetStateValue());
		Assert.Same(site.Docs, site.Properties.ParentContainer);

		cancel = true;
		RightClick(site.Window, Part<TitleBarPanel>(site.Tools, "PART_TitleBar"));
		// With cancel set, the handler still runs and records its kind, but no menu is shown. The
		// title bar, options button and tab all report the same menu kind.
		Assert.Empty(OpenMenuItems(site.Window));
		Assert.Equal(DockingMenuKind.ToolWindowContainerTabContextMenu, kinds.Distinct().Single());
	}

	[AvaloniaFact]
	public void Tool_title_bar_shows_gripper_title_and_buttons_and_a_double_click_does_what_the_floating_mode_says()
	{
		var site = ShowSite();
		Assert.True(Part<ToolWindowContainerTitleBarGripper>(site.Tools, "PART_Gripper").IsEffectivelyVisible);
		// Only visible buttons count, listed in the title bar's child order.
		Assert.Equal(new[] { "PART_CloseButton", "PART_ToggleAutoHideButton", "PART_OptionsButton" },
			Part<TitleBarPanel>(site.Tools, "PART_TitleBar").Children.OfType<Button>().Where(x => x.IsVisible).Select(x => x.Name));

		// A docked title bar ignores double-clicks
		DoubleClick(site.Window, Part<TextBlock>(site.Tools, "PART_Title"));
		Assert.False(site.Solution.IsFloating);

		// Floating goes through the same Float command the docking menu would show, without
		// opening the menu.
		site.DockSite.CreateDockingMenu(site.Solution).Items.OfType<MenuItem>().First(x => x.Name == "Float").Command!.Execute(null);
		Dispatcher.UIThread.RunJobs();
		var floating = site.Solution.ParentContainer!;
		var floatingWindow = floating.FindAncestorOfType<FloatingWindowControl>()!;
		Assert.True(site.Solution.IsFloating);
		Assert.Equal(DockHostLayoutKind.FloatingTool, floating.DockHost.LayoutKind);

		// Under the default double-click mode, a floating title bar maximizes its floating window.
		DoubleClick(site.Window, Part<TextBlock>(floating, "PART_Title"));
		Assert.Equal(WindowState.Maximized, floatingWindow.WindowState);

		// Switching the mode to Dock makes the same double-click re-dock Solution into its
		// original container. The floating host and the floating window canvas are then left
		// empty.
		site.DockSite.FloatingToolWindowContainerTitleBarDoubleClickMode = FloatingWindowTitleBarDoubleClickMode.Dock;
		DoubleClick(site.Window, Part<TextBlock>(floating, "PART_Title"));
		Assert.False(site.Solution.IsFloating);
		Assert.Same(site.Tools, site.Solution.ParentContainer);
		Assert.Empty(site.DockSite.FloatingDockHosts);
		Assert.Empty(Part<Canvas>(site.DockSite, "PART_FloatingWindowCanvas").Children);
	}

	[AvaloniaFact]
	public void Automation_peers_give_the_names_and_ids_of_the_site_containers_tabs_and_windows()
	{
		var site = ShowSite();
		// The tab item's automation id is derived from this id with "Tab" appended, as the tab
		// assertion below shows.
		global::Avalonia.Automation.AutomationProperties.SetAutomationId(site.Solution, "SolutionWindow");
		AutomationPeer Peer(Control control) => ControlAutomationPeer.CreatePeerForElement(control);

		Assert.Equal("DockSite", Peer(site.DockSite).GetClassName());
		Assert.Equal("Solution", Peer(site.Solution).GetName());
		Assert.Equal("SolutionWindow", Peer(site.Solution).GetAutomationId());
		Assert.Equal(AutomationControlType.Pane, Peer(site.Doc1).GetAutomationControlType());
		Assert.Equal("Doc1", Peer(site.Doc1).GetName());
		Assert.Equal(AutomationControlType.Tab, Peer(site.Tools).GetAutomationControlType());
		Assert.Equal("ToolWindowContainer", Peer(site.Tools).GetAutomationId());
		var tab = Peer(site.Tools.GetVisualDescendants().OfType<DockingWindowContainerTabItem>().First());
		Assert.Equal(("Solution", "SolutionWindowTab", AutomationControlType.TabItem), (tab.GetName(), tab.GetAutomationId(), tab.GetAutomationControlType()));
		Assert.Equal(AutomationControlType.Group, Peer(site.DockSite.PrimaryDockHost).GetAutomationControlType());
	}

	#endregion // Jobs

	#region Rules

	[AvaloniaFact]
	public void Docking_to_a_side_nests_a_split_and_discarding_collapses_it_and_drops_the_empty_container()
	{
		var site = ShowSite();
		var manager = site.DockSite.GetLayoutManager();
		var root = (SplitContainer)site.DockSite.PrimaryDockHost.Child!;

		// Docking Properties to the bottom of Tools replaces the root's first child with a
		// vertical split. Tools is on top and Properties' new container sits below it.
		Assert.True(manager.DockWindowToTarget(site.Properties, site.Tools, Dock.Bottom));
		Dispatcher.UIThread.RunJobs();
		var nested = Assert.IsType<SplitContainer>(root.Children[0]);
		Assert.Equal(Orientation.Vertical, nested.Orientation);
		Assert.Same(site.Tools, nested.Children[0]);
		Assert.True(site.Properties.ParentContainer!.Bounds.Top >= site.Tools.Bounds.Bottom);

		// The tools container keeps Properties' breadcrumb, so closing keeps the nested split
		manager.DiscardWindow(site.Properties);
		Assert.Same(site.Tools, root.Children[0]);

		// Discarding the last tool removes the tools container. The root split then collapses so
		// the workspace becomes the host's only child, and Solution is detached from the site.
		manager.DiscardWindow(site.Solution);
		Assert.Same(site.Workspace, site.DockSite.PrimaryDockHost.Child);
		Assert.Null(site.Solution.DockSite);
	}

	[AvaloniaFact]
	public void Documents_split_inside_their_MDI_host_and_the_split_collapses_when_a_side_empties()
	{
		var site = ShowSite();
		var host = (TabbedMdiHost)site.Workspace.Content!;

		// A document docked to the right of its own container splits inside the TabbedMdiHost with
		// a horizontal split. The outer site layout stays a split as before.
		Assert.True(site.DockSite.GetLayoutManager().DockWindowToTarget(site.Doc2, site.Docs, Dock.Right));
		Dispatcher.UIThread.RunJobs();
		var split = Assert.IsType<SplitContainer>(host.Child);
		Assert.Equal(Orientation.Horizontal, split.Orientation);
		Assert.True(site.Doc2.ParentContainer!.Bounds.Left >= site.Docs.Bounds.Right);
		Assert.IsType<SplitContainer>(site.DockSite.PrimaryDockHost.Child);

		// Closed documents are destroyed, so their emptied container goes and the split collapses
		site.Doc2.Close();
		Assert.Same(site.Docs, host.Child);
	}

	[AvaloniaFact]
	public void A_reopened_window_takes_the_place_of_its_breadcrumb_between_the_others()
	{
		var site = ShowSite();
		var third = new ToolWindow { Title = "Output" };
		// Output joins as the third tool without being activated. The closes and reopens below
		// check that each reopened window is reinserted relative to the windows still present.
		site.Tools.Windows.Add(third);
		Dispatcher.UIThread.RunJobs();

		site.Properties.Close();
		site.Solution.Close();
		site.Properties.Open();
		// Solution is still closed, so Properties goes back to the front, before Output.
		Assert.Equal(new DockingWindow[] { site.Properties, third }, site.Tools.Windows);

		site.Solution.Open();
		// Solution's recorded place is before Properties, so it becomes the first window again.
		Assert.Equal(new DockingWindow[] { site.Solution, site.Properties, third }, site.Tools.Windows);
	}

	[AvaloniaFact]
	public void Split_panel_gives_the_workspace_the_rest_and_otherwise_shares_the_length_in_proportion()
	{
		// Docked widths of 100 and 300 give a 1:3 proportion. With no workspace, the 600 px left
		// after the 5 px splitter (605 minus 600) are shared in that proportion.
		var left = new ToolWindowContainer { Windows = { new ToolWindow { ContainerDockedSize = new Size(100, 100) } } };
		var right = new ToolWindowContainer { Windows = { new ToolWindow { ContainerDockedSize = new Size(300, 100) } } };
		var dockSite = new DockSite { Content = new SplitContainer { Children = { left, right } } };
		var window = new Window { Width = 605, Height = 300, Content = dockSite }.ShowAndLayout();
		Assert.Equal(600, left.Bounds.Width + right.Bounds.Width);
		Assert.Equal(3, right.Bounds.Width / left.Bounds.Width, 1);

		var workspace = new Workspace();
		((SplitContainer)dockSite.Content).Children.Add(workspace);
		workspace.Content = new TabbedMdiHost { Child = new TabbedMdiContainer { Windows = { new DocumentWindow() } } };
		Dispatcher.UIThread.RunJobs();
		// Once a workspace joins, the tools keep their docked widths and the workspace takes the
		// rest. 605 - 100 - 300 - 2 x 5 px of splitters = 195.
		Assert.Equal((100d, 300d, 195d), (left.Bounds.Width, right.Bounds.Width, workspace.Bounds.Width));

		// Too narrow: the tools shrink (down to their minimum) so the workspace keeps its minimum
		window.Width = 300;
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(workspace.MinSize.Width, workspace.Bounds.Width);
		// At 300 px the workspace keeps its minimum width. The tools share what remains after the
		// two 5 px splitters and that minimum.
		Assert.Equal(300 - 10 - workspace.MinSize.Width, left.Bounds.Width + right.Bounds.Width);
	}

	#endregion // Rules
}
