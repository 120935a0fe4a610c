/*
 * Headless UI tests for settings cards, groups and expanders, the segmented bar, the ring spinner,
 * the circular progress bar, the multi-column panel, the example logo and their automation peers.
 * Some tests read controls from the SettingsAndProgressDemo inside a new MainWindow; others place
 * a single control in a plain window through ShowInWindow. Tick forces a render timer tick and
 * runs dispatcher jobs so animations and transforms advance before values are read. The animation
 * tests sleep between two ticks so the second sample falls at a later time. ArrangePanel measures
 * and arranges a MultiColumnPanel directly, without a window.
 */
using System.Linq;
using System.Threading;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Shapes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Example;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Images;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Xunit;
using static QuaneniaSoftware.Avalonia.Tests.TestHelpers;

namespace QuaneniaSoftware.Avalonia.Tests;

public class SettingsSegmentedProgressTests
{
	/// <summary>
	/// Opens a new MainWindow and returns its demo; Single fails the test if the window holds none
	/// or more than one.
	/// </summary>
	private static SettingsAndProgressDemo ShowDemo(out MainWindow window)
	{
		window = new MainWindow().ShowAndLayout();
		return window.GetVisualDescendants().OfType<SettingsAndProgressDemo>().Single();
	}

	private static void Tick()
	{
		AvaloniaHeadlessPlatform.ForceRenderTimerTick();
		Dispatcher.UIThread.RunJobs();
	}

	/// <summary>
	/// Places the control in a window 400 high and 600 wide unless another width is given.
	/// </summary>
	private static Window ShowInWindow(Control content, double width = 600)
		=> new Window { Width = width, Height = 400, Content = content }.ShowAndLayout();

	[AvaloniaFact]
	public void Settings_cards_show_content_right_of_the_header_and_the_expander_toggle_shows_and_hides_its_cards()
	{
		var demo = ShowDemo(out var window);
		var card = demo.DarkModeCard;
		// In the main window the card is wide enough to stay unwrapped.
		Assert.DoesNotContain(":wrapped", card.Classes);
		var header = Part<ContentPresenter>(card, "PART_HeaderPresenter");
		var content = Part<ContentPresenter>(card, "PART_ContentPresenter");
		// The content starts to the right of the header's right edge.
		Assert.True(content.TranslatePoint(default, card)!.Value.X > header.TranslatePoint(default, card)!.Value.X + header.Bounds.Width);
		Assert.Equal("Settings", Part<ContentPresenter>(demo.SettingsGroup, "PART_HeaderPresenter").Content);

		var expander = demo.NotificationsExpander;
		var nested = expander.Items.OfType<SettingsCard>().First();
		// The items region stays hidden while the expander is collapsed.
		Assert.False(Part<Border>(expander, "PART_ItemsRegion").IsVisible);

		var toggle = expander.GetVisualDescendants().OfType<SettingsExpanderToggleButton>().Single();
		// The toggle is brought into view and jobs are run first, so it is on screen for the
		// simulated click.
		toggle.BringIntoView();
		Dispatcher.UIThread.RunJobs();
		window.Click(toggle);
		Assert.True(expander.IsExpanded);
		Assert.Contains(":expanded", expander.Classes);
		Assert.True(nested.IsEffectivelyVisible);
		// Nested cards appear below the toggle.
		Assert.True(nested.TranslatePoint(default, window)!.Value.Y >= toggle.TranslatePoint(default, window)!.Value.Y + toggle.Bounds.Height);

		window.Click(toggle);
		Assert.False(expander.IsExpanded);
		Assert.False(nested.IsEffectivelyVisible);
	}

