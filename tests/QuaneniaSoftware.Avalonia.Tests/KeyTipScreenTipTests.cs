/*
 * Exercises key tip mode and screen tips through the example ribbon and toolbar demo in headless
 * windows. Each scenario first stops any key tip mode left running, then focuses a text box. It
 * sends Alt and Escape through Press and letters or digits through Type, and each of these settles
 * the window before the assertions read the shown key tips from the visual tree.
 * KeyTipService.Current and AllowedKeyTipModeShortcuts are static, so they are shared across
 * tests. That is why the show helpers stop the mode first and the shortcut test restores the
 * setting in a finally block.
 */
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
using static QuaneniaSoftware.Avalonia.Tests.TestHelpers;

namespace QuaneniaSoftware.Avalonia.Tests;

/// <summary>
/// Key tips and screen tips through the example's ribbon and toolbar, and the rules they rest on.
/// </summary>
public class KeyTipScreenTipTests
{
	// Focuses the window's text box, the main focus scope that key tip mode gives the focus back to
	private static void FocusTextBox(Window window)
	{
		window.GetVisualDescendants().OfType<TextBox>().First().Focus();
		Settle(window);
	}

	// Shows the example's ribbon in a ribbon window (key tip mode of an earlier test is left first)
	private static (RibbonWindow Window, ExampleRibbon View) ShowRibbon(double width = 900)
	{
		KeyTipService.Current.EnsureKeyTipModeStopped();
		var view = new ExampleRibbon();
		// The text box is the last child of the dock panel, so it fills the space below the ribbon
		// and gives FocusTextBox its target.
		var window = new RibbonWindow { Width = width, Height = 500, Content = new DockPanel { Children = { view, new TextBox() } } };
		DockPanel.SetDock(view, Dock.Top);
		window.ShowAndLayout();
		FocusTextBox(window);
		return (window, view);
	}

	// Shows a window with a toolbar that is a root key tip scope, and a text box
	private static Window ShowToolBar(Control content, double width = 600)
	{
		KeyTipService.Current.EnsureKeyTipModeStopped();
		var window = new Window { Width = width, Height = 300, Content = content };
		window.ShowAndLayout();
		FocusTextBox(window);
		return window;
	}

	private static void Press(Window window, Key key, PhysicalKey physicalKey, RawInputModifiers modifiers = RawInputModifiers.None)
	{
		// The press carries the given modifiers and the release carries none. For Alt this is a
		// bare press and release of the key, which the tests use to start and to end key tip mode.
		window.KeyPress(key, modifiers, physicalKey, null);
		window.KeyRelease(key, RawInputModifiers.None, physicalKey, null);
		Settle(window);
	}

	private static void PressAlt(Window window) => Press(window, Key.LeftAlt, PhysicalKey.AltLeft, RawInputModifiers.Alt);

	private static void Type(Window window, string text)
	{
		// Letters and digits reach key tip mode as text input, while Alt and Escape are sent as
		// key presses through Press.
		window.KeyTextInput(text);
		Settle(window);
	}

	// The texts of the shown key tips, sorted
	private static string[] Tips(Window window)
		=> window.GetVisualDescendants().OfType<KeyTip>().Select(k => k.Text).OrderBy(t => t, StringComparer.Ordinal).ToArray();

	/// <summary>
	/// Single throws when no tip, or more than one tip, has that text, so the lookup also checks
	/// that the text is unique.
	/// </summary>
	private static KeyTip Tip(Window window, string text) => window.GetVisualDescendants().OfType<KeyTip>().Single(k => k.Text == text);

	/// <summary>
	/// Single throws unless exactly one command of type T has the key. The type filter lets a
	/// toggle button and a plain button be looked up separately.
	/// </summary>
	private static T Command<T>(ExampleRibbon view, string key) where T : BarButton
		=> view.Ribbon.GetVisualDescendants().OfType<T>().Single(b => b.Key == key);

