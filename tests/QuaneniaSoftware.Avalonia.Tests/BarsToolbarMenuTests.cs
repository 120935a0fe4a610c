/*
 * Headless Avalonia UI tests that drive the example's toolbar and menu demo, plus a few toolbars
 * and menus built in place, through simulated clicks, key presses, window resizes and automation
 * peers. The tests then check control state, pseudo-classes, visual parents and the demo's Status
 * text. Most tests start from ShowDemo, find named controls and act on them. After a resize or key
 * press they call Dispatcher.UIThread.RunJobs, so queued layout and popup work has run before they
 * assert. The menu factory test swaps the process-wide MenuFactory.Current and restores it in a
 * finally block.
 */
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Example;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;
using static QuaneniaSoftware.Avalonia.Tests.TestHelpers;

namespace QuaneniaSoftware.Avalonia.Tests;

/// <summary>
/// Each test is an AvaloniaFact, so it runs on the headless UI thread and may touch controls
/// directly without dispatching.
/// </summary>
public class BarsToolbarMenuTests
{
	// Shows the example's toolbar and menu demo in a window
	private static (Window Window, ToolbarMenusDemo Demo) ShowDemo()
	{
		var demo = new ToolbarMenusDemo();
		// At 900 wide the main toolbar starts with nothing overflowed, which the overflow tests
		// assert before they narrow the window to 250.
		var window = new Window { Width = 900, Height = 500, Content = demo }.ShowAndLayout();
		return (window, demo);
	}

	[AvaloniaFact]
	public void Toolbar_button_click_runs_its_command_and_toggle_keeps_its_state()
	{
		var (window, demo) = ShowDemo();
		var save = demo.FindControl<BarButton>("SaveButton")!;
		var bold = demo.FindControl<BarToggleButton>("BoldButton")!;
		var @new = demo.FindControl<BarButton>("NewButton")!;

		// The pseudo-classes show New as image-only and Save as medium with image and label. Each
		// label part's visibility must follow, so it is shown for Save and hidden for New.
		Assert.Contains(":image-only", @new.Classes);
		Assert.Contains(":variant-medium", save.Classes);
		Assert.Contains(":image-and-label", save.Classes);
		Assert.True(Part<TextBlock>(save, "PART_Label").IsEffectivelyVisible);
		Assert.False(Part<TextBlock>(@new, "PART_Label").IsEffectivelyVisible);

		// Clicking Save runs its command, and the demo reports that through the Status text as
		// "Ran: Save".
		window.Click(save);
		Assert.Equal("Ran: Save", demo.FindControl<TextBlock>("Status")!.Text);

		// Each click flips IsChecked and mirrors it in :checked. The second click proves the
		// toggle goes back rather than latching on.
		window.Click(bold);
		Assert.True(bold.IsChecked);
		Assert.Contains(":checked", bold.Classes);
		window.Click(bold);
		Assert.False(bold.IsChecked);
	}

	[AvaloniaFact]
	public void Narrow_window_moves_items_into_the_overflow_flyout_and_back()
	{
		var (window, demo) = ShowDemo();
		var toolBar = demo.FindControl<StandaloneToolBar>("ToolBar")!;
		var overflowButton = Part<StandaloneToolBarOverflowButton>(toolBar, "PART_OverflowButton");
		Assert.False(toolBar.IsOverflowed);
		// With nothing overflowed, the overflow button is still in the template but takes no hits.
		Assert.False(overflowButton.IsHitTestVisible);

		// Narrowing to 250 pushes items out of the main panel. RunJobs lets the resize layout pass
		// finish before the overflow state is read.
		window.Width = 250;
		Dispatcher.UIThread.RunJobs();

		Assert.True(toolBar.IsOverflowed);
		Assert.True(overflowButton.IsHitTestVisible);
		// The overflow button's tooltip is a ScreenTip, not plain text, and its content is "More
		// Options".
		Assert.Equal("More Options", Assert.IsType<ScreenTip>(ToolTip.GetTip(overflowButton)).Content);
		var highlight = demo.FindControl<BarSplitToggleButton>("HighlightButton")!;
		// Overflowed items are reparented into the overflow panel rather than only hidden, so
		// Highlight's visual parent changes.
		Assert.IsType<StandaloneToolBarOverflowPanel>(highlight.GetVisualParent());

		// Highlight becomes effectively visible only once the overflow flyout opens. A checkbox
		// hosted there still takes clicks and checks.
		window.Click(overflowButton);
		Assert.True(highlight.IsEffectivelyVisible);
		Assert.True(overflowButton.Flyout!.IsOpen);
		var ruler = demo.FindControl<BarCheckBox>("RulerCheckBox")!;
		window.Click(ruler);
		Assert.True(ruler.IsChecked);

		// Widening back to 900 clears IsOverflowed and returns Highlight to the main
		// StandaloneToolBarPanel.
		window.Width = 900;
		Dispatcher.UIThread.RunJobs();
		Assert.False(toolBar.IsOverflowed);
		Assert.IsType<StandaloneToolBarPanel>(highlight.GetVisualParent());
	}