	[AvaloniaFact]
	public void Settings_card_wraps_its_content_below_the_header_at_or_below_the_wrap_threshold()
	{
		var card = new SettingsCard { Header = "Header", Description = "Description", Content = new Button { Content = "Act" } };
		var window = ShowInWindow(card, 500);
		Assert.False(card.IsWrapped);
		var header = Part<ContentPresenter>(card, "PART_HeaderPresenter");
		var content = Part<ContentPresenter>(card, "PART_ContentPresenter");

		// Narrowing from 500 to 470 crosses the card's default wrap threshold.
		window.Width = 470;
		Dispatcher.UIThread.RunJobs();
		Assert.True(card.IsWrapped);
		Assert.Contains(":wrapped", card.Classes);
		Assert.True(content.TranslatePoint(default, card)!.Value.Y > header.TranslatePoint(default, card)!.Value.Y + header.Bounds.Height);

		// Lowering the threshold to 300 unwraps the card at the same width.
		card.WrapThreshold = 300;
		Dispatcher.UIThread.RunJobs();
		Assert.False(card.IsWrapped);
		Assert.DoesNotContain(":wrapped", card.Classes);
	}

	[AvaloniaFact]
	public void Settings_descriptions_wrap_onto_more_lines_in_a_narrow_pane()
	{
		var demo = new SettingsAndProgressDemo();
		// A 220-wide window forces descriptions to break into lines.
		var window = ShowInWindow(demo, 220);
		foreach (var owner in new Control[] { demo.SettingsGroup, demo.DarkModeCard, demo.NotificationsExpander })
		{
			var text = Part<TextBlock>(Part<ContentPresenter>(owner, "PART_DescriptionPresenter"));
			Assert.True(text.TextLayout.TextLines.Count > 1);
			// Each description's right edge stays inside the window.
			Assert.True(text.TranslatePoint(new Point(text.Bounds.Width, 0), window)!.Value.X <= window.Bounds.Width);
		}
	}

	[AvaloniaFact]
	public void Settings_card_clicks_only_when_click_is_enabled_or_a_command_is_set()
	{
		var clicks = 0;
		var card = new SettingsCard { Header = "Header" };
		card.Click += (_, _) => clicks++;
		var window = ShowInWindow(card);

		// With no command set, a click does not raise Click.
		window.Click(card);
		Assert.Equal(0, clicks);

		// Setting a command turns IsClickEnabled on by itself.
		card.Command = new DelegateCommand<object>(_ => { });
		Assert.True(card.IsClickEnabled);
		window.Click(card);
		Assert.Equal(1, clicks);
	}

	[AvaloniaFact]
	public void Segmented_bar_selects_a_clicked_segment_or_the_next_by_arrow_key_and_moves_the_indicator_there()
	{
		var demo = ShowDemo(out var window);
		var bar = demo.SegmentedBar;
		// With animation off, the indicator is at its target by the next tick.
		ThemeProperties.SetIsAnimationEnabled(bar, false);
		var items = bar.Items.OfType<SegmentedBarItem>().ToList();
		var indicator = Part<ContentPresenter>(bar, "PART_SelectionPresenter");

		window.Click(items[1]);
		Tick();
		Assert.Equal(1, bar.SelectedIndex);
		Assert.Contains(":selected", items[1].Classes);
		Assert.DoesNotContain(":selected", items[0].Classes);
		AssertIndicatorCovers(indicator, items[1]);

		// The right arrow moves the selection from index 1 to the next segment, index 2.
		window.KeyPressQwerty(PhysicalKey.ArrowRight, RawInputModifiers.None);
		Tick();
		Assert.Equal(2, bar.SelectedIndex);
		AssertIndicatorCovers(indicator, items[2]);
	}

	/// <summary>
	/// Compares both origins in root coordinates to within one decimal place, and the sizes
	/// exactly.
	/// </summary>
	private static void AssertIndicatorCovers(Visual indicator, SegmentedBarItem item)
	{
		var itemOrigin = item.TranslatePoint(default, (Visual)item.GetVisualRoot()!)!.Value;
		var indicatorOrigin = indicator.TranslatePoint(default, (Visual)item.GetVisualRoot()!)!.Value;
		Assert.Equal(itemOrigin.X, indicatorOrigin.X, 1);
		Assert.Equal(itemOrigin.Y, indicatorOrigin.Y, 1);
		Assert.Equal(item.Bounds.Size, indicator.Bounds.Size);
	}