	[AvaloniaFact]
	public void Alt_shows_the_ribbon_key_tips_and_letters_select_a_tab_and_invoke_its_command()
	{
		var (window, view) = ShowRibbon();

		PressAlt(window);
		Assert.Equal(new[] { "00", "1", "F", "H", "I", "R", "S" }, Tips(window));
		var home = view.Ribbon.GetVisualDescendants().OfType<RibbonTabHeader>().Single(h => h.KeyTipText == "H");
		var tip = Tip(window, "H");
		// The tip's layer adorns the header (headless, the compositor places the layer): it has the header's size
		var layer = (Visual)tip.GetVisualParent()!;
		Assert.Equal(home.Bounds.Size, layer.Bounds.Size);
		// The tip's rectangle in layer coordinates must be centred on the header within half a
		// pixel, and must straddle the header's bottom edge.
		var tipBounds = new Rect(tip.TranslatePoint(default, layer)!.Value, tip.Bounds.Size);
		var headerBottom = new Point(home.Bounds.Width / 2, home.Bounds.Height);
		Assert.Equal(headerBottom.X, tipBounds.Center.X, 0.5);
		Assert.InRange(headerBottom.Y, tipBounds.Top, tipBounds.Bottom);

		// The Insert tab: its commands' key tips; Esc goes back to the tabs
		Type(window, "I");
		// Typing a tab's letter selects that tab (index 1, Insert) and replaces the top tips with
		// that tab's command tips.
		Assert.Equal(1, view.Ribbon.SelectedIndex);
		Assert.Equal(new[] { "F", "P" }, Tips(window));
		Press(window, Key.Escape, PhysicalKey.Escape);
		Assert.Equal(new[] { "00", "1", "F", "H", "I", "R", "S" }, Tips(window));

		// The Home tab's Paste runs and key tip mode ends
		Type(window, "H");
		Assert.Equal(0, view.Ribbon.SelectedIndex);
		Assert.Equal(new[] { "1", "2", "C", "FG", "FK", "L", "V", "X" }, Tips(window));
		Type(window, "V");
		Assert.Equal("Ran: Paste", view.Ribbon.FooterContent);
		// Invoking a command ends key tip mode, so no tips remain.
		Assert.Empty(Tips(window));
	}

	[AvaloniaFact]
	public void Key_tips_of_several_letters_filter_as_typed_and_a_popup_button_opens_into_its_own_scope()
	{
		var (window, view) = ShowRibbon();
		PressAlt(window);
		Type(window, "H");

		// In the Home tab's scope, F only narrows the list to the two-letter tips that start with
		// it. The second letter picks one of them and runs it.
		Type(window, "F");
		Assert.Equal(new[] { "FG", "FK" }, Tips(window));
		Type(window, "G");
		Assert.Equal("Ran: Grow", view.Ribbon.FooterContent);

		// The gallery's key tip opens its menu (whose items have no key tips); Esc closes it and goes back
		PressAlt(window);
		Type(window, "H");
		Type(window, "L");
		var more = view.Ribbon.GetVisualDescendants().OfType<RibbonGalleryMoreButton>().Single();
		Assert.True(more.IsOpen);
		// The menu items carry no key tips, so the open menu's scope shows none.
		Assert.Empty(Tips(window));
		Press(window, Key.Escape, PhysicalKey.Escape);
		// Escape closes the menu and returns to the Home tab's scope, where V is shown again.
		Assert.False(more.IsOpen);
		Assert.Contains("V", Tips(window));
	}

	[AvaloniaFact]
	public void Esc_goes_back_one_scope_and_leaves_key_tip_mode_at_the_top()
	{
		var (window, _) = ShowRibbon();
		PressAlt(window);
		Type(window, "H");

		// Escape pops one scope at a time: from the Home tab back to the top tips, then out of key
		// tip mode.
		Press(window, Key.Escape, PhysicalKey.Escape);
		Assert.Equal(new[] { "00", "1", "F", "H", "I", "R", "S" }, Tips(window));
		Press(window, Key.Escape, PhysicalKey.Escape);
		Assert.Empty(Tips(window));

		// Pressing Alt again leaves the mode too
		PressAlt(window);
		Assert.NotEmpty(Tips(window));
		// A second Alt while the mode is on ends it.
		PressAlt(window);
		Assert.Empty(Tips(window));
	}

	[AvaloniaFact]
	public void A_minimized_ribbon_opens_the_tab_in_its_popup_and_esc_closes_it()
	{
		var (window, view) = ShowRibbon();
		// When the ribbon is minimized, a tab's key tip opens that tab's content in the minimized
		// popup instead of the tab area.
		view.Ribbon.IsMinimized = true;
		Settle(window);

		PressAlt(window);
		Type(window, "I");
		Assert.True(view.Ribbon.IsMinimizedPopupOpen);
		Assert.Equal(new[] { "F", "P" }, Tips(window));
		Press(window, Key.Escape, PhysicalKey.Escape);
		Assert.False(view.Ribbon.IsMinimizedPopupOpen);
	}