	[AvaloniaFact]
	public void Popup_button_opens_its_menu_and_an_item_click_runs_and_closes()
	{
		var (window, demo) = ShowDemo();
		var share = demo.FindControl<BarPopupButton>("ShareButton")!;

		// Opening the popup sets IsOpen and :flyout-open. Clicking the "Copy link" item then runs
		// its command and closes the popup.
		window.Click(share);
		Assert.True(share.IsOpen);
		Assert.Contains(":flyout-open", share.Classes);
		var item = share.Items.OfType<BarMenuItem>().Single(i => i.Label == "Copy link");
		window.Click(item);
		Assert.Equal("Ran: Copy link", demo.FindControl<TextBlock>("Status")!.Text);
		Assert.False(share.IsOpen);
	}

	[AvaloniaFact]
	public void Focus_returns_to_the_editor_after_a_toolbar_click()
	{
		var (window, demo) = ShowDemo();
		var editor = demo.FindControl<TextBox>("Editor")!;
		// Focus starts in the editor. A toolbar click must run its command without keeping
		// keyboard focus on the toolbar button.
		window.Click(editor);
		Assert.True(editor.IsFocused);

		window.Click(demo.FindControl<BarButton>("SaveButton")!);

		Assert.True(editor.IsFocused);
	}

	[AvaloniaFact]
	public void Vertical_toolbar_stacks_its_items()
	{
		var (_, demo) = ShowDemo();
		// The vertical toolbar's buttons share one X, and each starts at or below the previous
		// one's bottom.
		var buttons = demo.FindControl<StandaloneToolBar>("VerticalToolBar")!.Items.OfType<BarButton>().ToList();

		Assert.Equal(buttons[0].Bounds.X, buttons[1].Bounds.X);
		Assert.True(buttons[1].Bounds.Y >= buttons[0].Bounds.Bottom);
		Assert.Contains(":layout-orientation-vertical", buttons[0].Classes);
		// Separators in the horizontal main toolbar get :horizontal, the counterpart of the
		// vertical layout class.
		Assert.Contains(":horizontal", demo.FindControl<StandaloneToolBar>("ToolBar")!.Items.OfType<BarSeparator>().First().Classes);
	}

	[AvaloniaFact]
	public void Alt_down_opens_the_popup_menu_and_escape_closes_it()
	{
		var (window, demo) = ShowDemo();
		var share = demo.FindControl<BarPopupButton>("ShareButton")!;
		// The popup button needs focus so the Alt+Down key press is routed to it.
		share.Focus();

		// Alt+Down opens the menu and focuses its first item, and a plain Down moves focus to the
		// second. RunJobs lets the popup open before the focus checks.
		window.KeyPress(Key.Down, RawInputModifiers.Alt, PhysicalKey.ArrowDown, null);
		Dispatcher.UIThread.RunJobs();
		Assert.True(share.IsOpen);
		var items = share.Items.OfType<BarMenuItem>().ToList();
		Assert.True(items[0].IsFocused);
		window.KeyPress(Key.Down, RawInputModifiers.None, PhysicalKey.ArrowDown, null);
		Assert.True(items[1].IsFocused);

		// Escape closes the menu and also removes :flyout-open from the button.
		window.KeyPress(Key.Escape, RawInputModifiers.None, PhysicalKey.Escape, null);
		Dispatcher.UIThread.RunJobs();
		Assert.False(share.IsOpen);
		Assert.DoesNotContain(":flyout-open", share.Classes);
	}