	[AvaloniaFact]
	public void Vertical_segmented_bar_moves_the_indicator_down_and_scrolls_in_its_overflow_presenter()
	{
		// Five items in a vertical bar only 60 high make the overflow content taller than its
		// viewport.
		var bar = new SegmentedBar { Orientation = global::Avalonia.Layout.Orientation.Vertical, Height = 60, ItemsSource = new[] { "A", "B", "C", "D", "E" } };
		ThemeProperties.SetIsAnimationEnabled(bar, false);
		var window = ShowInWindow(bar);
		Tick();
		Assert.Contains(":vertical", bar.Classes);
		var overflow = Part<ScrollableOverflowPresenter>(bar, "PART_OverflowPresenter");
		Assert.True(overflow.Extent.Height > overflow.Viewport.Height);

		bar.SelectedIndex = 4;
		// Bringing the last container into view scrolls the overflow presenter; two ticks let the
		// scroll and the indicator settle.
		bar.ContainerFromIndex(4)!.BringIntoView();
		Tick();
		Tick();
		Assert.True(overflow.Offset.Y > 0);
		AssertIndicatorCovers(Part<ContentPresenter>(bar, "PART_SelectionPresenter"), (SegmentedBarItem)bar.ContainerFromIndex(4)!);
	}

	[AvaloniaFact]
	public void Ring_spinner_spins_while_spinning_and_hides_its_arc_when_stopped()
	{
		var demo = ShowDemo(out _);
		var spinner = demo.RingSpinner;
		var arc = Part<Arc>(spinner, "PART_Arc");
		Assert.Contains(":clockwise", spinner.Classes);
		// The arc is 32 wide in the demo.
		Assert.Equal(32, arc.Bounds.Width);

		Tick();
		var first = arc.RenderTransform!.Value;
		// Sleeping 50 ms makes the second tick sample a later point in the spin.
		Thread.Sleep(50);
		Tick();
		Assert.NotEqual(first, arc.RenderTransform!.Value);

		// Unchecking the toggle stops the spinner and hides its arc.
		demo.SpinToggle.IsChecked = false;
		Dispatcher.UIThread.RunJobs();
		Assert.Contains(":stopped", spinner.Classes);
		Assert.False(arc.IsEffectivelyVisible);
	}

	[AvaloniaFact]
	public void Ring_spinner_draws_a_circle_of_its_radius_in_a_wider_box()
	{
		// With padding 4, the inner box is 52 by 32; the radius is 16, half of the smaller side,
		// so the arc is 32 by 32 and not stretched to the width.
		var spinner = new RingSpinner { Width = 60, Height = 40, Padding = new Thickness(4), IsSpinning = true };
		ShowInWindow(spinner);
		Dispatcher.UIThread.RunJobs();

		Assert.Equal(16, spinner.Radius);
		var arc = Part<Arc>(spinner, "PART_Arc");
		Assert.Equal(new Size(32, 32), arc.Bounds.Size);
	}

	[AvaloniaFact]
	public void Circular_progress_bar_shows_the_value_as_an_arc_with_percent_text_and_spins_when_indeterminate()
	{
		var demo = ShowDemo(out _);
		var bar = demo.ProgressBar;
		var arc = Part<Arc>(bar, "PART_Indicator");
		var text = Part<TextBlock>(bar, "PART_ProgressText");
		Assert.Equal(42, bar.Value);
		// With the 0 to 100 range, value 42 sweeps 42 percent of 360, 151.2 degrees.
		Assert.Equal(360 * 0.42, arc.SweepAngle, 6);
		// The format gets the value, the percent, the minimum and the maximum, in that order.
		Assert.Equal(string.Format(bar.ProgressTextFormat, 42, 42.0, 0.0, 100.0), text.Text);
		Assert.Contains("42", text.Text);
		Assert.True(text.IsEffectivelyVisible);

		demo.ProgressSlider.Value = 75;
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(270, arc.SweepAngle, 6);

		demo.IndeterminateCheckBox.IsChecked = true;
		Dispatcher.UIThread.RunJobs();
		Assert.Contains(":indeterminate", bar.Classes);
		// While indeterminate, the sweep is fixed at 90 degrees, the percent text hides, and the
		// arc rotates through a RotateTransform.
		Assert.Equal(90, arc.SweepAngle);
		Assert.False(text.IsEffectivelyVisible);
		Tick();
		var first = ((RotateTransform)arc.RenderTransform!).Angle;
		Thread.Sleep(50);
		Tick();
		Assert.NotEqual(first, ((RotateTransform)arc.RenderTransform!).Angle);
	}