	[AvaloniaFact]
	public void Alt_on_a_standalone_toolbar_shows_its_key_tips_and_00_opens_the_overflow()
	{
		var demo = new ToolbarMenusDemo();
		// At 250 pixels the toolbar overflows, so its top tips include "00" for the overflow
		// button.
		var window = ShowToolBar(demo, width: 250);
		var ruler = demo.FindControl<BarCheckBox>("RulerCheckBox")!;
		var overflow = demo.ToolBar.GetVisualDescendants().OfType<StandaloneToolBarOverflowButton>().Single();

		PressAlt(window);
		Assert.Equal(new[] { "00", "B", "N", "S" }, Tips(window));
		// The first digit filters the tips to "00". The second completes it, which opens the
		// overflow flyout with a scope of its own.
		Type(window, "0");
		Assert.Equal(new[] { "00" }, Tips(window));
		Type(window, "0");
		Assert.True(overflow.Flyout!.IsOpen);
		Assert.Equal(new[] { "H", "R", "S", "V" }, Tips(window));

		Press(window, Key.Escape, PhysicalKey.Escape);
		Assert.False(overflow.Flyout.IsOpen);
		Assert.Equal(new[] { "00", "B", "N", "S" }, Tips(window));

		// Typing "00" as one text input completes the tip just as two single digits do.
		Type(window, "00");
		Type(window, "R");
		// Running the checkbox from the overflow checks it and ends key tip mode.
		Assert.True(ruler.IsChecked);
		Assert.Empty(Tips(window));
	}

	[AvaloniaFact]
	public void A_popup_buttons_key_tip_shows_its_menu_items_key_tips_and_one_runs_its_command()
	{
		var demo = new ToolbarMenusDemo();
		var window = ShowToolBar(demo);
		var share = demo.FindControl<BarPopupButton>("ShareButton")!;

		PressAlt(window);
		// At this width two items start with S, so they get S1 and S2, and typing S only filters.
		Type(window, "S");
		Assert.Equal(new[] { "S1", "S2" }, Tips(window));
		// 2 completes S2, the share popup button. It opens its menu and shows the menu items'
		// tips.
		Type(window, "2");
		Assert.True(share.IsOpen);
		Assert.Equal(new[] { "C", "E" }, Tips(window));

		Type(window, "E");
		Assert.Equal("Ran: Email", demo.FindControl<TextBlock>("Status")!.Text);
		Assert.False(share.IsOpen);
		Assert.Empty(Tips(window));
	}

	[AvaloniaFact]
	public void Key_tip_mode_shortcuts_choose_the_keys_that_start_it()
	{
		var window = ShowToolBar(new ToolbarMenusDemo());
		try
		{
			// With only F10 allowed, a bare Alt starts nothing.
			KeyTipService.AllowedKeyTipModeShortcuts = KeyTipModeShortcuts.F10;
			PressAlt(window);
			Assert.Empty(Tips(window));

			// F10 starts at once, before it is released
			window.KeyPress(Key.F10, RawInputModifiers.None, PhysicalKey.F10, null);
			Settle(window);
			Assert.Contains("N", Tips(window));
		}
		finally
		{
			KeyTipService.AllowedKeyTipModeShortcuts = KeyTipModeShortcuts.All;
		}
	}

	[AvaloniaFact]
	public void Equal_key_tip_texts_get_numbers_and_a_wrong_letter_flashes_the_key_tips()
	{
		var cut = new BarButton { Label = "Cut" };
		var copy = new BarButton { Label = "Copy" };
		var ran = "";
		cut.Click += (_, _) => ran = "Cut";
		copy.Click += (_, _) => ran = "Copy";
		var toolBar = new StandaloneToolBar { Items = { cut, copy, new BarButton { Label = "Off", IsEnabled = false } } };
		// Makes the toolbar a root key tip scope, so Alt in this plain window has a scope whose
		// tips it can show.
		KeyTipService.SetIsRootKeyTipScope(toolBar, true);
		var window = ShowToolBar(new StackPanel { Children = { toolBar, new TextBox() } });

		PressAlt(window);
		// Cut and Copy both start with C, so they get C1 and C2 in item order. The disabled Off
		// item still shows O, with a disabled tip.
		Assert.Equal(new[] { "C1", "C2", "O" }, Tips(window));
		Assert.False(Tip(window, "O").IsEnabled);

		// Z matches no tip. Every shown tip gets the :alert class and the mode stays on.
		Type(window, "Z");
		Assert.All(window.GetVisualDescendants().OfType<KeyTip>(), k => Assert.Contains(":alert", k.Classes));

		// A disabled command is not invoked
		Type(window, "O");
		// O matches the disabled tip, so nothing runs and all three tips stay.
		Assert.Equal(3, Tips(window).Length);

		Type(window, "C");
		Type(window, "2");
		Assert.Equal("Copy", ran);
	}