	[AvaloniaFact]
	public void Popup_opening_command_runs_before_the_menu_opens_and_a_canceled_opening_keeps_it_closed()
	{
		var (window, demo) = ShowDemo();
		var share = demo.FindControl<BarPopupButton>("ShareButton")!;
		var ran = 0;
		// The counter shows the opening command runs before the menu appears. After the first
		// click it has run once and the menu is open; the second click closes the menu.
		share.PopupOpeningCommand = new DelegateCommand<object?>(_ => ran++);

		window.Click(share);
		Assert.Equal(1, ran);
		Assert.True(share.IsOpen);
		window.Click(share);
		Assert.False(share.IsOpen);

		// Setting Cancel in an Opening handler keeps the popup closed even though the click would
		// otherwise open it.
		share.Opening += (_, e) => e.Cancel = true;
		window.Click(share);
		Assert.False(share.IsOpen);
	}

	[AvaloniaFact]
	public void Split_button_runs_its_command_from_the_main_part_and_opens_its_menu_from_the_arrow()
	{
		var (window, demo) = ShowDemo();
		var paste = demo.FindControl<BarSplitButton>("PasteButton")!;
		var clicks = 0;
		paste.Click += (_, _) => clicks++;

		// The main part raises Click and runs Paste but leaves the menu closed. The arrow part
		// opens the menu without raising Click, so clicks stays at 1.
		window.Click(Part<Border>(paste, "PART_Main"));
		Assert.Equal(1, clicks);
		Assert.Equal("Ran: Paste", demo.FindControl<TextBlock>("Status")!.Text);
		Assert.False(paste.IsOpen);

		window.Click(Part<Border>(paste, "PART_PopupToggle"));
		Assert.True(paste.IsOpen);
		Assert.Equal(1, clicks);
	}

	[AvaloniaFact]
	public void Split_toggle_button_toggles_from_its_main_part()
	{
		var (window, demo) = ShowDemo();
		var highlight = demo.FindControl<BarSplitToggleButton>("HighlightButton")!;
		var changes = 0;
		highlight.IsCheckedChanged += (_, _) => changes++;

		// Clicking the main part of a split toggle checks it, sets :checked and raises
		// IsCheckedChanged exactly once.
		window.Click(Part<Border>(highlight, "PART_Main"));

		Assert.True(highlight.IsChecked);
		Assert.Contains(":checked", highlight.Classes);
		Assert.Equal(1, changes);
	}

	[AvaloniaFact]
	public void Split_menu_item_runs_from_its_main_part_and_opens_its_submenu_from_the_arrow()
	{
		var (window, demo) = ShowDemo();
		var paste = demo.FindControl<BarSplitButton>("PasteButton")!;
		// Opening the Paste menu first puts its split menu item on screen, so its parts can be
		// found and clicked.
		window.Click(Part<Border>(paste, "PART_PopupToggle"));
		var special = paste.Items.OfType<BarSplitMenuItem>().Single();

		// The arrow opens only the submenu. The main part then runs "Paste special" and closes the
		// whole Paste popup, not just the submenu.
		window.Click(Part<Border>(special, "PART_PopupToggle"));
		Assert.True(special.IsSubMenuOpen);

		window.Click(Part<Border>(special, "PART_Main"));
		Assert.Equal("Ran: Paste special", demo.FindControl<TextBlock>("Status")!.Text);
		Assert.False(paste.IsOpen);
	}

	[AvaloniaFact]
	public void Main_menu_opens_a_submenu_and_runs_an_item()
	{
		var (window, demo) = ShowDemo();
		// Clicking a top-level item opens its submenu, and running a submenu item closes that
		// submenu again.
		var file = demo.FindControl<BarMainMenu>("MainMenu")!.Items.OfType<BarMenuItem>().First();

		window.Click(file);
		Assert.True(file.IsSubMenuOpen);
		var saveAs = file.Items.OfType<BarMenuItem>().First();
		window.Click(saveAs);

		Assert.Equal("Ran: Save As", demo.FindControl<TextBlock>("Status")!.Text);
		Assert.False(file.IsSubMenuOpen);
	}

