/*
 * Drives the example ribbon through clicks, right-clicks, automation peers and the serializer to
 * check the quick access toolbar, the application button's backstage, task tabs, recent documents
 * and saved layouts. ShowRibbon returns the window, the example view and its ribbon. The
 * right-click helper catches the menu from the ribbon's MenuOpening event, so it only sees menus
 * the ribbon itself opens. Each test builds a new ribbon, so toolbar items, location and mode
 * start from the example's defaults, which include Save in the toolbar.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Example;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using GroupItem = QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.GroupItem;
using Xunit;
using static QuaneniaSoftware.Avalonia.Tests.TestHelpers;

namespace QuaneniaSoftware.Avalonia.Tests;

/// <summary>
/// The quick access toolbar, application button, backstage, task tabs, recent documents and layout saving through the example's ribbon.
/// </summary>
public class RibbonQatBackstageTests
{
	/// <summary>
	/// First, not Single, so a key found more than once under parent does not fail the lookup.
	/// First still throws when no button has the key.
	/// </summary>
	private static BarButton Command(Visual parent, string key)
		=> parent.GetVisualDescendants().OfType<BarButton>().First(b => b.Key == key);

	// Right-clicks the middle of a control and returns the context menu the ribbon opened
	private static MenuFlyout RightClick(Window window, Ribbon ribbon, Control target)
	{
		MenuFlyout? menu = null;
		void OnOpening(object? s, BarMenuEventArgs e) => menu = e.Menu as MenuFlyout;
		// The handler is attached only around this right-click and removed afterwards, so later
		// menus in the same test do not overwrite the returned one.
		ribbon.MenuOpening += OnOpening;
		// Targets the control's centre, converted to window coordinates for the headless mouse.
		var point = target.TranslatePoint(new Point(target.Bounds.Width / 2, target.Bounds.Height / 2), window)!.Value;
		window.MouseDown(point, MouseButton.Right);
		window.MouseUp(point, MouseButton.Right);
		Settle(window);
		ribbon.MenuOpening -= OnOpening;
		return menu!;
	}

	private static void ClickMenuItem(Window window, MenuFlyout menu, string key)
	{
		// Single: the menu must hold exactly one item with the key.
		var item = menu.Items.OfType<BarMenuItem>().Single(m => m.Key == key);
		window.Click(item);
		Settle(window);
	}

	[AvaloniaFact]
	public void Quick_access_toolbar_sits_in_the_title_bar_and_takes_and_drops_commands()
	{
		var (window, _, ribbon) = ShowRibbon();
		var qat = Part<RibbonQuickAccessToolBar>(window);
		Assert.True(qat.IsInWindowTitleBar);
		Assert.IsType<RibbonQuickAccessToolBarHost>(qat.GetVisualParent());
		window.Click(Command(qat, "Save"));
		Assert.Equal("Ran: Save", ribbon.FooterContent);

		var added = 0;
		ribbon.QuickAccessToolBarItemAdded += (_, _) => added++;
		// Right-clicking Paste on the ribbon and choosing Add raises the added event once.
		var menu = RightClick(window, ribbon, Command(ribbon, "Paste"));
		ClickMenuItem(window, menu, "AddToQuickAccessToolBar");
		Assert.Equal(1, added);
		// Command throws if the toolbar has no Paste button, so this lookup also checks the add.
		var paste = Command(qat, "Paste");

		// The same context menu, opened on the toolbar's Paste button, offers Remove instead.
		menu = RightClick(window, ribbon, paste);
		ClickMenuItem(window, menu, "RemoveFromQuickAccessToolBar");
		Assert.DoesNotContain(qat.GetVisualDescendants().OfType<BarButton>(), b => b.Key == "Paste");
	}

	[AvaloniaFact]
	public void Customize_menu_toggles_common_items_moves_hides_and_labels_the_toolbar()
	{
		var (window, _, ribbon) = ShowRibbon();
		var qat = Part<RibbonQuickAccessToolBar>(window);
		// A local function, so each call looks the button up again instead of holding one
		// instance.
		BarPopupButtonBase Customize() => Part<RibbonQuickAccessToolBarCustomizeButton>(qat, "PART_InlineCustomizeButton");
		BarMenuItem Item(string key)
		{
			// Reopens the menu only when it is closed, then settles. Consecutive calls therefore
			// work even though clicking an item closes the menu.
			if (!Customize().IsOpen)
			{
				System.Threading.Thread.Sleep(220); // the button does not reopen within 200 ms of closing
				window.Click(Customize());
			}
			Settle(window);
			return Customize().Items.OfType<BarMenuItem>().Single(m => m.Key == key);
		}

		// Save starts checked among the common items. Toggling Undo adds it to the toolbar, where
		// clicking it runs it.
		Assert.True(Item("ToggleSave").IsChecked);
		window.Click(Item("ToggleUndo"));
		window.Click(Command(qat, "Undo"));
		Assert.Equal("Ran: Undo", ribbon.FooterContent);

		window.Click(Item("ShowQuickAccessToolBarBelow"));
		Settle(window);
		Assert.Equal(RibbonQuickAccessToolBarLocation.Below, ribbon.QuickAccessToolBarLocation);
		Assert.False(qat.IsInWindowTitleBar);
		// Below the ribbon, the toolbar is shown through the ribbon's PART_QatBelowPresenter.
		Assert.Same(qat, Part<ContentPresenter>(ribbon, "PART_QatBelowPresenter").Content);

		window.Click(Item("ShowQuickAccessToolBarLabels"));
		Settle(window);
		Assert.True(qat.AllowLabels);
		// With labels allowed, a toolbar command's variant size becomes Medium.
		Assert.Equal(VariantSize.Medium, BarControlService.GetVariantSize(Command(qat, "Save")));

		window.Click(Item("HideQuickAccessToolBar"));
		Settle(window);
		Assert.Equal(RibbonQuickAccessToolBarMode.Hidden, ribbon.QuickAccessToolBarMode);
		// Hidden detaches the toolbar from the visual tree rather than only hiding it.
		Assert.False(qat.IsAttachedToVisualTree());
	}

	[AvaloniaFact]
	public void Toolbar_items_that_do_not_fit_go_to_its_overflow_button()
	{
		var (window, _, ribbon) = ShowRibbon();
		var qat = Part<RibbonQuickAccessToolBar>(window);
		// Seven extra commands in a 350-pixel window are more than the title bar toolbar can show.
		foreach (var key in new[] { "Cut", "Copy", "Paste", "Bold", "Italic", "Grow", "Shrink" })
			ribbon.AddToQuickAccessToolBar(Command(ribbon, key));
		window.Width = 350;
		Settle(window);

		// In the title bar it overflows before the caption buttons are pushed out of the window
		Assert.True(qat.IsOverflowed);
		var close = Part<Button>(window, "PART_CloseButton");
		// The close button's right edge must stay within the window's width.
		Assert.True(close.TranslatePoint(new Point(close.Bounds.Width, 0), window)!.Value.X <= window.Bounds.Width);
		var overflow = Part<RibbonQuickAccessToolBarOverflowButton>(qat, "PART_InlineOverflowButton");
		// While the toolbar is overflowed, the inline overflow button takes hits and the inline
		// customize button does not.
		Assert.True(overflow.IsHitTestVisible);
		Assert.False(Part<RibbonQuickAccessToolBarCustomizeButton>(qat, "PART_InlineCustomizeButton").IsHitTestVisible);
		window.Click(overflow);
		Settle(window);
		// The overflow button's flyout is a Flyout whose content holds the overflowed buttons.
		var panel = ((Flyout)overflow.Flyout!).Content as Control;
		Assert.NotEmpty(panel!.GetVisualDescendants().OfType<BarButton>());
	}

	[AvaloniaFact]
	public void Adding_can_be_cancelled_and_an_item_is_added_once()
	{
		var (_, _, ribbon) = ShowRibbon();
		var cut = Command(ribbon, "Cut");
		// The handler cancels only for Cut, so CanAddToQuickAccessToolBar reports false for Cut
		// while Copy is still added.
		ribbon.QuickAccessToolBarItemAdding += (_, e) => e.Cancel = e.Key == "Cut";
		Assert.False(ribbon.CanAddToQuickAccessToolBar(cut));
		ribbon.AddToQuickAccessToolBar(Command(ribbon, "Copy"));
		// A second add of Copy is refused, which leaves two items: the example's Save and Copy.
		Assert.False(ribbon.QuickAccessToolBar.TryAddElement("Copy"));
		Assert.Equal(2, ribbon.QuickAccessToolBar.Items.Count);
	}

	[AvaloniaFact]
	public void Application_button_opens_the_backstage_over_the_window_and_close_or_escape_closes_it()
	{
		var (window, view, ribbon) = ShowRibbon();
		var appButton = Part<RibbonApplicationButton>(ribbon);
		window.Click(appButton);
		Settle(window);
		var backstage = ribbon.Backstage!;
		Assert.True(backstage.IsOpen);
		// The backstage is placed inside a RibbonBackstageOverlayHost and opens on the Open tab
		// with the recent documents visible.
		Assert.NotNull(backstage.FindAncestorOfType<RibbonBackstageOverlayHost>());
		Assert.Equal("Open", ((RibbonBackstageTabItem)backstage.SelectedItem!).Header);
		Assert.Contains(backstage.GetVisualDescendants(), v => v is RibbonBackstageHeaderButton);
		Assert.Contains(backstage.GetVisualDescendants(), v => v is RibbonBackstageHeaderSeparator);
		Assert.True(view.RecentDocuments.IsEffectivelyVisible);

		window.Click(Part<RibbonBackstageCloseButton>(backstage, "PART_CloseButton"));
		Settle(window);
		Assert.False(backstage.IsOpen);
		// Closing detaches the backstage from the visual tree.
		Assert.False(backstage.IsAttachedToVisualTree());

		window.Click(appButton);
		Settle(window);
		// A key press of Escape alone, with no release, closes it.
		window.KeyPress(Key.Escape, RawInputModifiers.None, PhysicalKey.Escape, null);
		Settle(window);
		Assert.False(backstage.IsOpen);
	}

	[AvaloniaFact]
	public void Task_tabs_show_the_tasks_as_a_list_with_the_selected_ones_content_beside()
	{
		var (window, _, ribbon) = ShowRibbon();
		window.Click(Part<RibbonApplicationButton>(ribbon));
		Settle(window);
		var backstage = ribbon.Backstage!;
		window.Click(backstage.GetVisualDescendants().OfType<RibbonBackstageTabItem>().Single(t => (string?)t.Header == "Export"));
		Settle(window);
		var tasks = Part<TaskTabControl>(backstage);
		var items = tasks.GetVisualDescendants().OfType<TaskTabItem>().ToList();
		// The task items are stacked: the second sits lower than the first at the same x.
		Assert.True(items[1].Bounds.Y > items[0].Bounds.Y);
		Assert.Equal(items[0].Bounds.X, items[1].Bounds.X);

		window.Click(items[1]);
		Settle(window);
		var host = Part<ContentPresenter>(tasks, "PART_SelectedContentHost");
		Assert.Equal("Saves the document in another format.", host.Content);
		// The selected task's content starts at or right of the item list's right edge.
		Assert.True(host.TranslatePoint(default, tasks)!.Value.X >= items[1].Bounds.Right);
	}

	// Opens the backstage on its Open tab, with the recent documents
	private static RecentDocumentControl OpenRecentDocuments(Window window, Ribbon ribbon, ExampleRibbon view)
	{
		// The backstage opens on its Open tab, which holds the recent documents, so no tab needs
		// selecting.
		window.Click(Part<RibbonApplicationButton>(ribbon));
		Settle(window);
		return view.RecentDocuments;
	}

	private static RecentDocumentItem Document(RecentDocumentControl control, string name)
		=> control.GetVisualDescendants().OfType<RecentDocumentItem>().Single(d => d.DocumentName == name);

	[AvaloniaFact]
	public void Recent_documents_are_grouped_and_pinned_by_their_button()
	{
		var (window, view, ribbon) = ShowRibbon();
		var control = OpenRecentDocuments(window, ribbon, view);
		// Group headers in display order. After Notes.txt is pinned the Yesterday group
		// disappears, so Notes.txt was its only document.
		string[] Groups() => control.GetVisualDescendants().OfType<GroupItem>().Select(g => (string)g.Header!).ToArray();
		Assert.Equal(new[] { "Pinned", "Yesterday", "Older" }, Groups());

		window.Click(Part<ToggleButton>(Document(control, "Notes.txt"), "PART_PinButton"));
		Settle(window);
		Assert.True(Document(control, "Notes.txt").IsPinned);
		Assert.Equal(new[] { "Pinned", "Older" }, Groups());
	}

	[AvaloniaFact]
	public void Clicking_a_recent_document_opens_that_document_and_closes_the_backstage()
	{
		var (window, view, ribbon) = ShowRibbon();
		var control = OpenRecentDocuments(window, ribbon, view);
		window.Click(Document(control, "Notes.txt"));
		Settle(window);
		// Opening a recent document reports its name in the footer, closes the backstage and
		// detaches the list.
		Assert.Equal("Ran: Notes.txt", ribbon.FooterContent);
		Assert.False(ribbon.Backstage!.IsOpen);
		Assert.False(control.IsAttachedToVisualTree());
	}

	[AvaloniaFact]
	public void Recent_document_context_menu_offers_open_and_unpin_or_pin()
	{
		var (window, view, ribbon) = ShowRibbon();
		var control = OpenRecentDocuments(window, ribbon, view);
		MenuFlyout? menu = null;
		// This handler stays attached for the rest of the test, so menu holds the last menu the
		// ribbon opened.
		ribbon.MenuOpening += (_, e) => menu = e.Menu as MenuFlyout;
		var report = Document(control, "Report.docx");
		var point = report.TranslatePoint(new Point(20, 10), window)!.Value;
		window.MouseDown(point, MouseButton.Right);
		window.MouseUp(point, MouseButton.Right);
		Settle(window);
		Assert.True(menu!.IsOpen);
		// Report.docx is pinned, so the second entry offers unpin, and Last clicks that entry.
		Assert.Equal(new[] { "OpenRecentDocument", "UnpinRecentDocument" }, menu.Items.OfType<BarMenuItem>().Select(m => m.Key));

		window.Click(menu.Items.OfType<BarMenuItem>().Last());
		Settle(window);
		Assert.False(report.IsPinned);
	}

	[AvaloniaFact]
	public void Layout_saved_from_the_backstage_comes_back_after_changes()
	{
		var (window, view, ribbon) = ShowRibbon();
		// Four settings change before saving: an extra toolbar item, the toolbar moved below,
		// labels on, and simplified mode.
		ribbon.AddToQuickAccessToolBar(Command(ribbon, "Cut"));
		ribbon.QuickAccessToolBarLocation = RibbonQuickAccessToolBarLocation.Below;
		ribbon.AllowLabelsOnQuickAccessToolBar = true;
		ribbon.LayoutMode = RibbonLayoutMode.Simplified;
		Settle(window);
		window.Click(Part<RibbonApplicationButton>(ribbon));
		Settle(window);
		var backstage = ribbon.Backstage!;
		RibbonBackstageHeaderButton Header(string text) => backstage.GetVisualDescendants().OfType<RibbonBackstageHeaderButton>().Single(b => (string?)b.Content == text);
		window.Click(Header("Save layout"));
		// Save layout writes to the view's SavedLayout, whose text must mention Cut.
		Assert.Contains("Cut", view.SavedLayout);

		// Each saved setting is reset before restoring, so every assertion below shows the restore
		// at work.
		ribbon.QuickAccessToolBar.TryClearItems();
		ribbon.QuickAccessToolBarLocation = RibbonQuickAccessToolBarLocation.Above;
		ribbon.AllowLabelsOnQuickAccessToolBar = false;
		ribbon.LayoutMode = RibbonLayoutMode.Classic;
		window.Click(Header("Restore layout"));
		Settle(window);
		Assert.Equal(RibbonQuickAccessToolBarLocation.Below, ribbon.QuickAccessToolBarLocation);
		Assert.True(ribbon.AllowLabelsOnQuickAccessToolBar);
		Assert.Equal(RibbonLayoutMode.Simplified, ribbon.LayoutMode);
		// Restore brings back Save as well, which TryClearItems had removed, in the saved order.
		Assert.Equal(new[] { "Save", "Cut" }, ribbon.QuickAccessToolBar.Items.Cast<Control>().Select(BarControlService.GetKey));
	}

	[AvaloniaFact]
	public void Serialized_layout_restores_onto_a_new_ribbon()
	{
		var (_, _, ribbon) = ShowRibbon();
		ribbon.AddToQuickAccessToolBar(Command(ribbon, "Copy"));
		ribbon.IsMinimized = true;
		ribbon.QuickAccessToolBarMode = RibbonQuickAccessToolBarMode.Hidden;
		var xml = new RibbonSerializer().Serialize(ribbon);

		var (_, _, other) = ShowRibbon();
		// Only the minimized state and the toolbar items are applied, so the mode stays Visible
		// although the source was Hidden.
		new RibbonSerializer().Deserialize(other, xml, RibbonSerializerOptions.MinimizedState | RibbonSerializerOptions.QuickAccessToolBarItems);
		Assert.True(other.IsMinimized);
		Assert.Equal(RibbonQuickAccessToolBarMode.Visible, other.QuickAccessToolBarMode);
		Assert.Equal(new[] { "Save", "Copy" }, other.QuickAccessToolBar.Items.Cast<Control>().Select(BarControlService.GetKey));
	}

	[AvaloniaFact]
	public void Automation_peers_toggle_pins_and_select_backstage_and_task_tabs()
	{
		var (window, view, ribbon) = ShowRibbon();
		var control = OpenRecentDocuments(window, ribbon, view);
		var notes = Document(control, "Notes.txt");
		((IToggleProvider)ControlAutomationPeer.CreatePeerForElement(notes)).Toggle();
		Assert.True(notes.IsPinned);

		var backstage = ribbon.Backstage!;
		var export = backstage.GetVisualDescendants().OfType<RibbonBackstageTabItem>().Single(t => (string?)t.Header == "Export");
		((ISelectionItemProvider)ControlAutomationPeer.CreatePeerForElement(export)).Select();
		Settle(window);
		Assert.Same(export, backstage.SelectedItem);
		var task = Part<TaskTabControl>(backstage).GetVisualDescendants().OfType<TaskTabItem>().Last();
		((ISelectionItemProvider)ControlAutomationPeer.CreatePeerForElement(task)).Select();
		Assert.True(task.IsSelected);
		// The toolbar's automation peer must return a non-null child list.
		Assert.NotNull(ControlAutomationPeer.CreatePeerForElement(Part<RibbonQuickAccessToolBar>(window)).GetChildren());
	}

	[AvaloniaFact]
	public void Window_title_bar_shows_the_title_and_caption_buttons_beside_the_toolbar_and_stays_when_it_moves_below()
	{
		var (window, _, ribbon) = ShowRibbon();
		window.Title = "QuaneniaSoftware controls for Avalonia";
		Settle(window);
		var titleBar = Part<QuaneniaSoftware.UI.Avalonia.Controls.WindowTitleBar>(window, "PART_TitleBar");
		Assert.Contains(titleBar.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == window.Title && t.IsEffectivelyVisible);
		var qat = Part<RibbonQuickAccessToolBar>(window);
		// The toolbar's vertical middle, in title bar coordinates, must fall within the title
		// bar's height.
		var qatMiddle = qat.TranslatePoint(new Point(0, qat.Bounds.Height / 2), titleBar)!.Value;
		Assert.InRange(qatMiddle.Y, 0, titleBar.Bounds.Height);

		ribbon.QuickAccessToolBarLocation = RibbonQuickAccessToolBarLocation.Below;
		Settle(window);
		Assert.False(qat.IsInWindowTitleBar);
		// After the toolbar moves below, the title bar stays visible with a non-zero height, and
		// its maximize button still works.
		Assert.True(titleBar.IsEffectivelyVisible && titleBar.Bounds.Height > 0);
		window.Click(Part<Button>(titleBar, "PART_MaximizeButton"));
		Assert.Equal(WindowState.Maximized, window.WindowState);
	}
}