	[AvaloniaFact]
	public void Progress_angle_is_the_share_of_the_range_and_a_custom_format_gets_value_percent_minimum_and_maximum()
	{
		// Range 10 to 60 with value 35 gives (35 - 10) / (60 - 10) = 0.5, so a 180 degree sweep
		// and 50 percent, formatted as "35 of 10-60 (50%)".
		var bar = new CircularProgressBar { Minimum = 10, Maximum = 60, Value = 35, ProgressTextFormat = "{0} of {2}-{3} ({1:0}%)", Width = 40, Height = 40 };
		ShowInWindow(bar);

		Assert.Equal(180, bar.TemplateSettings.SweepAngle);
		Assert.Equal("35 of 10-60 (50%)", Part<TextBlock>(bar, "PART_ProgressText").Text);

		// A zero-width range, with the minimum equal to the maximum, gives a full 360 degree
		// sweep.
		bar.Minimum = bar.Maximum = 60;
		Assert.Equal(360, bar.TemplateSettings.SweepAngle);

		// Disallowing the text adds the no-progress-text pseudo-class.
		bar.IsProgressTextAllowed = false;
		Assert.Contains(":no-progress-text", bar.Classes);
	}

	[AvaloniaFact]
	public void Multi_column_panel_flows_the_demo_items_into_two_balanced_columns()
	{
		var demo = ShowDemo(out _);
		var panel = demo.MultiColumnPanel;
		var children = panel.Children;

		// In the demo, the first two children stack in the left column with a gap of 4, the third
		// starts a right-aligned column at the top 12 past the first column, and the panel's
		// height ends at the second child's bottom.
		Assert.Equal(children[0].Bounds.Left, children[1].Bounds.Left);
		Assert.Equal(children[0].Bounds.Bottom + 4, children[1].Bounds.Top);
		Assert.Equal(0, children[2].Bounds.Top);
		Assert.Equal(panel.Bounds.Width - children[2].Bounds.Width, children[2].Bounds.Left);
		Assert.Equal(children[0].Bounds.Width + 12, children[2].Bounds.Left, 0);
		Assert.Equal(children[1].Bounds.Bottom, panel.Bounds.Height);
	}

	/// <summary>
	/// Adds borders 20 high, uses a horizontal spacing of 10, measures with unbounded height and
	/// arranges at the given width.
	/// </summary>
	private static MultiColumnPanel ArrangePanel(int childCount, double width, int maxColumnCount, double minColumnWidth = 0, bool canRemoveEmptyColumns = false)
	{
		var panel = new MultiColumnPanel { MaxColumnCount = maxColumnCount, MinColumnWidth = minColumnWidth, CanRemoveEmptyColumns = canRemoveEmptyColumns, HorizontalSpacing = 10 };
		for (var i = 0; i < childCount; i++)
			panel.Children.Add(new Border { Height = 20 });
		panel.Measure(new Size(width, double.PositiveInfinity));
		panel.Arrange(new Rect(panel.DesiredSize.WithWidth(width)));
		return panel;
	}

	private static int[] ColumnLefts(MultiColumnPanel panel)
		=> panel.Children.Select(x => (int)x.Bounds.Left).ToArray();