	[AvaloniaFact]
	public void A_control_in_a_menu_is_wrapped_and_a_bar_button_in_a_menu_throws()
	{
		// A plain control inside a menu item is given a BarMenuControlWrapper container. Open and
		// RunJobs make the containers exist before ContainerFromItem is asked.
		var textBox = new TextBox();
		var item = new BarMenuItem("Tools") { Items = { textBox } };
		var window = new Window { Content = new BarMainMenu { Items = { item } } }.ShowAndLayout();
		item.Open();
		Dispatcher.UIThread.RunJobs();
		Assert.IsType<BarMenuControlWrapper>(item.ContainerFromItem(textBox));

		// A BarButton inside a menu item is refused with an ArgumentException that names
		// BarMenuItem. The add, the open and the job run all sit inside the asserted lambda, so
		// the test passes whichever of them throws.
		var badItem = new BarMenuItem("Bad") { Items = { new BarButton { Label = "B" } } };
		var ex = Assert.Throws<System.ArgumentException>(() => { ((BarMainMenu)window.Content!).Items.Add(badItem); badItem.Open(); Dispatcher.UIThread.RunJobs(); });
		Assert.Contains("BarMenuItem", ex.Message);
	}

	[AvaloniaFact]
	public void Right_click_on_a_toolbar_item_raises_menu_opening_and_shows_the_added_items()
	{
		var (window, demo) = ShowDemo();
		var toolBar = demo.FindControl<StandaloneToolBar>("ToolBar")!;
		var save = demo.FindControl<BarButton>("SaveButton")!;
		BarMenuEventArgs? args = null;
		// The handler keeps the event arguments. Right-clicking Save must give a
		// ControlContextMenu kind, a BarMenuFlyout that is open, Save as owner, and the demo's
		// added "About Save" item.
		toolBar.MenuOpening += (_, e) => args = e;

		RightClick(window, save);

		Assert.NotNull(args);
		Assert.Equal(BarMenuKind.ControlContextMenu, args!.Kind);
		var menu = Assert.IsType<BarMenuFlyout>(args.Menu);
		Assert.Same(save, args.Owner);
		Assert.True(menu.IsOpen);
		Assert.Contains(menu.Items.OfType<BarMenuItem>(), i => i.Label == "About Save");
	}

	[AvaloniaFact]
	public void Canceled_menu_opening_shows_no_context_menu()
	{
		var (window, demo) = ShowDemo();
		var toolBar = demo.FindControl<StandaloneToolBar>("ToolBar")!;
		BarMenuFlyout? menu = null;
		// Even when canceled, the handler is still handed the menu, but that menu must stay
		// closed.
		toolBar.MenuOpening += (_, e) => { menu = e.Menu as BarMenuFlyout; e.Cancel = true; };

		RightClick(window, demo.FindControl<BarButton>("SaveButton")!);

		Assert.NotNull(menu);
		Assert.False(menu!.IsOpen);
	}

	[AvaloniaFact]
	public void Context_flyout_hides_duplicate_leading_and_trailing_separators()
	{
		var (window, demo) = ShowDemo();
		var editor = demo.FindControl<TextBox>("Editor")!;
		// The editor's context flyout holds four separators, and it is shown directly rather than
		// through a right click.
		var flyout = (BarMenuFlyout)editor.ContextFlyout!;

		flyout.ShowAt(editor);
		Dispatcher.UIThread.RunJobs();

		var separators = flyout.Items.OfType<BarMenuSeparator>().ToList();
		Assert.Equal(4, separators.Count);
		// The panel arranges the hidden separators outside of itself
		var shown = separators.Where(s => s.Bounds.Y >= 0).ToList();
		// Only the third separator survives; the others are duplicates or sit at the ends.
		Assert.Equal(new[] { separators[2] }, shown);
		var items = flyout.Items.OfType<BarMenuItem>().ToList();
		// The kept separator must lie between the first and second menu items, with one pixel of
		// slack for rounding.
		Assert.True(shown[0].Bounds.Y > items[0].Bounds.Bottom - 1 && shown[0].Bounds.Bottom < items[1].Bounds.Y + 1);
	}

	private static void RightClick(Window window, Visual target)
	{
		// The press and release use the target's center, translated into window coordinates, so
		// the right click lands on the target itself. RunJobs then lets any menu it triggers open.
		var point = target.TranslatePoint(new Point(target.Bounds.Width / 2, target.Bounds.Height / 2), window)!.Value;
		window.MouseDown(point, MouseButton.Right);
		window.MouseUp(point, MouseButton.Right);
		Dispatcher.UIThread.RunJobs();
	}

