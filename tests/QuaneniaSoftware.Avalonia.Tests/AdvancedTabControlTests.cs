/*
 * Headless UI tests for the advanced tab control. Most tests show the example's tabs demo through
 * ShowDemo and drive it with simulated clicks, middle clicks, drags and key presses. Each input is
 * followed by running the dispatcher's jobs, so handlers and layout finish before the test
 * asserts. The asserts check the strip's order (VisualOrder), the items collection, the selection
 * and the events raised. One plain unit test calls the panel's static shrink routine directly, and
 * two tests build their own tab control or a dock site around the demo.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Example;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Xunit;
using static QuaneniaSoftware.Avalonia.Tests.TestHelpers;

namespace QuaneniaSoftware.Avalonia.Tests;

public class AdvancedTabControlTests
{
	/// <summary>
	/// Shows the example's tabs demo (Home pinned, Report, Preview.txt as a preview tab) in a window; tabs do not slide,
	/// since the headless clock stands still and a sliding tab would stay where it started.
	/// </summary>
	private static (Window Window, TabsDemo Demo) ShowDemo()
	{
		var demo = new TabsDemo();
		var window = new Window { Width = 700, Height = 300, Content = demo };
		ThemeProperties.SetIsAnimationEnabled(window, false);
		return (window.ShowAndLayout(), demo);
	}

	/// <summary>
	/// First throws when no tab has the header, and the cast to string means a non-string header
	/// never matches, so headers must stay unique strings within a test.
	/// </summary>
	private static AdvancedTabItem Tab(TabsDemo demo, string header)
		=> demo.Tabs.Items.OfType<AdvancedTabItem>().First(t => (string?)t.Header == header);

	/// <summary>
	/// Passing null asks the panel for the tabs of every layout kind in the order it arranges them,
	/// which can differ from the order of the items collection; a kind instead filters to that kind
	/// only.
	/// </summary>
	private static IEnumerable<object?> VisualOrder(AdvancedTabControl tabs) => tabs.TabPanel!.GetTabItemElements(null).Select(t => t.Header);

	private static void MiddleClick(Window window, Visual target)
	{
		// Takes a point 8 px in from the target's left edge at half its height, in window
		// coordinates; the ! assumes the target is in the window's visual tree.
		var point = target.TranslatePoint(new Point(8, target.Bounds.Height / 2), window)!.Value;
		window.MouseDown(point, MouseButton.Middle);
		window.MouseUp(point, MouseButton.Middle);
		Dispatcher.UIThread.RunJobs();
	}

	private static void Drag(Window window, Visual source, double dx)
	{
		var start = source.TranslatePoint(new Point(source.Bounds.Width / 2, source.Bounds.Height / 2), window)!.Value;
		window.MouseDown(start, MouseButton.Left);
		// Moves in ten equal steps, running jobs after each, so the panel sees intermediate
		// pointer positions rather than one jump; with dx = -600 each step is -60 px.
		for (var i = 1; i <= 10; i++)
		{
			window.MouseMove(start + new Vector(dx * i / 10, 0));
			Dispatcher.UIThread.RunJobs();
		}
		window.MouseUp(start + new Vector(dx, 0), MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
	}

	[AvaloniaFact]
	public void Close_button_and_middle_click_close_tabs_and_a_canceled_closing_keeps_the_tab()
	{
		var (window, demo) = ShowDemo();
		var closing = new List<object?>();
		// Records each closing tab's header in order, including the closing that a later handler
		// cancels.
		demo.Tabs.TabClosing += (_, e) => closing.Add(e.TabItem.Header);

		var report = Tab(demo, "Report");
		window.Click(report);
		// The close button is reached as the template part PART_CloseButton inside the selected
		// Report tab.
		window.Click(Part<Button>(report, "PART_CloseButton"));
		Assert.DoesNotContain(report, demo.Tabs.Items);

		var preview = Tab(demo, "Preview.txt");
		MiddleClick(window, preview);
		Assert.DoesNotContain(preview, demo.Tabs.Items);

		var home = Tab(demo, "Home");
		// The pinned Home tab is made closable so the middle click raises TabClosing; the second
		// handler cancels it, so Home stays but is still recorded, giving three entries in all.
		home.CanClose = true;
		demo.Tabs.TabClosing += (_, e) => e.Cancel = true;
		MiddleClick(window, home);
		Assert.Contains(home, demo.Tabs.Items);
		Assert.Equal(new object?[] { "Report", "Preview.txt", "Home" }, closing);
	}

	[AvaloniaFact]
	public void Pin_button_moves_a_tab_to_the_pinned_group_and_a_preview_tab_shows_its_brushes_until_promoted()
	{
		var (window, demo) = ShowDemo();
		window.Click(Part<NewTabButton>(demo.Tabs, "PART_NewTabButton"));
		// The added tab joins the normal tabs after Report and before the preview tab.
		Assert.Equal(new object?[] { "Home", "Report", "New tab 1", "Preview.txt" }, VisualOrder(demo.Tabs));

		var added = Tab(demo, "New tab 1");
		// On a normal tab the toggle button pins it; running jobs lets the panel rearrange, so New
		// tab 1 now sits right after Home and left of Report.
		window.Click(Part<Button>(added, "PART_ToggleLayoutKindButton"));
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(TabLayoutKind.Pinned, added.LayoutKind);
		Assert.Equal(new object?[] { "Home", "New tab 1", "Report", "Preview.txt" }, VisualOrder(demo.Tabs));
		Assert.True(AnimatedPanelBase.GetArrangeBounds(added).X < AnimatedPanelBase.GetArrangeBounds(Tab(demo, "Report")).X);

		var preview = Tab(demo, "Preview.txt");
		Assert.Contains(":preview", preview.Classes);
		Assert.Equal(TabHighlightKind.Preview, preview.HighlightKind);
		// While the tab is a preview, its effective background takes the colour of
		// BackgroundPreview.
		Assert.Equal(((ISolidColorBrush)preview.BackgroundPreview!).Color, ((ISolidColorBrush)preview.EffectiveBackground!).Color);
		// On a preview tab the same toggle promotes it to a normal tab instead of pinning it, and
		// the :preview class goes.
		window.Click(Part<Button>(preview, "PART_ToggleLayoutKindButton"));
		Assert.Equal(TabLayoutKind.Normal, preview.LayoutKind);
		Assert.DoesNotContain(":preview", preview.Classes);
	}

	[AvaloniaFact]
	public void Dragging_a_tab_along_the_strip_reorders_the_items_and_raises_TabDragReordered()
	{
		var (window, demo) = ShowDemo();
		window.Click(Part<NewTabButton>(demo.Tabs, "PART_NewTabButton"));
		window.Click(Part<NewTabButton>(demo.Tabs, "PART_NewTabButton"));
		AdvancedTabItem? reordered = null;
		demo.Tabs.TabDragReordered += (_, e) => reordered = e.TabItem;

		var report = Tab(demo, "Report");
		// Starting order is Home, Report, New tab 1, New tab 2, Preview.txt; dx carries Report's
		// right edge to New tab 2's right edge, so Report passes both new tabs.
		Drag(window, report, Tab(demo, "New tab 2").Bounds.Right - report.Bounds.Right);

		Assert.Same(report, reordered);
		Assert.Same(report, demo.Tabs.SelectedItem);
		Assert.Equal(new object?[] { "Home", "New tab 1", "New tab 2", "Report", "Preview.txt" }, VisualOrder(demo.Tabs));
		// The items collection is reordered too; only the relative place of Report and New tab 2
		// is checked there.
		var items = demo.Tabs.Items.Cast<AdvancedTabItem>().Select(t => t.Header).ToList();
		Assert.True(items.IndexOf("Report") > items.IndexOf("New tab 2"));
	}

	[AvaloniaFact]
	public void A_dragged_tab_stays_within_its_group()
	{
		var (window, demo) = ShowDemo();
		window.Click(Part<NewTabButton>(demo.Tabs, "PART_NewTabButton"));
		var added = Tab(demo, "New tab 1");
		// The drag range of the normal group runs from Report's left edge to New tab 1's right
		// edge; the pinned Home tab lies outside it.
		var range = demo.Tabs.TabPanel!.GetDragRange(TabLayoutKind.Normal);
		Assert.Equal(AnimatedPanelBase.GetArrangeBounds(Tab(demo, "Report")).Left, range.Item1);
		Assert.Equal(AnimatedPanelBase.GetArrangeBounds(added).Right, range.Item2);

		// Past the pinned Home tab and the start of the strip, the tab stops at the start of the normal group
		Drag(window, added, -600);

		// New tab 1 stops first among the normal tabs, and Home keeps its pinned kind, so the drag
		// never crossed into the pinned group.
		Assert.Equal(new object?[] { "Home", "New tab 1", "Report", "Preview.txt" }, VisualOrder(demo.Tabs));
		Assert.Equal(TabLayoutKind.Pinned, Tab(demo, "Home").LayoutKind);
	}

	[AvaloniaFact]
	public void Many_tabs_shrink_scroll_or_are_listed_by_the_menu_button()
	{
		var (window, demo) = ShowDemo();
		// Fifteen new tabs are more than the 700 px window can show at full width.
		for (var i = 0; i < 15; i++)
			window.Click(Part<NewTabButton>(demo.Tabs, "PART_NewTabButton"));
		var panel = demo.Tabs.TabPanel!;
		var presenter = Part<ScrollableOverflowPresenter>(demo.Tabs, "PART_HeaderPresenter");

		Assert.Equal(TabOverflowBehavior.Shrink, demo.Tabs.TabOverflowBehavior);
		// Under Shrink the panel fits in the header presenter, with half a pixel allowed for
		// rounding.
		Assert.True(panel.Bounds.Width <= presenter.Bounds.Width + 0.5);
		var shrunk = AnimatedPanelBase.GetArrangeBounds(Tab(demo, "New tab 1")).Width;

		demo.Tabs.TabOverflowBehavior = TabOverflowBehavior.ScrollWithMenu;
		Dispatcher.UIThread.RunJobs();
		// Under ScrollWithMenu the tabs are wider than the shrunk width, the control reports
		// overflow, takes the :overflowed class and shows the forward scroll button.
		Assert.True(AnimatedPanelBase.GetArrangeBounds(Tab(demo, "New tab 1")).Width > shrunk);
		Assert.True(demo.Tabs.IsOverflowed);
		Assert.Contains(":overflowed", demo.Tabs.Classes);
		var forward = Part<RepeatButton>(demo.Tabs, "PART_ScrollForwardButton");
		Assert.True(forward.IsVisible);
		window.Click(forward);
		Assert.True(presenter.Offset.X > 0);

		AdvancedTabControlMenuEventArgs? opening = null;
		demo.Tabs.MenuOpening += (_, e) => opening = e;
		window.Click(Part<Button>(demo.Tabs, "PART_MenuButton"));
		Assert.NotNull(opening);
		// The menu holds one item per tab, Home first, and running that item's command selects
		// Home.
		Assert.Equal(demo.Tabs.Items.Count, opening!.Menu.Items.Count);
		var homeItem = (MenuItem)opening.Menu.Items[0]!;
		Assert.Equal("Home", homeItem.Header);
		homeItem.Command!.Execute(homeItem.CommandParameter);
		Assert.Same(Tab(demo, "Home"), demo.Tabs.SelectedItem);
	}

	[AvaloniaFact]
	public void New_tab_button_raises_NewTabRequested()
	{
		var (window, demo) = ShowDemo();
		var requested = 0;
		demo.Tabs.NewTabRequested += (_, _) => requested++;

		window.Click(Part<NewTabButton>(demo.Tabs, "PART_NewTabButton"));

		Assert.Equal(1, requested);
		Assert.Equal("New tab 1", ((AdvancedTabItem)demo.Tabs.SelectedItem!).Header);
	}

	[AvaloniaFact]
	public void Ctrl_Tab_and_Ctrl_number_keys_switch_tabs()
	{
		var (window, demo) = ShowDemo();
		window.Click(Tab(demo, "Home"));

		// Traced from Home: Ctrl+Tab gives Report, Ctrl+Shift+1 gives Preview.txt, Ctrl+Alt+1
		// gives Home and Ctrl+9 gives Report.
		window.KeyPress(Key.Tab, RawInputModifiers.Control);
		Assert.Equal("Report", ((AdvancedTabItem)demo.Tabs.SelectedItem!).Header);

		window.KeyPress(Key.D1, RawInputModifiers.Control | RawInputModifiers.Shift);
		Assert.Equal("Preview.txt", ((AdvancedTabItem)demo.Tabs.SelectedItem!).Header);

		window.KeyPress(Key.D1, RawInputModifiers.Control | RawInputModifiers.Alt);
		Assert.Equal("Home", ((AdvancedTabItem)demo.Tabs.SelectedItem!).Header);

		window.KeyPress(Key.D9, RawInputModifiers.Control);
		Assert.Equal("Report", ((AdvancedTabItem)demo.Tabs.SelectedItem!).Header);
	}

	[AvaloniaFact]
	public void Ctrl_Tab_steps_through_the_tabs_in_the_order_the_strip_shows_them_after_a_tab_is_pinned()
	{
		var (window, demo) = ShowDemo();
		var preview = Tab(demo, "Preview.txt");
		// Two clicks on the toggle first promote the preview tab to normal and then pin it, so the
		// strip order no longer matches the order the demo made its tabs in.
		window.Click(Part<Button>(preview, "PART_ToggleLayoutKindButton"));
		window.Click(Part<Button>(preview, "PART_ToggleLayoutKindButton"));
		Assert.Equal(new object?[] { "Home", "Preview.txt", "Report" }, VisualOrder(demo.Tabs));

		window.Click(Tab(demo, "Report"));
		// From Report, last in the strip, Ctrl+Tab wraps to Home; two more steps reach Preview.txt
		// then Report, and Ctrl+Shift+Tab steps back to Preview.txt.
		window.KeyPress(Key.Tab, RawInputModifiers.Control);
		Assert.Equal("Home", ((AdvancedTabItem)demo.Tabs.SelectedItem!).Header);

		window.KeyPress(Key.Tab, RawInputModifiers.Control);
		window.KeyPress(Key.Tab, RawInputModifiers.Control);
		Assert.Equal("Report", ((AdvancedTabItem)demo.Tabs.SelectedItem!).Header);

		window.KeyPress(Key.Tab, RawInputModifiers.Control | RawInputModifiers.Shift);
		Assert.Equal("Preview.txt", ((AdvancedTabItem)demo.Tabs.SelectedItem!).Header);
	}

	[AvaloniaFact]
	public void Tint_and_flash_colours_colour_a_tab()
	{
		var (_, demo) = ShowDemo();
		var report = Tab(demo, "Report");
		// Report's own background has red equal to blue, yet its chrome brush, which is the
		// EffectiveBackground, has red well above blue, so the chrome shows the tinted result.
		var background = ((ISolidColorBrush)report.Background!).Color;
		var chrome = ((ISolidColorBrush)Part<TabItemBorder>(report, "PART_TabChrome").Background!).Color;

		// The chrome draws the grey background in the orange hue of the tint
		Assert.Equal(background.R, background.B);
		Assert.True(chrome.R > chrome.B + 20);
		Assert.Same(report.EffectiveBackground, Part<TabItemBorder>(report, "PART_TabChrome").Background);

		// The flash border is hidden until FlashMode is Flash; once jobs run it shows, filled with
		// FlashColor.
		var flash = Part<Border>(report, "PART_Flash");
		Assert.False(flash.IsVisible);
		report.FlashMode = TabFlashMode.Flash;
		Dispatcher.UIThread.RunJobs();
		Assert.True(flash.IsVisible);
		Assert.Equal(report.FlashColor, ((ISolidColorBrush)flash.Background!).Color);
	}

	[Fact]
	public void Shrinking_cuts_the_widest_tabs_first_and_not_below_the_minimum()
	{
		// The three widths total 350 and must fit 240: cutting 200 down to 100 leaves 250, then
		// both 100s drop to 95, giving 95, 50, 95 = 240 with 50 untouched.
		var extents = new[] { 100d, 50d, 200d };
		AdvancedTabPanel.ShrinkExtents(extents, 240, 30);
		Assert.Equal(new[] { 95d, 50d, 95d }, extents);

		extents = new[] { 100d, 50d, 200d };
		// A target of 60 is below the 30 px minimum for three tabs, so all stop at 30 and the
		// total stays 90.
		AdvancedTabPanel.ShrinkExtents(extents, 60, 30);
		Assert.Equal(new[] { 30d, 30d, 30d }, extents);

		extents = new[] { 100d, 50d };
		// An unbounded target leaves the extents unchanged.
		AdvancedTabPanel.ShrinkExtents(extents, double.PositiveInfinity, 30);
		Assert.Equal(new[] { 100d, 50d }, extents);
	}

	[AvaloniaFact]
	public void Panel_orders_pinned_then_normal_then_preview_tabs()
	{
		// The items are added in reverse order of kind, so the check proves the panel sorts by
		// layout kind rather than by item order.
		var tabs = new AdvancedTabControl
		{
			Items =
			{
				new AdvancedTabItem { Header = "preview", LayoutKind = TabLayoutKind.Preview },
				new AdvancedTabItem { Header = "normal" },
				new AdvancedTabItem { Header = "pinned", LayoutKind = TabLayoutKind.Pinned },
			},
		};
		new Window { Width = 500, Height = 200, Content = tabs }.ShowAndLayout();

		Assert.Equal(new object?[] { "pinned", "normal", "preview" }, VisualOrder(tabs));
		Assert.Equal(new object?[] { "normal" }, tabs.TabPanel!.GetTabItemElements(TabLayoutKind.Normal).Select(t => t.Header));
		var x = tabs.TabPanel.GetTabItemElements(null).Select(t => AnimatedPanelBase.GetArrangeBounds(t).X).ToArray();
		Assert.True(x[0] < x[1] && x[1] < x[2]);
	}

	[AvaloniaFact]
	public void A_tab_dropped_on_the_first_normal_slot_after_a_later_pinned_tab_stays_there()
	{
		// New tab 1 is pinned and sits after Home; New tab 2 is normal and goes after Report.
		var (window, demo) = ShowDemo();
		window.Click(Part<NewTabButton>(demo.Tabs, "PART_NewTabButton"));
		window.Click(Part<Button>(Tab(demo, "New tab 1"), "PART_ToggleLayoutKindButton"));
		window.Click(Part<NewTabButton>(demo.Tabs, "PART_NewTabButton"));
		Assert.Equal(new object?[] { "Home", "New tab 1", "Report", "New tab 2", "Preview.txt" }, VisualOrder(demo.Tabs));

		// Dragged far left, New tab 2 stops at the first normal slot, after the pinned New tab 1,
		// not before it.
		Drag(window, Tab(demo, "New tab 2"), -600);

		Assert.Equal(new object?[] { "Home", "New tab 1", "New tab 2", "Report", "Preview.txt" }, VisualOrder(demo.Tabs));
	}

	[AvaloniaFact]
	public void Ctrl_Tab_switches_the_tabs_of_a_focused_tab_control_in_a_document_rather_than_opening_the_switcher()
	{
		// Puts the demo inside one of two tabbed documents of a dock site, so Ctrl+Tab could go to
		// either the tab control or the dock site.
		var demo = new TabsDemo();
		var docs = new TabbedMdiContainer { Windows = { new DocumentWindow { Title = "Tabs", Content = demo }, new DocumentWindow { Title = "Other" } } };
		var dockSite = new DockSite { Content = new Workspace { Content = new TabbedMdiHost { Child = docs } } };
		var window = new Window { Width = 700, Height = 300, Content = dockSite }.ShowAndLayout();
		window.Click(Tab(demo, "Home"));

		window.KeyPress(Key.Tab, RawInputModifiers.Control, PhysicalKey.Tab, null);

		Assert.Equal("Report", ((AdvancedTabItem)demo.Tabs.SelectedItem!).Header);
		// GetOpenSwitcher returning null shows the dock site opened no switcher for the key press.
		Assert.Null(dockSite.GetOpenSwitcher());
	}
}