	[AvaloniaFact]
	public void Hovering_a_ribbon_command_shows_its_screen_tip_below_the_ribbon()
	{
		var (window, view) = ShowRibbon();
		var bold = Command<BarToggleButton>(view, "Bold");
		// A zero show delay lets the screen tip open within one settle.
		ToolTip.SetShowDelay(bold, 0);

		// Moves the pointer 4 pixels inside the button's top-left corner, converted to window
		// coordinates for the headless mouse.
		window.MouseMove(bold.TranslatePoint(new Point(4, 4), window)!.Value);
		Settle(window);

		var tip = Assert.IsType<ScreenTip>(ToolTip.GetTip(bold));
		Assert.True(ToolTip.GetIsOpen(bold));
		Assert.Same(tip, ScreenTipService.Current.CurrentScreenTip);
		// Only visible text blocks are read, so template parts hidden for this tip are not part of
		// the expected texts.
		var texts = tip.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text).ToArray();
		Assert.Equal(new[] { "Bold (Ctrl+B)", "Make the text bold.", "Press F1 for more help." }, texts);
		// The tip's top must be at or below the ribbon's bottom edge, in screen coordinates.
		Assert.True(tip.PointToScreen(default).Y >= view.Ribbon.PointToScreen(new Point(0, view.Ribbon.Bounds.Height)).Y);

		// While the tip is open its visual root is the window. After a key press the root is null.
		Assert.Same(window, tip.GetVisualRoot());

		// A key hides it
		Press(window, Key.A, PhysicalKey.A);
		Assert.Null(tip.GetVisualRoot());
	}

	[AvaloniaFact]
	public void A_screen_tip_that_only_repeats_the_visible_label_is_not_shown()
	{
		var (_, view) = ShowRibbon();

		// Cut's tip would only repeat its visible label, so none is set. Paste's tip carries its
		// shortcut in the header.
		Assert.Null(ToolTip.GetTip(Command<BarButton>(view, "Cut")));
		var paste = Assert.IsType<ScreenTip>(ToolTip.GetTip(Command<BarButton>(view, "Paste")));
		Assert.Equal("Paste (Ctrl+V)", paste.Header);
	}

	[AvaloniaFact]
	public void A_command_in_a_collapsed_group_runs_by_its_own_key_tip_through_the_groups_popup()
	{
		// At 280 pixels the Clipboard group collapses, and its collapsed button gets the tip ZC
		// while its commands keep their own tips.
		var (window, view) = ShowRibbon(width: 280);
		PressAlt(window);
		Type(window, "H");
		var clipboard = view.Ribbon.GetVisualDescendants().OfType<RibbonGroup>().Single(g => g.Key == "Clipboard");
		Assert.Equal(VariantSize.Collapsed, clipboard.VariantSize);
		Assert.Contains("ZC", Tips(window));

		// V still runs Paste: the collapsed group's popup opens to reach it, and then the mode
		// ends.
		Type(window, "V");
		Assert.True(clipboard.IsPopupOpen);
		Assert.Equal("Ran: Paste", view.Ribbon.FooterContent);
		Assert.Empty(Tips(window));
	}

	[AvaloniaFact]
	public void Quick_access_toolbar_items_get_the_key_tips_1_to_9_then_01_and_on()
	{
		var toolBar = new StandaloneToolBar();
		// Eleven buttons share one label and are all marked as quick access toolbar items, so
		// their tips come from position rather than label.
		for (var i = 0; i < 11; i++)
		{
			var button = new BarButton { Label = "Same", ToolBarItemVariantBehavior = ItemVariantBehavior.AlwaysMedium };
			BarControlService.SetIsInRibbonQuickAccessToolBar(button, true);
			toolBar.Items.Add(button);
		}
		KeyTipService.SetIsRootKeyTipScope(toolBar, true);
		var window = ShowToolBar(new StackPanel { Children = { toolBar, new TextBox() } }, width: 1200);

		PressAlt(window);
		// The tenth and eleventh items get 01 and 02, which the ordinal sort places before 1 to 9.
		Assert.Equal(new[] { "01", "02", "1", "2", "3", "4", "5", "6", "7", "8", "9" }, Tips(window));
	}
}