	[AvaloniaFact]
	public void Bars_menu_factory_builds_bar_menus_for_other_parts()
	{
		// MenuFactory.Current is shared across the process, so the previous factory is restored in
		// finally even when an assertion fails.
		var previous = MenuFactory.Current;
		try
		{
			MenuFactory.Current = new BarsMenuFactory();
			var ran = 0;
			var factory = MenuFactory.Current;
			// The generic factory options must come back as bar types: a BarMenuFlyout holding a
			// BarMenuItem and a BarMenuSeparator. The item's Text, underscore included, becomes
			// its Label, and its Name becomes its Key.
			var menu = factory.CreateMenuFlyout(new MenuFactoryCreateMenuFlyoutOptions
			{
				MenuItems = new Control[]
				{
					factory.CreateMenuItem(new MenuFactoryCreateMenuItemOptions { Name = "Close", Text = "_Close", AllowAccessKey = true, Command = new DelegateCommand<object?>(_ => ran++) }),
					factory.CreateMenuSeparator(),
				},
			});
			var button = new Button { Content = "Options", Flyout = menu };
			var window = new Window { Content = button }.ShowAndLayout();
			window.Click(button);

			Assert.IsType<BarMenuFlyout>(menu);
			Assert.True(menu.IsOpen);
			var item = Assert.IsType<BarMenuItem>(menu.Items[0]);
			Assert.IsType<BarMenuSeparator>(menu.Items[1]);
			Assert.Equal("_Close", item.Label);
			Assert.Equal("Close", item.Key);
			// The item must be hosted in a BarMenuFlyoutPresenter. Clicking it runs the command
			// once and closes the flyout.
			Assert.NotNull(item.FindAncestorOfType<BarMenuFlyoutPresenter>());
			window.Click(item);
			Assert.Equal(1, ran);
			Assert.False(menu.IsOpen);
		}
		finally
		{
			MenuFactory.Current = previous;
		}
	}

	[AvaloniaFact]
	public void Labels_come_from_the_key_gestures_show_as_text_and_buttons_without_icon_or_label_show_the_missing_icon()
	{
		var (window, demo) = ShowDemo();
		var file = demo.FindControl<BarMainMenu>("MainMenu")!.Items.OfType<BarMenuItem>().ToList();
		window.Click(file[0]);
		Assert.Equal("Save As", file[0].Items.OfType<BarMenuItem>().First().Label);
		window.Click(file[1]);
		var undo = file[1].Items.OfType<BarMenuItem>().Single();
		// The Undo item shows its gesture as the text Ctrl+Z. The display-string provider formats
		// the Save button's gesture as Ctrl+S.
		Assert.Equal("Ctrl+Z", Part<TextBlock>(undo, "PART_InputGestureText").Text);
		Assert.Equal("Ctrl+S", new InputGestureDisplayStringProvider().GetDisplayString(demo.FindControl<BarButton>("SaveButton")));

		// A button with neither icon nor label resolves to MissingIcon16 and keeps its icon part
		// visible. A large-variant button resolves to MissingIcon32 even though it is never added
		// to a toolbar.
		var blank = new BarButton();
		var large = new BarButton { VariantSize = VariantSize.Large };
		var toolBar = demo.FindControl<StandaloneToolBar>("VerticalToolBar")!;
		toolBar.Items.Add(blank);
		Dispatcher.UIThread.RunJobs();
		Assert.IsType<QuaneniaSoftware.UI.Avalonia.Images.MissingIcon16>(blank.IconResolved);
		Assert.True(Part<ContentPresenter>(blank, "PART_Icon").IsEffectivelyVisible);
		Assert.IsType<QuaneniaSoftware.UI.Avalonia.Images.MissingIcon32>(large.IconResolved);
	}

