/*
 * Drives the example's combo box and gallery demo in a headless window. It covers combo selection
 * by click, typed prefix and keyboard, editable text completion with commit and revert, the bar
 * text box, and menu galleries with categories, filtering, preview and resizing. It also covers a
 * size-selection grid and a colour grid. Most tests build a fresh demo through ShowDemo, act
 * through simulated pointer and key input on the window, and read results from the controls and
 * from the demo's Status text block, which records what the demo ran. Popup contents are reached
 * through template parts or by name, and the dispatcher is run, or kept running with Wait, so that
 * layout, focus and delay timers take effect before each assertion.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Example;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Xunit;
using static QuaneniaSoftware.Avalonia.Tests.TestHelpers;

namespace QuaneniaSoftware.Avalonia.Tests;

public class BarsComboGalleryTests
{
	// Shows the example's combo box and gallery demo in a window
	private static (Window Window, ComboGalleryDemo Demo) ShowDemo()
	{
		var demo = new ComboGalleryDemo();
		// The window is 900 by 600; the hover test later sends the pointer to (890, 590) and
		// relies on that point lying inside this window.
		var window = new Window { Width = 900, Height = 600, Content = demo }.ShowAndLayout();
		return (window, demo);
	}

	// The gallery items shown in the open popup of a combo box
	private static BarGalleryItem[] ComboItems(BarComboBox combo)
	{
		// Runs pending dispatcher jobs first so the just-opened popup has built and laid out its
		// gallery before its visual tree is searched.
		Dispatcher.UIThread.RunJobs();
		var button = Part<BarComboBoxDropDownButton>(combo, "PART_DropDownButton");
		// Only the first gallery of the drop-down button is searched; the font combo test expects
		// it to hold all three items.
		return button.FirstGallery!.GetVisualDescendants().OfType<BarGalleryItem>().ToArray();
	}

	/// <summary>
	/// Falls back to an empty string while the status text is null, so a test can assert that
	/// nothing has run yet.
	/// </summary>
	private static string Status(ComboGalleryDemo demo) => demo.FindControl<TextBlock>("Status")!.Text ?? "";

	[AvaloniaFact]
	public void Combo_box_drop_down_shows_a_one_column_gallery_and_a_click_selects()
	{
		var (window, demo) = ShowDemo();
		var combo = demo.FindControl<BarComboBox>("FontCombo")!;

		window.Click(combo);
		Assert.True(combo.IsPopupOpen);
		var items = ComboItems(combo);
		Assert.Equal(3, items.Length);
		// One distinct X position among all items means they are stacked in a single column.
		Assert.Single(items.Select(i => i.Bounds.X).Distinct());

		window.Click(items[1]);
		Assert.Equal("Calibri", combo.Text);
		Assert.Equal("Calibri", ((ComboGalleryDemo.FontItem)combo.SelectedItem!).Name);
		// The status records the run with the selected item's string form.
		Assert.Equal("Ran: FontItem { Name = Calibri }", Status(demo));
		Assert.False(combo.IsPopupOpen);
		// The closed combo shows the selection in its PART_Text template part as well as in Text.
		Assert.Equal("Calibri", Part<TextBlock>(combo, "PART_Text").Text);
	}

	[AvaloniaFact]
	public void Combo_box_selects_by_typed_prefix_while_closed_and_by_Enter_in_the_drop_down()
	{
		var (window, demo) = ShowDemo();
		var combo = demo.FindControl<BarComboBox>("FontCombo")!;
		// Focus is given directly so the typed letters reach the closed combo without opening it.
		combo.Focus();

		// Typed letters build up a prefix: "C" matches Calibri first, and "Co" then moves on to
		// Courier New, all without opening the drop-down.
		window.KeyTextInput("C");
		Assert.Equal("Calibri", combo.Text);
		window.KeyTextInput("o");
		Assert.Equal("Courier New", combo.Text);
		Assert.False(combo.IsPopupOpen);

		// Enter on the closed combo opens it with focus on the current selection, item 2 (Courier
		// New); Up moves to Calibri and the second Enter picks it and closes.
		window.KeyPress(Key.Enter, RawInputModifiers.None);
		Assert.True(combo.IsPopupOpen);
		Assert.True(ComboItems(combo)[2].IsFocused);
		window.KeyPress(Key.Up, RawInputModifiers.None);
		window.KeyPress(Key.Enter, RawInputModifiers.None);
		Assert.Equal("Calibri", combo.Text);
		Assert.False(combo.IsPopupOpen);
	}

	[AvaloniaFact]
	public void Editable_combo_box_completes_commits_on_Enter_and_reverts_on_Escape()
	{
		var (window, demo) = ShowDemo();
		var combo = demo.FindControl<BarComboBox>("SizeCombo")!;
		// The embedded text box is a template part that is visible because this combo is editable.
		var textBox = Part<EmbeddedTextBox>(combo, "PART_TextBox");
		// Counting TextCommitted lets the test tell an Enter commit from an Escape revert.
		var commits = 0;
		combo.TextCommitted += (_, _) => commits++;
		Assert.Contains(":editable", combo.Classes);
		Assert.True(textBox.IsEffectivelyVisible);

		window.Click(textBox);
		// Typing "1" completes to "10" and selects the completed tail "0", so the next keystroke
		// would replace it.
		window.KeyTextInput("1");
		Assert.Equal("10", combo.Text);
		Assert.Equal("0", textBox.SelectedText);
		// Enter commits: the matching string becomes SelectedItem and TextCommitted fires once.
		window.KeyPress(Key.Enter, RawInputModifiers.None);
		Assert.Equal("10", combo.SelectedItem);
		Assert.Equal(1, commits);
		Assert.Equal("Ran: 10", Status(demo));

		window.Click(textBox);
		// Selecting all makes the typed text replace the committed value instead of adding to it.
		textBox.SelectAll();
		window.KeyTextInput("7");
		// Escape drops the typed "7" and brings back the last committed "10"; the commit count
		// stays at 1.
		window.KeyPress(Key.Escape, RawInputModifiers.None);
		Assert.Equal("10", combo.Text);

		window.Click(textBox);
		textBox.SelectAll();
		window.KeyTextInput("13");
		// Text that matches no item is still committed here: it stays as typed, SelectedItem is
		// cleared and the demo runs with the text, making the second commit.
		window.KeyPress(Key.Enter, RawInputModifiers.None);
		Assert.Equal("13", combo.Text);
		Assert.Null(combo.SelectedItem);
		Assert.Equal("Ran: 13", Status(demo));
		Assert.Equal(2, commits);
	}

	[AvaloniaFact]
	public void Unmatched_text_reverts_when_it_is_not_allowed_or_the_command_cannot_take_it()
	{
		var (window, demo) = ShowDemo();
		var combo = demo.FindControl<BarComboBox>("SizeCombo")!;
		var textBox = Part<EmbeddedTextBox>(combo, "PART_TextBox");
		// The predicate refuses only the parameter "99"; any other unmatched text can be taken.
		combo.UnmatchedTextCommand = new QuaneniaSoftware.UI.Avalonia.Input.DelegateCommand<object?>(_ => { }, p => (string?)p != "99");

		window.Click(textBox);
		window.KeyTextInput("99");
		window.KeyPress(Key.Enter, RawInputModifiers.None);
		// Because the command cannot take "99", the text reverts to the empty text this fresh
		// combo started with.
		Assert.Equal("", combo.Text);

		// With unmatched text disallowed, "5" reverts as well, even though the command's predicate
		// would accept it.
		combo.IsUnmatchedTextAllowed = false;
		window.Click(textBox);
		window.KeyTextInput("5");
		window.KeyPress(Key.Enter, RawInputModifiers.None);
		Assert.Equal("", combo.Text);
	}

	[AvaloniaFact]
	public void Text_completion_off_or_case_sensitive_search_leaves_the_typed_text()
	{
		var (window, demo) = ShowDemo();
		var combo = demo.FindControl<BarComboBox>("SizeCombo")!;
		// Two words with a capital first letter, so typed lowercase letters can differ in case
		// from the items.
		combo.ItemsSource = new[] { "Small", "Large" };
		var textBox = Part<EmbeddedTextBox>(combo, "PART_TextBox");
		window.Click(textBox);

		combo.IsTextSearchCaseSensitive = true;
		// Case-sensitive search finds no item starting with lowercase "s", so the text stays as
		// typed.
		window.KeyTextInput("s");
		Assert.Equal("s", combo.Text);
		combo.IsTextSearchCaseSensitive = false;
		// Case-insensitive search matches "sm" to "Small"; the completed text keeps the typed
		// lowercase prefix and appends the rest, giving "small".
		window.KeyTextInput("m");
		Assert.Equal("small", combo.Text);

		// Selecting all makes "L" replace the text; with completion off it is not extended to
		// "Large" even though it matches.
		textBox.SelectAll();
		combo.IsTextCompletionEnabled = false;
		window.KeyTextInput("L");
		Assert.Equal("L", combo.Text);
	}

	[AvaloniaFact]
	public void Bar_text_box_runs_its_command_on_Enter_or_leaving_and_restores_on_Escape()
	{
		var (window, demo) = ShowDemo();
		var findBox = demo.FindControl<BarTextBox>("FindBox")!;
		// The expected width is this arithmetic rounded up: 110 × 0.9285714… − 4 ≈ 98.14, so 99.
		Assert.Equal(Math.Ceiling(110 * 0.9285714285714286 - 4), findBox.Bounds.Width);
		Assert.Equal("Find", findBox.Watermark);

		window.Click(findBox);
		window.KeyTextInput("abc");
		// Enter runs the box's command with its text.
		window.KeyPress(Key.Enter, RawInputModifiers.None);
		Assert.Equal("Ran: abc", Status(demo));

		window.Click(findBox);
		window.KeyTextInput("d");
		// Escape restores the text last run, dropping the typed "d".
		window.KeyPress(Key.Escape, RawInputModifiers.None);
		Assert.Equal("abc", findBox.Text);

		// Moving focus to another control also runs the command; RunJobs lets the focus change be
		// handled before the status is read.
		window.KeyTextInput("x");
		demo.FindControl<BarComboBox>("FontCombo")!.Focus();
		Dispatcher.UIThread.RunJobs();
		Assert.Equal("Ran: x", Status(demo));
	}

	// Opens a popup button of the demo and returns its gallery
	private static T OpenGallery<T>(Window window, ComboGalleryDemo demo, string button, string gallery) where T : BarMenuGallery
	{
		// The popup button is clicked to open its popup; the gallery is then looked up by name in
		// the demo, even though it sits in that popup.
		window.Click(demo.FindControl<BarPopupButton>(button)!);
		return demo.FindControl<T>(gallery)!;
	}

	/// <summary>
	/// Counts only visible items, so items hidden by a category filter drop out.
	/// </summary>
	private static BarGalleryItem[] Items(BarMenuGallery gallery)
		=> gallery.GetVisualDescendants().OfType<BarGalleryItem>().Where(i => i.IsVisible).ToArray();

	private static void MoveTo(Window window, Visual target)
	{
		// Moves the pointer to the target's centre, translated into window coordinates, then runs
		// jobs so pointer-enter handling and highlighting are done before the caller asserts.
		window.MouseMove(target.TranslatePoint(new Point(target.Bounds.Width / 2, target.Bounds.Height / 2), window)!.Value);
		Dispatcher.UIThread.RunJobs();
	}

	[AvaloniaFact]
	public void Menu_gallery_shows_categories_in_columns_filters_by_category_and_resizes()
	{
		var (window, demo) = ShowDemo();
		var gallery = OpenGallery<BarMenuGallery>(window, demo, "StylesButton", "StylesGallery");
		// Group headers come in the groups' order, Text before Headings.
		var headers = gallery.GetVisualDescendants().OfType<GroupItem>().Select(g => g.Header).ToArray();
		Assert.Equal(new object[] { "Text", "Headings" }, headers);
		var items = Items(gallery);
		Assert.Equal(4, items.Length);
		// Items 0 and 1 share a row and item 2 starts a lower one, so a category lays its items
		// out in more than one column.
		Assert.Equal(items[0].Bounds.Y, items[1].Bounds.Y);
		Assert.True(items[1].Bounds.X > items[0].Bounds.X);
		Assert.True(items[2].Bounds.Y > items[1].Bounds.Y);

		var filterButton = Part<BarMenuGalleryFilterButton>(gallery, "PART_FilterButton");
		Assert.True(filterButton.IsVisible);
		Assert.Equal("All", filterButton.Label);
		// Opening the filter button lists All first and then the categories, Headings before Text,
		// unlike the order of the groups.
		window.Click(filterButton);
		var choices = filterButton.Items.OfType<BarMenuItem>().ToArray();
		Assert.Equal(new[] { "All", "Headings", "Text" }, choices.Select(c => c.Label));
		// Picking Headings stores the category, shows it on the button and leaves only the two
		// heading items visible.
		window.Click(choices[1]);
		Assert.Equal("Headings", gallery.SelectedFilterCategory);
		Assert.Equal("Headings", filterButton.Label);
		Assert.Equal(new[] { "Heading 1", "Heading 2" }, Items(gallery).Select(i => i.Content!.ToString()));
		Wait(250); // a popup button does not reopen right after it closed
		window.Click(filterButton);
		// Choosing All, the first entry, clears the filter to null and shows all four items again.
		window.Click(filterButton.Items.OfType<BarMenuItem>().First());
		Assert.Null(gallery.SelectedFilterCategory);
		Assert.Equal(4, Items(gallery).Length);

		var grip = Part<Thumb>(gallery, "PART_ResizeGrip");
		Assert.True(grip.IsVisible);
		var panel = Part<BarMenuGalleryResizablePanel>(gallery, "PART_ResizablePanel");
		var height = panel.Bounds.Height;
		// The drag starts 2 px inside the grip's right edge and 5 px below its top.
		var start = grip.TranslatePoint(new Point(grip.Bounds.Width - 2, 5), window)!.Value;
		window.MouseDown(start, MouseButton.Left);
		window.MouseMove(start + new Point(40, 60));
		window.MouseUp(start + new Point(40, 60), MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		// Only the height is checked here: the 60 px drag down grows the panel by 60, compared to
		// whole pixels.
		Assert.Equal(height + 60, panel.Bounds.Height, 0);
	}

	// Lets the dispatcher run (timers included) for a while
	private static void Wait(int milliseconds)
	{
		// Pushes a nested dispatcher frame that ends when a one-shot timer fires, so delay timers
		// and other queued work run in the meantime; RunJobs alone lets no time pass.
		var frame = new DispatcherFrame();
		DispatcherTimer.RunOnce(() => frame.Continue = false, TimeSpan.FromMilliseconds(milliseconds));
		Dispatcher.UIThread.PushFrame(frame);
	}

	[AvaloniaFact]
	public void Hovering_a_gallery_item_previews_it_after_the_delay_leaving_cancels_and_a_click_applies()
	{
		var (window, demo) = ShowDemo();
		var gallery = OpenGallery<BarMenuGallery>(window, demo, "StylesButton", "StylesGallery");
		// A short 30 ms initial delay; the test waits twice that before expecting the preview.
		gallery.InitialPreviewDelay = 30;
		var items = Items(gallery);

		MoveTo(window, items[0]);
		// Right after hovering, the item is highlighted but not yet previewed, since the delay has
		// not passed.
		Assert.Equal("", Status(demo));
		Assert.Contains(":highlighted", items[0].Classes);
		Wait(60);
		Assert.Equal("Preview: Normal", Status(demo));

		// (890, 590) lies near the bottom-right corner of the 900 by 600 window, away from the
		// items, so leaving them cancels the preview at once.
		window.MouseMove(new Point(890, 590));
		Dispatcher.UIThread.RunJobs();
		Assert.Equal("Preview cancelled: Normal", Status(demo));

		// A click applies an item directly, with no delay.
		window.Click(items[1]);
		Assert.Equal("Applied: Quote", Status(demo));
	}

	[AvaloniaFact]
	public void Size_selection_gallery_highlights_up_to_the_pointer_and_runs_its_command_with_the_size()
	{
		var (window, demo) = ShowDemo();
		var gallery = OpenGallery<BarSizeSelectionMenuGallery>(window, demo, "TableButton", "TableGallery");
		var cells = Items(gallery);
		// The grid offers 80 cells, and the heading shows its plain text until the pointer is over
		// a cell.
		Assert.Equal(80, cells.Length);
		Assert.Equal("Insert Table", Part<TextBlock>(gallery, "PART_Heading").Text);

		MoveTo(window, cells[12]);
		// Hovering cell 12 sizes the table 3 wide by 2 high; every cell whose size fits within
		// that is highlighted, 3 × 2 = 6 of them.
		Assert.Equal("Insert 3x2 Table", Part<TextBlock>(gallery, "PART_Heading").Text);
		var highlighted = cells.Where(c => c.Classes.Contains(":highlighted")).Select(c => (Size)c.Content!).ToArray();
		Assert.Equal(6, highlighted.Length);
		Assert.All(highlighted, s => Assert.True(s.Width <= 3 && s.Height <= 2));

		window.Click(cells[12]);
		Assert.Equal("Ran: 3, 2", Status(demo));
		// Running the command with the size leaves no selected item behind.
		Assert.Null(gallery.SelectedItem);
	}

	[AvaloniaFact]
	public void Colour_gallery_shows_the_named_shades_of_each_colour_in_a_row()
	{
		var (window, demo) = ShowDemo();
		var gallery = OpenGallery<BarMenuGallery>(window, demo, "ColorButton", "ColorGallery");
		var items = Items(gallery);
		Assert.Equal(10, items.Length);
		// This gallery hides its resize grip.
		Assert.False(Part<Thumb>(gallery, "PART_ResizeGrip").IsVisible);
		// The first row holds the five shades of blue, three lighter then two darker. Names come
		// from the tooltip of the last border in each item's visual tree. Both sides are formatted
		// with the current culture, so the comparison holds in any culture.
		Assert.Equal(new[] { 0.8, 0.6, 0.4 }.Select(p => $"Blue, Lighter {p:P0}").Concat(new[] { 0.25, 0.5 }.Select(p => $"Blue, Darker {p:P0}")),
			items.Take(5).Select(i => ToolTip.GetTip(i.GetVisualDescendants().OfType<Border>().Last())));
		// The first five items share one Y and item 5 starts a lower row, so each colour's shades
		// form a row.
		Assert.Single(items.Take(5).Select(i => i.Bounds.Y).Distinct());
		Assert.True(items[5].Bounds.Y > items[0].Bounds.Y);

		window.Click(items[3]);
		// A click runs with the shade's name, the same text its tooltip shows.
		Assert.Equal($"Ran: {ToolTip.GetTip(items[3].GetVisualDescendants().OfType<Border>().Last())}", Status(demo));
	}

	// Records the command calls of a gallery
	private sealed class RecordingCommand : QuaneniaSoftware.UI.Avalonia.Input.IPreviewableCommand
	{
		/// <summary>
		/// Each call is appended in order, so a test can check which previews ran and which were
		/// cancelled.
		/// </summary>
		public System.Collections.Generic.List<string> Calls { get; } = new();

		/// <summary>
		/// Handlers are dropped because CanExecute never changes.
		/// </summary>
		public event EventHandler? CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object? parameter) => true;

		public void Execute(object? parameter) => this.Calls.Add($"Execute {parameter}");

		public void Preview(object? parameter) => this.Calls.Add($"Preview {parameter}");

		public void CancelPreview(object? parameter) => this.Calls.Add($"Cancel {parameter}");
	}

	[AvaloniaFact]
	public void Preview_waits_the_initial_delay_then_moves_with_the_pointer_after_the_between_delay()
	{
		var (window, demo) = ShowDemo();
		var gallery = OpenGallery<BarMenuGallery>(window, demo, "StylesButton", "StylesGallery");
		var command = new RecordingCommand();
		gallery.Command = command;
		// A 200 ms initial delay, long enough that two quick moves both fall inside it.
		gallery.InitialPreviewDelay = 200;
		var items = Items(gallery);

		// Moving from item 0 to item 1 within the delay previews only item 1 once the delay has
		// passed; item 0 is never previewed.
		MoveTo(window, items[0]);
		MoveTo(window, items[1]);
		Wait(20);
		// 20 ms in, still inside the 200 ms delay, nothing has been called.
		Assert.Empty(command.Calls);
		Wait(300);
		Assert.Equal(new[] { "Preview Quote" }, command.Calls);

		// Once a preview is showing, moving on cancels it and previews the new item within 20 ms,
		// well short of the initial delay.
		MoveTo(window, items[2]);
		Wait(20);
		Assert.Equal(new[] { "Preview Quote", "Cancel Quote", "Preview Heading 1" }, command.Calls);
	}

	[AvaloniaFact]
	public void Gallery_without_categorizing_or_filtering_shows_no_headers_and_no_filter_button()
	{
		var (window, demo) = ShowDemo();
		var gallery = OpenGallery<BarMenuGallery>(window, demo, "StylesButton", "StylesGallery");
		// Turning off filtering hides the filter button but keeps the category groups.
		gallery.CanFilter = false;
		Dispatcher.UIThread.RunJobs();
		Assert.False(Part<BarMenuGalleryFilterButton>(gallery, "PART_FilterButton").IsVisible);
		Assert.NotEmpty(gallery.GetVisualDescendants().OfType<GroupItem>());

		// Turning off categorizing removes the group containers while all four items remain.
		gallery.CanCategorize = false;
		Dispatcher.UIThread.RunJobs();
		Assert.Empty(gallery.GetVisualDescendants().OfType<GroupItem>());
		Assert.Equal(4, Items(gallery).Length);
	}

	[AvaloniaFact]
	public void Shades_of_white_get_darker_of_black_lighter_and_of_a_light_colour_darker()
	{
		// White can only get darker: its first shade is 5% darker, 242 ≈ 0.95 × 255.
		var white = ColorShadeGenerator.Generate(Colors.White, "White");
		Assert.Equal($"White, Darker {0.05:P0}", white[0].Name);
		Assert.Equal(Color.FromRgb(242, 242, 242), white[0].Color);
		// Black can only get lighter: 50% lighter gives 128, which is 127.5 rounded.
		var black = ColorShadeGenerator.Generate(Colors.Black, "Black");
		Assert.Equal($"Black, Lighter {0.5:P0}", black[0].Name);
		Assert.Equal(Color.FromRgb(128, 128, 128), black[0].Color);
		// Yellow, a light colour, gets five darker shades and no lighter ones, named with the
		// current culture's percent format.
		var yellow = ColorShadeGenerator.Generate(Colors.Yellow, "Yellow");
		Assert.Equal(new[] { 0.1, 0.25, 0.5, 0.75, 0.9 }.Select(p => $"Yellow, Darker {p:P0}"), yellow.Select(s => s.Name));
	}

	[AvaloniaFact]
	public void Menu_gallery_resize_grip_follows_the_pointer_in_both_directions()
	{
		var (window, demo) = ShowDemo();
		var gallery = OpenGallery<BarMenuGallery>(window, demo, "StylesButton", "StylesGallery");
		var grip = Part<Thumb>(gallery, "PART_ResizeGrip");
		var panel = Part<BarMenuGalleryResizablePanel>(gallery, "PART_ResizablePanel");
		var size = panel.Bounds.Size;

		// 60 px right and 40 px down in steps, letting the popup follow after each
		var start = grip.TranslatePoint(new Point(grip.Bounds.Width - 2, 5), window)!.Value;
		window.MouseDown(start, MouseButton.Left);
		// Four moves of 15 by 10 px each reach 60 by 40, with the popup settling after each.
		for (var step = 1; step <= 4; step++)
		{
			window.MouseMove(start + new Point(15 * step, 10 * step));
			Settle(window);
		}
		window.MouseUp(start + new Point(60, 40), MouseButton.Left);
		Settle(window);

		// Both dimensions grow by the drag distance, compared to whole pixels.
		Assert.Equal(size.Width + 60, panel.Bounds.Width, 0);
		Assert.Equal(size.Height + 40, panel.Bounds.Height, 0);
	}
}
