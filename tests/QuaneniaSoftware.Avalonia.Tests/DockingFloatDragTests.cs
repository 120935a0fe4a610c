/*
 * Headless tests for dragging docking windows. They cover floating from the menu, tearing off tabs
 * and title bars, dock guides and previews, the Ctrl, Shift and Esc keys during a drag, magnetism
 * snapping and native floating windows. Each test builds its site with ShowSite, where tab and
 * guide animations are off, and moves the pointer with Move. Move pumps the dispatcher and the
 * render timer so drag state settles before assertions. Under a
 * WindowAndPromptTests.DesktopLifetime, floated windows sit in their own native Window; without
 * one, Float finds a FloatingWindowControl. The last test calls SnapCalculator directly, with no
 * window at all.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Xunit;
using static QuaneniaSoftware.Avalonia.Tests.TestHelpers;

namespace QuaneniaSoftware.Avalonia.Tests;

public class DockingFloatDragTests
{
	#region Helpers

	/// <summary>
	/// Holds the site's controls; Docs is the document container, whose Windows list changes as
	/// documents are torn out of it.
	/// </summary>
	private sealed record Site(Window Window, DockSite DockSite, ToolWindowContainer Tools, ToolWindow Solution, ToolWindow Properties, TabbedMdiContainer Docs);

	/// <summary>A dock site with a tool container (Solution, Properties) beside a workspace of two documents, as the example has.</summary>
	private static Site ShowSite()
	{
		ToolWindow Tool(string title) => new() { Title = title, Content = new TextBox { Text = title } };
		var (solution, properties) = (Tool("Solution"), Tool("Properties"));
		var tools = new ToolWindowContainer { Windows = { solution, properties } };
		var docs = new TabbedMdiContainer { Windows = { new DocumentWindow { Title = "Doc1" }, new DocumentWindow { Title = "Doc2" } } };
		// With guide animation off, the guides show at full opacity as soon as they appear, which
		// the opacity check below relies on.
		var dockSite = new DockSite { IsDockGuideAnimationEnabled = false, Content = new SplitContainer { Children = { tools, new Workspace { Content = new TabbedMdiHost { Child = docs } } } } };
		var window = new Window { Width = 800, Height = 500, Content = dockSite };
		// Tabs don't slide into place, so a press aimed at a tab lands on it however long the steps before took
		ThemeProperties.SetIsAnimationEnabled(window, false);
		window.ShowAndLayout();
		return new Site(window, dockSite, tools, solution, properties, docs);
	}

	/// <summary>Floats the window from its docking menu; returns its floating window.</summary>
	private static FloatingWindowControl Float(Site site, DockingWindow window)
	{
		// Floats through the "Float" item of the window's docking menu, as a user would. The
		// queued jobs and a layout pass run first, so the floating ancestor exists when it is
		// looked up.
		site.DockSite.CreateDockingMenu(window).Items.OfType<MenuItem>().First(x => x.Name == "Float").Command!.Execute(null);
		Dispatcher.UIThread.RunJobs();
		site.Window.UpdateLayout();
		return window.FindAncestorOfType<FloatingWindowControl>()!;
	}

	private static void Move(Window window, Point point)
	{
		// Every pointer step is followed by a pump, so the drag reacts to each step before the
		// next one is sent.
		window.MouseMove(point);
		Pump(window);
	}

	/// <summary>Runs the dispatcher and the render timer (guide animations) and lays out.</summary>
	private static void Pump(Window window)
	{
		// Several rounds are run so that work posted during one render tick is run in the next
		// round.
		for (var i = 0; i < 3; i++)
		{
			Dispatcher.UIThread.RunJobs();
			AvaloniaHeadlessPlatform.ForceRenderTimerTick();
		}
		window.UpdateLayout();
	}

	#endregion // Helpers

	[AvaloniaFact]
	public void Dragging_a_floating_window_over_a_guide_shows_the_preview_and_dropping_docks_it_there()
	{
		var site = ShowSite();
		var floating = Float(site, site.Solution);
		var title = Part<TextBlock>(site.Solution.ParentContainer!, "PART_Title");
		var start = Center(title, site.Window);
		site.Window.MouseDown(start, MouseButton.Left);
		// A small first move starts the drag at the title before the pointer travels over the
		// documents.
		Move(site.Window, start + new Vector(20, 20));
		Move(site.Window, Center(site.Docs, site.Window));
		var panel = site.DockSite.GetVisualDescendants().OfType<DockGuidePanel>().Single();
		var right = site.DockSite.GetVisualDescendants().OfType<DockGuideOuterRight>().Single();
		Assert.True(right.IsVisible);
		var cross = panel.GetVisualDescendants().OfType<DockGuideCross>().Single();
		// The cross of guides over the documents is fully shown, because guide animation is off.
		Assert.Equal(1, cross.Opacity);

		// The center guide attaches: the preview is tab-shaped
		var center = cross.GetVisualDescendants().OfType<DockGuideBase>().Single(x => x.Side is null);
		Move(site.Window, Center(center, site.Window));
		Assert.True(center.IsSelected);
		// Over the centre guide the preview is a PathGeometry, the tab-shaped outline.
		Assert.IsType<global::Avalonia.Media.PathGeometry>(panel.GetVisualDescendants().OfType<DockPreview>().Single(x => x.Geometry is not null).Geometry);

		Move(site.Window, Center(right, site.Window));
		Assert.True(right.IsSelected);
		Assert.NotNull(panel.GetVisualDescendants().OfType<DockPreview>().FirstOrDefault(x => x.Geometry is not null));
		site.Window.MouseUp(Center(right, site.Window), MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		site.Window.UpdateLayout();
		Assert.False(site.Solution.IsFloating);
		// Dropping on the outer right guide docks Solution to the right, so its container starts
		// right of the documents' centre. The guide panel is removed after the drop.
		Assert.True(site.Solution.ParentContainer!.TranslatePoint(default, site.DockSite)!.Value.X > Center(site.Docs, site.DockSite).X);
		Assert.Empty(site.DockSite.GetVisualDescendants().OfType<DockGuidePanel>());
	}

	[AvaloniaFact]
	public void Dragging_a_tab_out_of_its_strip_floats_its_window_under_the_pointer()
	{
		var site = ShowSite();
		var tab = site.Tools.GetVisualDescendants().OfType<DockingWindowContainerTabItem>().First(x => x.Content == site.Properties);
		var start = Center(tab, site.Window);
		site.Window.MouseDown(start, MouseButton.Left);
		// The pointer moves up in steps from the tab; by the third step Properties has been torn
		// out into a floating window.
		Move(site.Window, start + new Vector(0, -15));
		Move(site.Window, start + new Vector(0, -100));
		Move(site.Window, start + new Vector(50, -120));
		Assert.True(site.Properties.IsFloating);
		var floating = site.Properties.FindAncestorOfType<FloatingWindowControl>()!;
		var moved = (floating.Left, floating.Top);
		Move(site.Window, start + new Vector(60, -130));
		// Once floating, the window follows the pointer's delta exactly: the pointer moved (+10,
		// -10), and so did Left and Top.
		Assert.Equal((moved.Left + 10, moved.Top - 10), (floating.Left, floating.Top));
		site.Window.MouseUp(start + new Vector(60, -130), MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		Assert.True(site.Properties.IsFloating);
		// After release Properties stays floating, and the tool container keeps only Solution.
		Assert.Equal(new[] { site.Solution }, site.Tools.Windows);
	}

	[AvaloniaFact]
	public void Ctrl_held_suppresses_the_guides_and_Esc_cancels_the_drag_putting_the_window_back()
	{
		var site = ShowSite();
		var floating = Float(site, site.Solution);
		var origin = (floating.Left, floating.Top);
		var start = Center(Part<TextBlock>(site.Solution.ParentContainer!, "PART_Title"), site.Window);
		site.Window.MouseDown(start, MouseButton.Left);
		Move(site.Window, start + new Vector(20, 20));
		Move(site.Window, Center(site.Docs, site.Window));
		Assert.Single(site.DockSite.GetVisualDescendants().OfType<DockGuidePanel>());

		// Holding Ctrl removes the guides while the key is down; releasing it brings them back.
		site.Window.KeyPress(Key.LeftCtrl, RawInputModifiers.Control, PhysicalKey.ControlLeft, null);
		Assert.Empty(site.DockSite.GetVisualDescendants().OfType<DockGuidePanel>());
		site.Window.KeyRelease(Key.LeftCtrl, RawInputModifiers.None, PhysicalKey.ControlLeft, null);
		Assert.Single(site.DockSite.GetVisualDescendants().OfType<DockGuidePanel>());

		site.Window.KeyPress(Key.Escape, RawInputModifiers.None, PhysicalKey.Escape, null);
		// Escape cancels the drag: the window returns to where it started and the guides go away.
		Assert.Equal(origin, (floating.Left, floating.Top));
		Assert.Empty(site.DockSite.GetVisualDescendants().OfType<DockGuidePanel>());
		site.Window.MouseUp(Center(site.Docs, site.Window), MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		// The release that follows over the documents does not dock, because the drag has already
		// been cancelled.
		Assert.True(site.Solution.IsFloating);
	}

	[AvaloniaFact]
	public void Over_a_floating_window_the_guides_target_its_host_and_Shift_picks_the_host_below()
	{
		var site = ShowSite();
		var below = Float(site, site.Solution);
		(below.Left, below.Top, below.Height) = (400, 100, 200);
		var dragged = Float(site, site.Properties);
		site.Window.UpdateLayout();
		var start = Center(Part<TextBlock>(site.Properties.ParentContainer!, "PART_Title"), site.Window);
		site.Window.MouseDown(start, MouseButton.Left);
		Move(site.Window, start + new Vector(15, 15));
		Move(site.Window, Center(below, site.Window));
		DockHost Target() => site.DockSite.GetVisualDescendants().OfType<DockGuidePanel>().Single().GetTargetDockHost();
		Assert.Same(site.Solution.ParentContainer!.DockHost, Target());
		// The window floated last lies above the first one, and over the lower window the guides
		// target that window's dock host.
		Assert.True(dragged.ZIndex > below.ZIndex);

		site.Window.KeyPress(Key.LeftShift, RawInputModifiers.Shift, PhysicalKey.ShiftLeft, null);
		// Holding Shift switches the target to the dock host beneath, here the site's primary
		// host.
		Assert.Same(site.DockSite.PrimaryDockHost, Target());
	}

	[AvaloniaFact]
	public void A_floating_window_dragged_near_another_snaps_beside_it_keeping_the_gap()
	{
		var site = ShowSite();
		site.DockSite.MagnetismGapDistance = 4;
		var other = Float(site, site.Solution);
		(other.Left, other.Top, other.Height) = (400, 100, 200);
		var moving = Float(site, site.Properties);
		site.Window.UpdateLayout();
		var start = Center(Part<TextBlock>(site.Properties.ParentContainer!, "PART_Title"), site.Window);
		var (left, top) = (moving.Left, moving.Top);
		site.Window.MouseDown(start, MouseButton.Left);
		Move(site.Window, start + new Vector(15, 15));
		// Move the left edge 5 px right of the other's right edge (652): it snaps to 652 + 4
		Move(site.Window, start + new Vector(661 - left, 150 - top));
		// The left edge lands on the other window's right edge (652) plus the 4 px gap.
		Assert.Equal(656, moving.Left);
		Assert.Equal(150, moving.Top);

		// Near the site's left edge it snaps to the edge
		Move(site.Window, start + new Vector(6 - left, 150 - top));
		Assert.Equal(0, moving.Left);
		// Ctrl is pressed before the release so the guides are suppressed and the drop does not
		// dock the window.
		site.Window.KeyPress(Key.LeftCtrl, RawInputModifiers.Control, PhysicalKey.ControlLeft, null);
		site.Window.MouseUp(start, MouseButton.Left, RawInputModifiers.Control);
	}

	[AvaloniaFact]
	public void A_floated_document_keeps_its_tabbed_mdi_and_takes_another_dropped_on_its_tab_strip()
	{
		var site = ShowSite();
		var doc1 = site.Docs.Windows[0];
		var floating = Float(site, doc1);
		Assert.True(doc1.IsFloating);
		var host = doc1.ParentContainer!.DockHost;
		// A floated document keeps a TabbedMdiContainer inside a TabbedMdiHost, and its dock host
		// is of the FloatingDocument kind.
		Assert.Equal(DockHostLayoutKind.FloatingDocument, host.LayoutKind);
		Assert.IsType<TabbedMdiContainer>(doc1.ParentContainer);
		Assert.NotNull(doc1.ParentContainer.FindAncestorOfType<TabbedMdiHost>());
		Assert.Same(floating, host.FindAncestorOfType<FloatingWindowControl>());

		// Doc2's tab dragged out and over the floating window's tab strip attaches it there
		(floating.Left, floating.Top, floating.Width, floating.Height) = (300, 250, 300, 200);
		site.Window.UpdateLayout();
		// With Doc1 gone, Doc2 is now at index 0 and is the only tab left in the main container.
		var doc2 = site.Docs.Windows[0];
		var start = Center(site.Docs.GetVisualDescendants().OfType<DockingWindowContainerTabItem>().Single(), site.Window);
		site.Window.MouseDown(start, MouseButton.Left);
		Move(site.Window, start + new Vector(0, 15));
		// Moving 15 px and then 40 px down tears Doc2's tab out of its strip.
		Move(site.Window, start + new Vector(0, 40));
		Assert.True(doc2.IsFloating);
		var strip = Center(doc1.ParentContainer.GetVisualDescendants().OfType<DockingWindowContainerTabItem>().Single(), site.Window);
		Move(site.Window, strip);
		site.Window.MouseUp(strip, MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		// Dropping on the floating window's tab strip adds Doc2 to Doc1's container.
		Assert.Same(doc1.ParentContainer, doc2.ParentContainer);
	}

	[AvaloniaFact]
	public void A_native_floating_window_dragged_over_a_guide_docks_there_and_closes()
	{
		var site = ShowSite();
		var (window, dockSite, docs) = (site.Window, site.DockSite, site.Docs);
		// A native floating window (as a desktop app gets) holding Output, as the layout manager makes one for a floating host
		var output = new ToolWindow { Title = "Output" };
		// A floating dock host is built by hand and shown in a native window, without going
		// through Float.
		var host = dockSite.CreateFloatingDockHost();
		host.Child = new ToolWindowContainer { Windows = { output } };
		dockSite.ToolWindows.Add(output);
		new DockHostWindowManager(host).ShowWindow(false, true, false);
		Dispatcher.UIThread.RunJobs();
		var w = output.FindAncestorOfType<Window>()!;
		w.UpdateLayout();
		void MoveTo(PixelPoint screen)
		{
			// Screen points are converted to the floating window's client space. The left-button
			// modifier is sent with each move because the press happened on that window.
			w.MouseMove(w.PointToClient(screen), RawInputModifiers.LeftMouseButton);
			Pump(window);
		}
		var title = output.ParentContainer!.GetVisualDescendants().OfType<TextBlock>().First(x => x.Name == "PART_Title");
		var start = title.TranslatePoint(new Point(5, 5), w)!.Value;
		var startScreen = w.PointToScreen(start);
		w.MouseDown(start, MouseButton.Left);
		// The window's drag starts after a few moves of the window
		for (var i = 1; i < 10; i++)
			MoveTo(startScreen + new PixelVector(20 * i, 20 * i));
		var docsCenter = window.PointToScreen(docs.TranslatePoint(new Point(docs.Bounds.Width / 2, docs.Bounds.Height / 2), window)!.Value);
		MoveTo(docsCenter);
		Assert.Single(dockSite.GetVisualDescendants().OfType<DockGuidePanel>());
		var right = dockSite.GetVisualDescendants().OfType<DockGuideOuterRight>().Single();
		var rightScreen = window.PointToScreen(right.TranslatePoint(new Point(right.Bounds.Width / 2, right.Bounds.Height / 2), window)!.Value);
		MoveTo(rightScreen);
		Assert.True(right.IsSelected);
		w.MouseUp(w.PointToClient(rightScreen), MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		Assert.False(output.IsFloating);
		Assert.False(w.IsVisible);
		// Output is docked and its native window is hidden. Its container starts past x = 400,
		// half of the 800-wide main window, so it sits on the right.
		Assert.True(output.ParentContainer!.TranslatePoint(default, dockSite)!.Value.X > 400);
	}

	[AvaloniaFact]
	public void A_native_floating_window_dragged_over_another_shows_the_guides_on_it_and_a_drop_on_its_centre_makes_tabs()
	{
		using var desktop = new WindowAndPromptTests.DesktopLifetime();
		var site = ShowSite();
		Float(site, site.Solution);
		Float(site, site.Properties);
		// With the desktop lifetime, each floated tool has its own native Window.
		var (below, w) = (site.Solution.FindAncestorOfType<Window>()!, site.Properties.FindAncestorOfType<Window>()!);
		Assert.NotSame(below, w);
		void MoveTo(Point screen)
		{
			// (headless windows take screen points as their own: each window lies at the screen's origin)
			w.MouseMove(screen, RawInputModifiers.LeftMouseButton);
			Pump(w);
		}
		var start = Center(Part<TextBlock>(site.Properties.ParentContainer!, "PART_Title"), w);
		w.MouseDown(start, MouseButton.Left);
		for (var i = 1; i < 10; i++)
			MoveTo(start + new Vector(5 * i, 5 * i));
		var target = site.Solution.ParentContainer!;
		MoveTo(Center(target, below));
		// The guides show inside the lower native window and target its dock host; the main site
		// shows none.
		var panel = below.GetVisualDescendants().OfType<DockGuidePanel>().Single();
		Assert.Same(target.DockHost, panel.GetTargetDockHost());
		Assert.Empty(site.DockSite.GetVisualDescendants().OfType<DockGuidePanel>());
		var center = panel.GetVisualDescendants().OfType<DockGuideBase>().Single(x => x.Side is null && x.IsVisible);
		MoveTo(Center(center, below));
		Assert.True(center.IsSelected);
		w.MouseUp(Center(center, below), MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		// The drop on the centre guide adds Properties as a tab after Solution, and the dragged
		// native window is hidden.
		Assert.Same(target, site.Properties.ParentContainer);
		Assert.Equal(new DockingWindow[] { site.Solution, site.Properties }, ((ToolWindowContainer)target).Windows);
		Assert.False(w.IsVisible);
		below.Close();
	}

	[AvaloniaFact]
	public void A_tab_dragged_along_its_strip_reorders_the_container_windows_without_floating()
	{
		var site = ShowSite();
		var tab = site.Tools.GetVisualDescendants().OfType<DockingWindowContainerTabItem>().First(x => x.Content == site.Solution);
		var other = site.Tools.GetVisualDescendants().OfType<DockingWindowContainerTabItem>().First(x => x.Content == site.Properties);
		var start = Center(tab, site.Window);
		site.Window.MouseDown(start, MouseButton.Left);
		// A 15 px sideways move along the strip starts a reorder drag instead of tearing the tab
		// off.
		Move(site.Window, start + new Vector(15, 0));
		Move(site.Window, Center(other, site.Window) + new Vector(10, 0));
		site.Window.MouseUp(Center(other, site.Window) + new Vector(10, 0), MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		// Releasing just past the other tab's centre swaps the order. The window neither floats
		// nor leaves its container.
		Assert.Equal(new DockingWindow[] { site.Properties, site.Solution }, site.Tools.Windows);
		Assert.False(site.Solution.IsFloating);
		Assert.Same(site.Tools, site.Solution.ParentContainer);
	}

	[AvaloniaFact]
	public void A_document_torn_off_and_released_at_the_sites_right_edge_stays_in_view_and_the_site_keeps_one_workspace()
	{
		var site = ShowSite();
		var doc2 = site.Docs.Windows[1];
		var start = Center(site.Docs.GetVisualDescendants().OfType<DockingWindowContainerTabItem>().First(x => x.Content == doc2), site.Window);
		site.Window.MouseDown(start, MouseButton.Left);
		Move(site.Window, start + new Vector(0, 15));
		Move(site.Window, start + new Vector(0, 40));
		Assert.True(doc2.IsFloating);
		// Where the site's right outer guide shows for a tool window: a document is offered no outer guide
		var edge = site.DockSite.TranslatePoint(new Point(site.DockSite.Bounds.Width - 20, site.DockSite.Bounds.Height / 2), site.Window)!.Value;
		Move(site.Window, edge - new Vector(10, 0));
		Move(site.Window, edge);
		// No outer right guide is visible near the right edge while a document is dragged.
		Assert.DoesNotContain(site.DockSite.GetVisualDescendants().OfType<DockGuideOuterRight>(), x => x.IsVisible);
		site.Window.MouseUp(edge, MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		site.Window.UpdateLayout();
		// The drop leaves exactly one Workspace in the primary host, and the document's left edge
		// is still inside the window.
		Assert.Single(site.DockSite.PrimaryDockHost.GetVisualDescendants().OfType<Workspace>());
		Assert.True(doc2.TranslatePoint(default, site.Window)!.Value.X < site.Window.Bounds.Width);
	}

	[AvaloniaFact]
	public void A_tool_window_torn_off_by_its_title_bar_into_a_native_window_keeps_the_grab_point_under_the_pointer()
	{
		using var desktop = new WindowAndPromptTests.DesktopLifetime();
		var site = ShowSite();
		var title = Part<TextBlock>(site.Tools, "PART_Title");
		var start = Center(title, site.Window);
		// The grab point is the pointer's offset within the title text, measured before the drag.
		var grab = start - title.TranslatePoint(default, site.Window)!.Value;
		site.Window.MouseDown(start, MouseButton.Left);
		Move(site.Window, start + new Vector(20, 30));
		// After the first 20 by 30 px move, Solution already sits in a native Window of its own.
		var w = site.Solution.FindAncestorOfType<Window>()!;
		Assert.NotSame(site.Window, w);
		Move(site.Window, start + new Vector(60, 80));
		var torn = Part<TextBlock>(site.Solution.ParentContainer!, "PART_Title");
		// (the headless screen has the main window at its origin)
		Assert.Equal(start + new Vector(60, 80), w.Position.ToPoint(1) + (Vector)torn.TranslatePoint(grab, w)!.Value);
		site.Window.MouseUp(start + new Vector(60, 80), MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		Assert.True(site.Solution.IsFloating);
		w.Close();
	}

	[AvaloniaFact]
	public void A_native_floating_document_window_dragged_by_its_only_tab_moves_with_the_pointer_and_keeps_its_size()
	{
		using var desktop = new WindowAndPromptTests.DesktopLifetime();
		var site = ShowSite();
		var doc2 = site.Docs.Windows[1];
		var start = Center(site.Docs.GetVisualDescendants().OfType<DockingWindowContainerTabItem>().First(x => x.Content == doc2), site.Window);
		site.Window.MouseDown(start, MouseButton.Left);
		Move(site.Window, start + new Vector(0, 40));
		// Doc2 is torn off into a native window and dropped away from any guide, so it stays
		// floating there.
		Move(site.Window, start + new Vector(200, 150));
		site.Window.MouseUp(start + new Vector(200, 150), MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		var w = doc2.FindAncestorOfType<Window>()!;
		Assert.NotSame(site.Window, w);
		var (position, size) = (w.Position, w.ClientSize);

		// (headless windows take screen points as their own)
		var tab = Center(doc2.ParentContainer!.GetVisualDescendants().OfType<DockingWindowContainerTabItem>().Single(), w);
		w.MouseDown(tab, MouseButton.Left);
		Move(w, tab + new Vector(100, 60));
		// The document's Window is looked up again after the drag, so the checks hold whichever
		// Window holds it then.
		var moved = doc2.FindAncestorOfType<Window>()!;
		moved.MouseUp(tab + new Vector(100, 60), MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		// The window moved by exactly the pointer's (100, 60) and kept its client size.
		Assert.Equal(position + new PixelVector(100, 60), moved.Position);
		Assert.Equal(size, moved.ClientSize);
		moved.Close();
	}

	private sealed class Target(Rect bounds) : ISnapTarget
	{
		public Rect Bounds { get; } = bounds;
	}

	[Fact]
	public void Snapping_moves_an_edge_within_the_snap_distance_to_the_facing_edge_plus_the_gap_and_aligns_edges()
	{
		var self = new Target(default);
		// The one real target spans x 100 to 200 and y 0 to 100; each call passes a 2 px gap and a
		// 10 px snap distance.
		ISnapTarget[] targets = [new Target(new Rect(100, 0, 100, 100)), self];
		// Left edge 8 px right of the target's right edge snaps to it plus the 2 px gap; the tops align
		Assert.Equal(new Rect(202, 0, 50, 50), SnapCalculator.DefaultBoundsCalculator(2, 10, targets, self, new Rect(210, 5, 50, 50)));
		// Right edge snaps to the target's left edge minus the gap
		Assert.Equal(new Rect(48, 0, 50, 50), SnapCalculator.DefaultBoundsCalculator(2, 10, targets, self, new Rect(45, 5, 50, 50)));
		// Just below the target: the top snaps under it (plus the gap) and the left edges align
		Assert.Equal(new Rect(100, 102, 50, 50), SnapCalculator.DefaultBoundsCalculator(2, 10, targets, self, new Rect(105, 108, 50, 50)));
		// Beyond the snap distance, or with no overlap on the other axis, nothing moves
		Assert.Equal(new Rect(215, 20, 50, 50), SnapCalculator.DefaultBoundsCalculator(2, 10, targets, self, new Rect(215, 20, 50, 50)));
		Assert.Equal(new Rect(205, 300, 50, 50), SnapCalculator.DefaultBoundsCalculator(2, 10, targets, self, new Rect(205, 300, 50, 50)));
	}
}