	[AvaloniaFact]
	public void Large_button_splits_its_label_in_two_lines_under_a_large_icon()
	{
		// A large button hides its one-line label and shows a TwoLineLabel instead. Rejoining both
		// lines with one space must give back the label, neither line may be empty, and the icon
		// part is 32 wide.
		var button = new BarButton { Label = "Paste Special Options", VariantSize = VariantSize.Large };
		new Window { Content = button }.ShowAndLayout();

		Assert.Contains(":variant-large", button.Classes);
		var label = Part<TwoLineLabel>(button, "PART_LargeLabel");
		Assert.True(label.IsEffectivelyVisible);
		Assert.False(Part<TextBlock>(button, "PART_Label").IsEffectivelyVisible);
		Assert.Equal("Paste Special Options", $"{label.Line1Text} {label.Line2Text}");
		Assert.NotEmpty(label.Line1Text);
		Assert.NotEmpty(label.Line2Text);
		Assert.Equal(32, Part<ContentPresenter>(button, "PART_Icon").Bounds.Width);
	}

	[AvaloniaFact]
	public void Automation_peers_name_the_controls_and_invoke_toggle_or_expand_them()
	{
		var (_, demo) = ShowDemo();
		// The peer takes its name from the label and its automation id from the control's Name.
		// Invoking it runs the command just as a click does.
		var save = ControlAutomationPeer.CreatePeerForElement(demo.FindControl<BarButton>("SaveButton")!);
		Assert.Equal("Save", save.GetName());
		Assert.Equal("SaveButton", save.GetAutomationId());
		((IInvokeProvider)save).Invoke();
		Assert.Equal("Ran: Save", demo.FindControl<TextBlock>("Status")!.Text);

		var bold = demo.FindControl<BarToggleButton>("BoldButton")!;
		((IToggleProvider)ControlAutomationPeer.CreatePeerForElement(bold)).Toggle();
		Assert.True(bold.IsChecked);

		var share = demo.FindControl<BarPopupButton>("ShareButton")!;
		var sharePeer = ControlAutomationPeer.CreatePeerForElement(share);
		Assert.Equal("Share", sharePeer.GetName());
		((IExpandCollapseProvider)sharePeer).Expand();
		Assert.True(share.IsOpen);
		((IExpandCollapseProvider)sharePeer).Collapse();
		Assert.False(share.IsOpen);

		// The split button's peer invokes the main action, so Status shows Paste. RunJobs is run
		// before the text is read.
		var paste = (IInvokeProvider)ControlAutomationPeer.CreatePeerForElement(demo.FindControl<BarSplitButton>("PasteButton")!);
		paste.Invoke();
		Dispatcher.UIThread.RunJobs();
		Assert.Equal("Ran: Paste", demo.FindControl<TextBlock>("Status")!.Text);

		var highlight = demo.FindControl<BarSplitToggleButton>("HighlightButton")!;
		((IToggleProvider)ControlAutomationPeer.CreatePeerForElement(highlight)).Toggle();
		Assert.True(highlight.IsChecked);

		// A main-menu item's peer names it "Save As" and uses its Name, SaveAs, as the automation
		// id.
		var saveAs = demo.FindControl<BarMainMenu>("MainMenu")!.Items.OfType<BarMenuItem>().First().Items.OfType<BarMenuItem>().First();
		var saveAsPeer = ControlAutomationPeer.CreatePeerForElement(saveAs);
		Assert.Equal("Save As", saveAsPeer.GetName());
		Assert.Equal("SaveAs", saveAsPeer.GetAutomationId());
	}

	[AvaloniaFact]
	public void Overflow_keeps_a_leading_run_of_items_and_moves_the_rest_in_order()
	{
		// AlwaysMedium gives every button one variant, so all share one width and the window can
		// be sized in multiples of it.
		var buttons = Enumerable.Range(1, 6).Select(i => new BarButton { Label = $"Item {i}", ToolBarItemVariantBehavior = ItemVariantBehavior.AlwaysMedium }).ToList();
		var toolBar = new StandaloneToolBar();
		foreach (var button in buttons.Take(3))
			toolBar.Items.Add(button);
		var separator = new BarSeparator();
		toolBar.Items.Add(separator);
		foreach (var button in buttons.Skip(3))
			toolBar.Items.Add(button);
		var window = new Window { Width = 800, Content = toolBar }.ShowAndLayout();
		// For example, if a button is 60 wide, the window becomes 3.6 × 60 + 40 = 256. That fits
		// three buttons but not a fourth.
		var width = buttons[0].Bounds.Width;

		// Room for about three items: the separator after them stays, measured to nothing, and the rest overflows in order
		window.Width = 3.6 * width + 40;
		Dispatcher.UIThread.RunJobs();

		// The main panel keeps buttons 1 to 3 and then the separator, in that order.
		Assert.Equal(new Control[] { buttons[0], buttons[1], buttons[2], separator }, toolBar.ItemsPanelRoot!.Children);
		Assert.Equal(0, separator.Bounds.Width);
		// Buttons 4 to 6 sit in the overflow panel in their original order, and the count of
		// overflowed items is 3.
		var overflowPanel = Assert.IsType<StandaloneToolBarOverflowPanel>(buttons[5].GetVisualParent());
		Assert.Equal(buttons.Skip(3), overflowPanel.Children);
		Assert.Equal(3, OverflowedItemCount(toolBar));
	}