	[AvaloniaFact]
	public void Multi_column_panel_balances_columns_and_keeps_them_at_least_the_minimum_width()
	{
		// 320 wide with 3 columns and two gaps of 10 gives (320 - 20) / 3 = 100 per column, with
		// lefts 0, 110 and 220, and two 20-high children per column, 40 in all.
		var panel = ArrangePanel(6, 320, 3);
		Assert.Equal(new[] { 0, 0, 110, 110, 220, 220 }, ColumnLefts(panel));
		Assert.Equal(40, panel.DesiredSize.Height);
		Assert.Equal(100, panel.Children[0].Bounds.Width);

		// Three columns of at least 120 would need 380, so two columns remain: (320 - 10) / 2 =
		// 155, with the second column at 165 and three children in each.
		panel = ArrangePanel(6, 320, 3, minColumnWidth: 120);
		Assert.Equal(new[] { 0, 0, 0, 165, 165, 165 }, ColumnLefts(panel));
	}

	[AvaloniaFact]
	public void Multi_column_panel_removes_empty_columns_only_when_allowed()
	{
		// With removal allowed, a single child spans the full 320; without it, the child keeps the
		// 100 wide first of three columns.
		var panel = ArrangePanel(1, 320, 3, canRemoveEmptyColumns: true);
		Assert.Equal(320, panel.Children[0].Bounds.Width);

		panel = ArrangePanel(1, 320, 3);
		Assert.Equal(100, panel.Children[0].Bounds.Width);
	}

	[AvaloniaFact]
	public void Fundamentals_logo_loads_as_a_48_pixel_image_in_the_demo()
	{
		var demo = ShowDemo(out _);
		var logo = Assert.IsType<FundamentalsLogo48>(demo.Logo.Source);
		// The logo drawing is a group of seven children, shown at 48 by 48 and reported as not
		// adaptable.
		Assert.Equal(7, ((DrawingGroup)logo.Drawing!).Children.Count);
		Assert.Equal(new Size(48, 48), demo.Logo.Bounds.Size);
		Assert.False(QuaneniaSoftware.UI.Avalonia.Media.ImageProvider.GetCanAdapt(logo));
	}

	[AvaloniaFact]
	public void Settings_segmented_and_progress_controls_return_their_automation_peers_and_the_peers_act()
	{
		var demo = ShowDemo(out _);
		Assert.IsType<SettingsCardAutomationPeer>(ControlAutomationPeer.CreatePeerForElement(demo.DarkModeCard));
		Assert.IsType<SettingsGroupAutomationPeer>(ControlAutomationPeer.CreatePeerForElement(demo.SettingsGroup));
		Assert.IsType<SegmentedBarAutomationPeer>(ControlAutomationPeer.CreatePeerForElement(demo.SegmentedBar));

		// Expanding through the peer expands the control and is reported back as Expanded.
		var expander = Assert.IsType<SettingsExpanderAutomationPeer>(ControlAutomationPeer.CreatePeerForElement(demo.NotificationsExpander));
		expander.Expand();
		Assert.True(demo.NotificationsExpander.IsExpanded);
		Assert.Equal(global::Avalonia.Automation.ExpandCollapseState.Expanded, expander.ExpandCollapseState);

		var item = demo.SegmentedBar.Items.OfType<SegmentedBarItem>().Last();
		var itemPeer = ControlAutomationPeer.CreatePeerForElement(item);
		Assert.Equal("segmented bar item", itemPeer.GetLocalizedControlType());
		// Selecting the last of the demo's segments through its peer gives index 2.
		itemPeer.GetProvider<ISelectionItemProvider>()!.Select();
		Assert.Equal(2, demo.SegmentedBar.SelectedIndex);
		Assert.True(itemPeer.GetProvider<ISelectionItemProvider>()!.IsSelected);

		// The progress bar's range value provider reports the demo value of 42.
		var progress = ControlAutomationPeer.CreatePeerForElement(demo.ProgressBar).GetProvider<IRangeValueProvider>()!;
		Assert.Equal(42, progress.Value);
	}
}