	private static int OverflowedItemCount(StandaloneToolBar toolBar)
		=> toolBar.GetValue(QuaneniaSoftware.UI.Avalonia.Controls.Primitives.OverflowingItemsControlPanelBase.OverflowedItemCountProperty);

	[AvaloniaFact]
	public void Menu_items_in_a_toolbar_are_refused_with_the_bar_control_to_use()
	{
		// Show and layout throw when a toolbar holds a plain menu item, and the message names
		// BarButton as the control to use.
		var toolBar = new StandaloneToolBar { Items = { new BarMenuItem("Plain") } };
		var ex = Assert.Throws<System.ArgumentException>(() => new Window { Content = toolBar }.ShowAndLayout());
		Assert.Contains("'BarButton'", ex.Message);

		// A menu item with a submenu is refused too, but the message names BarPopupButton instead.
		var withSubMenu = new StandaloneToolBar { Items = { new BarMenuItem("Sub") { Items = { new BarMenuItem("A") } } } };
		ex = Assert.Throws<System.ArgumentException>(() => new Window { Content = withSubMenu }.ShowAndLayout());
		Assert.Contains("'BarPopupButton'", ex.Message);
	}

	[AvaloniaFact]
	public void An_item_back_from_the_overflow_keeps_its_own_context_menu()
	{
		var (window, demo) = ShowDemo();
		var toolBar = demo.FindControl<StandaloneToolBar>("ToolBar")!;
		var paste = demo.FindControl<BarSplitButton>("PasteButton")!;
		BarMenuEventArgs? args = null;
		toolBar.MenuOpening += (_, e) => args = e;

		// Narrow: Paste goes into the overflow flyout, which is opened and closed; wide again: it comes back
		window.Width = 250;
		Dispatcher.UIThread.RunJobs();
		var overflowButton = Part<StandaloneToolBarOverflowButton>(toolBar, "PART_OverflowButton");
		// The first click opens the flyout so Paste is really hosted there, and the second click
		// closes it before the window is widened.
		window.Click(overflowButton);
		Assert.True(paste.IsEffectivelyVisible);
		window.Click(overflowButton);
		window.Width = 900;
		Dispatcher.UIThread.RunJobs();
		// After the round trip, a right click must still report Paste as the owner and offer its
		// own "About Paste" item.
		RightClick(window, paste);

		Assert.Same(paste, args!.Owner);
		Assert.Contains(((BarMenuFlyout)args.Menu).Items.OfType<BarMenuItem>(), i => i.Label == "About Paste");
	}

	[AvaloniaFact]
	public void An_item_run_from_the_overflow_flyout_closes_it()
	{
		var (window, demo) = ShowDemo();
		var overflowButton = Part<StandaloneToolBarOverflowButton>(demo.FindControl<StandaloneToolBar>("ToolBar")!, "PART_OverflowButton");
		window.Width = 250;
		Dispatcher.UIThread.RunJobs();
		window.Click(overflowButton);
		Assert.True(overflowButton.Flyout!.IsOpen);

		// Running the main part of an overflowed split button both runs Paste and closes the
		// overflow flyout.
		window.Click(Part<Border>(demo.FindControl<BarSplitButton>("PasteButton")!, "PART_Main"));

		Assert.Equal("Ran: Paste", demo.FindControl<TextBlock>("Status")!.Text);
		Assert.False(overflowButton.Flyout!.IsOpen);
	}
}
