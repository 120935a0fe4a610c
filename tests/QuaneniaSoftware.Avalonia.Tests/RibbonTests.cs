/*
 * Headless UI tests that open the example window with its ribbon and drive it through simulated
 * pointer, wheel, keyboard and automation input. They check tab selection, minimizing, group size
 * variants, layout modes, the gallery, contextual tabs, the footer, menu events and the collapse
 * of the whole ribbon. Most tests start from a fresh ShowRibbon call, so no state carries between
 * them. Header and Group look up controls by label or key in the visual tree. Most steps that
 * change width or state call Settle before reading layout results, because sizes and visibility
 * come from layout passes.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Example;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using Xunit;
using static QuaneniaSoftware.Avalonia.Tests.TestHelpers;

namespace QuaneniaSoftware.Avalonia.Tests;

/// <summary>
/// The ribbon jobs through the example's ribbon in a ribbon window, and the rules they rest on.
/// </summary>
public class RibbonTests
{
	/// <summary>
	/// Finds the one tab header whose bar label equals the given text; Single throws if the label
	/// is missing or appears on more than one header in the visual tree.
	/// </summary>
	private static RibbonTabHeader Header(Ribbon ribbon, string label)
		=> ribbon.GetVisualDescendants().OfType<RibbonTabHeader>().Single(h => BarControlService.GetLabel(h) == label);

	/// <summary>
	/// Finds the one group with the given key among the ribbon's visual descendants; like Header,
	/// it throws when there is no match or more than one.
	/// </summary>
	private static RibbonGroup Group(Ribbon ribbon, string key)
		=> ribbon.GetVisualDescendants().OfType<RibbonGroup>().Single(g => g.Key == key);

	[AvaloniaFact]
	public void Ribbon_shows_the_tab_headers_and_the_selected_tabs_groups()
	{
		var (window, _, ribbon) = ShowRibbon();

		// Exactly one quick access toolbar host is searched for in the whole window, not only
		// inside the ribbon.
		Assert.Single(window.GetVisualDescendants().OfType<RibbonQuickAccessToolBarHost>());
		// Only visible headers count here; the contextual Format header exists but stays hidden
		// until its group shows, as the contextual tab test checks.
		Assert.Equal(new[] { "Home", "Insert", "Review" }, ribbon.GetVisualDescendants().OfType<RibbonTabHeader>().Where(h => h.IsEffectivelyVisible)
			.Select(h => BarControlService.GetLabel(h)));
		Assert.Equal(0, ribbon.SelectedIndex);
		var clipboard = Group(ribbon, "Clipboard");
		Assert.True(clipboard.IsEffectivelyVisible);
		// The label is matched by its template part name, so a TextBlock with the same text inside
		// a child control does not count.
		Assert.Contains(clipboard.GetVisualDescendants().OfType<TextBlock>(), t => t.Name == "PART_Label" && t.Text == "Clipboard" && t.IsEffectivelyVisible);
		Assert.True(Part<RibbonGroupLauncherButton>(clipboard).IsEffectivelyVisible);
		Assert.True(Part<RibbonControlGroup>(Group(ribbon, "Font")).IsEffectivelyVisible);
		// Groups of an unselected tab may still be in the tree; the check is only that none of
		// them is effectively visible.
		Assert.DoesNotContain(ribbon.GetVisualDescendants().OfType<RibbonGroup>(), g => g.Key == "Illustrations" && g.IsEffectivelyVisible);
	}
	[AvaloniaFact]
	public void Tabs_switch_by_click_wheel_and_keyboard_and_the_indicator_follows()
	{
		var (window, _, ribbon) = ShowRibbon();
		// With animation off, the indicator position read below reflects the new selection at once
		// rather than an intermediate frame.
		ribbon.IsAnimationEnabled = false;
		var insert = Header(ribbon, "Insert");

		window.Click(insert);
		Settle(window);
		Assert.Equal(1, ribbon.SelectedIndex);
		Assert.True(Group(ribbon, "Illustrations").IsEffectivelyVisible);
		var indicator = Part<Control>(ribbon, "PART_TabSelectionElement");
		// The indicator is moved through a TranslateTransform; the cast fails the test if the
		// render transform has any other type.
		var x = ((TranslateTransform)indicator.RenderTransform!).X;
		// Under the pointer, the indicator spans the whole header
		Assert.Equal(insert.TranslatePoint(default, indicator.GetVisualParent()!)!.Value.X, x, 1);
		// The indicator width must match the header width to within one unit, like the offset
		// above.
		Assert.Equal(insert.Bounds.Width, indicator.Width, 1);

		// The wheel over the tab row goes back; the keyboard (Enter on a focused header) selects a tab
		window.Focus();
		// Focus is cleared so that no header holds focus before the wheel step and the focus step
		// below.
		window.FocusManager!.ClearFocus();
		var point = insert.TranslatePoint(new Point(5, 5), window)!.Value;
		// A positive vertical wheel delta over Insert (index 1) moves the selection back to Home
		// (index 0).
		window.MouseWheel(point, new Vector(0, 1));
		Assert.Equal(0, ribbon.SelectedIndex);
		// Giving Insert keyboard focus and running queued dispatcher jobs is enough to select it;
		// no key is pressed for this step.
		insert.Focus();
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(1, ribbon.SelectedIndex);
		var home = Header(ribbon, "Home");
		home.Focus();
		window.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
		Assert.Equal(0, ribbon.SelectedIndex);
	}

	[AvaloniaFact]
	public void Minimizing_by_double_click_shows_the_content_in_the_popup_and_restoring_shows_it_inline()
	{
		var (window, _, ribbon) = ShowRibbon();
		// Counts IsMinimizedChanged events; the final check expects exactly two, for minimizing
		// and restoring, so opening the popup in between must not raise it.
		var changes = 0;
		ribbon.IsMinimizedChanged += (_, _) => changes++;
		var host = Part<Decorator>(ribbon, "PART_PrimaryContentHost");
		var home = Header(ribbon, "Home");

		// Two clicks in a row on the already selected Home header act as the double click that
		// minimizes.
		window.Click(home);
		window.Click(home);
		Settle(window);
		Assert.True(ribbon.IsMinimized);
		// While minimized, the inline content host has no child and no group is shown inline.
		Assert.Null(host.Child);
		Assert.DoesNotContain(ribbon.GetVisualDescendants().OfType<RibbonGroup>(), g => g.IsEffectivelyVisible);

		// A click on a tab opens its content in the popup
		window.Click(Header(ribbon, "Insert"));
		Settle(window);
		Assert.True(ribbon.IsMinimizedPopupOpen);
		// Fully qualified because, inside the QuaneniaSoftware.Avalonia.Tests namespace, a bare
		// Avalonia resolves to QuaneniaSoftware.Avalonia.
		var popup = Part<global::Avalonia.Controls.Primitives.Popup>(ribbon, "PART_MinimizedPopup");
		Assert.True(popup.IsOpen);
		Assert.Contains(popup.Child!.GetVisualDescendants().OfType<RibbonGroup>(), g => g.Key == "Illustrations" && g.IsEffectivelyVisible);

		// Restores directly through the command with false, not through another double click.
		ribbon.SetIsMinimizedCommand.Execute(false);
		Settle(window);
		Assert.False(ribbon.IsMinimized);
		Assert.False(popup.IsOpen);
		// On restore the inline host gets its child back and the popup closes.
		Assert.NotNull(host.Child);
		Assert.True(Group(ribbon, "Illustrations").IsEffectivelyVisible);
		Assert.Equal(2, changes);
	}

	[AvaloniaFact]
	public void Narrowing_steps_the_groups_down_in_the_tabs_variant_order_and_widening_steps_them_back()
	{
		var (window, _, ribbon) = ShowRibbon();
		// Captured once; Sizes reads their VariantSize after each resize, in this order.
		var groups = new[] { "Clipboard", "Font", "Styles" }.Select(k => Group(ribbon, k)).ToArray();
		// Sets the window width, lets layout settle, then returns the three groups' sizes in the
		// same order as groups.
		VariantSize[] Sizes(double width)
		{
			window.Width = width;
			Settle(window);
			return groups.Select(g => g.VariantSize).ToArray();
		}

		// At 900 wide everything fits, so all three groups stay large.
		Assert.Equal(new[] { VariantSize.Large, VariantSize.Large, VariantSize.Large }, Sizes(900));
		// After the gallery's column steps, the tab's size variant (Clipboard medium) comes first, then the groups step down from the right
		Assert.Equal(new[] { VariantSize.Medium, VariantSize.Large, VariantSize.Collapsed }, Sizes(450));
		// At 280 wide every group is collapsed.
		Assert.Equal(new[] { VariantSize.Collapsed, VariantSize.Collapsed, VariantSize.Collapsed }, Sizes(280));

		// A collapsed group is a button whose popup shows the group
		var styles = groups[2];
		var button = Part<RibbonGroupCollapsedButton>(styles, "PART_CollapsedButton");
		Assert.True(button.IsEffectivelyVisible);
		window.Click(button);
		Assert.True(styles.IsPopupOpen);
		// The flyout content is a Decorator that hosts the group popup; the casts fail the test if
		// the button has another flyout or content type.
		var popupHost = (Decorator)((Flyout)button.Flyout!).Content!;
		Assert.Contains(popupHost.GetVisualDescendants().OfType<RibbonGallery>(), g => g.IsEffectivelyVisible);
		// The popup is closed through the property before widening, so the resize below starts
		// with no popup open.
		styles.IsPopupOpen = false;

		Assert.Equal(new[] { VariantSize.Large, VariantSize.Large, VariantSize.Large }, Sizes(900));
		// Once the group is large again, the collapsed button itself is hidden, which is checked
		// through IsVisible rather than the effective value.
		Assert.False(button.IsVisible);
	}

	[AvaloniaFact]
	public void Options_menu_switches_to_simplified_where_what_does_not_fit_goes_to_the_overflow_menu()
	{
		var (window, _, ribbon) = ShowRibbon();
		var options = Part<RibbonOptionsButton>(ribbon);
		window.Click(options);
		// The layout item is found by its key and must be unique in the options menu.
		window.Click(options.Items.OfType<BarMenuItem>().Single(m => m.Key == "SetSimplifiedLayoutMode"));
		Settle(window);
		Assert.Equal(RibbonLayoutMode.Simplified, ribbon.LayoutMode);
		// Groups carry the simplified layout pseudo-class once the mode changes.
		Assert.Contains(":layout-mode-simplified", Group(ribbon, "Clipboard").Classes);

		window.Width = 280;
		Settle(window);
		// At 280 wide in simplified mode, what does not fit goes behind the overflow button.
		var overflow = Part<RibbonTabItemOverflowButton>(ribbon, "PART_OverflowButton");
		Assert.True(overflow.IsEffectivelyVisible);
		window.Click(overflow);
		Assert.True(overflow.IsOpen);
		// The overflow menu holds RibbonGroup objects of its own: one is labelled Styles, yet none
		// is the same instance as the tab's Styles group.
		var clones = overflow.Items.OfType<RibbonGroup>().ToList();
		Assert.Contains(clones, g => g.Label == "Styles");
		Assert.DoesNotContain(clones, g => g == Group(ribbon, "Styles"));

		// Back to classic: no overflow
		overflow.Close();
		// Classic mode is set through the command and the window is widened again; the overflow
		// button must then be hidden.
		ribbon.SetLayoutModeCommand.Execute(RibbonLayoutMode.Classic);
		window.Width = 900;
		Settle(window);
		Assert.False(overflow.IsVisible);
	}

	[AvaloniaFact]
	public void Gallery_scrolls_its_rows_opens_the_full_gallery_from_more_and_collapses_to_a_button_when_small()
	{
		var (window, _, ribbon) = ShowRibbon();
		var gallery = Part<RibbonGallery>(ribbon, "StylesGallery");
		var panel = Part<RibbonGalleryPanel>(gallery);
		var down = Part<RibbonGalleryScrollDownButton>(gallery);
		var up = Part<RibbonGalleryScrollUpButton>(gallery);
		// At the first row the scroll-up button is disabled.
		Assert.False(up.IsEffectivelyEnabled);

		window.Click(down);
		Settle(window);
		// One click down moves the first row from 0 to 1 and then disables the down button, so row
		// 1 is the last starting row reachable here.
		Assert.Equal(1, panel.FirstRowIndex);
		Assert.True(up.IsEffectivelyEnabled);
		Assert.False(down.IsEffectivelyEnabled);
		window.Click(up);
		Assert.Equal(0, panel.FirstRowIndex);

		var more = Part<RibbonGalleryMoreButton>(gallery, "PART_MoreButton");
		window.Click(more);
		Assert.True(more.IsOpen);
		var menuGallery = more.Items.OfType<BarMenuGallery>().Single();
		// The More menu holds a single menu gallery with six items.
		Assert.Equal(6, menuGallery.ItemCount);
		more.Close();

		// Small in the simplified layout: a button that opens the same menu
		ribbon.SetLayoutModeCommand.Execute(RibbonLayoutMode.Simplified);
		Settle(window);
		// In simplified mode the gallery drops to the small variant, shown as a collapsed button
		// instead of its expanded element.
		Assert.Equal(VariantSize.Small, gallery.VariantSize);
		var collapsed = Part<RibbonGalleryCollapsedButton>(gallery, "PART_CollapsedButton");
		Assert.True(collapsed.IsEffectivelyVisible);
		Assert.False(Part<Control>(gallery, "PART_ExpandedElement").IsVisible);
		window.Click(collapsed);
		Assert.True(collapsed.IsOpen);
		Assert.Single(collapsed.Items.OfType<BarMenuGallery>());
	}

	[AvaloniaFact]
	public void Contextual_tab_shows_under_its_group_header_only_while_the_group_is_visible()
	{
		var (window, view, ribbon) = ShowRibbon();
		window.Click(Header(ribbon, "Insert"));
		var format = Header(ribbon, "Format");
		// The contextual Format header exists but is hidden before its group is shown.
		Assert.False(format.IsVisible);

		// The view's picture button makes the Picture Tools contextual group visible.
		window.Click(view.PictureButton);
		Settle(window);
		Assert.True(format.IsEffectivelyVisible);
		Assert.Equal("Picture Tools", format.ContextualTabGroup!.Content);
		// Format is the first tab of its contextual group, which is what lets it show the group
		// name above it.
		Assert.True(format.IsFirstTabInContextualTabGroup);
		Assert.Contains(format.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Picture Tools" && t.IsEffectivelyVisible);

		// Hiding the group while its tab is selected selects another tab
		window.Click(format);
		// Selecting Format gives index 2, after Home and Insert.
		Assert.Equal(2, ribbon.SelectedIndex);
		view.PictureTools.IsVisible = false;
		Settle(window);
		Assert.False(format.IsVisible);
		// With its tab gone, the selection goes to index 0 (Home), not to Insert, which was
		// selected before Format.
		Assert.Equal(0, ribbon.SelectedIndex);
	}

	[AvaloniaFact]
	public void Footer_shows_under_the_ribbon_until_cleared_and_the_tab_row_toolbar_sits_right_of_the_headers()
	{
		var (window, view, ribbon) = ShowRibbon();
		var share = view.ShareButton;
		var insert = Header(ribbon, "Insert");
		// The tab-row share button starts at or to the right of the Insert header's right edge.
		Assert.True(share.TranslatePoint(default, window)!.Value.X >= insert.TranslatePoint(new Point(insert.Bounds.Width, 0), window)!.Value.X);
		Assert.False(ribbon.IsFooterVisible);

		window.Click(share);
		Settle(window);
		Assert.True(ribbon.IsFooterVisible);
		var footer = Part<RibbonFooterControl>(ribbon);
		// The footer text names the command that ran.
		Assert.Equal("Ran: Share", footer.Content);
		// The footer's top lies below the content host's bottom, allowing one unit for rounding.
		Assert.True(footer.TranslatePoint(default, ribbon)!.Value.Y > Part<Decorator>(ribbon, "PART_PrimaryContentHost").Bounds.Bottom - 1);

		window.Click(insert);
		// The Footer button in the Illustrations group raises another footer, and its dismiss
		// button then clears it.
		window.Click(Group(ribbon, "Illustrations").GetVisualDescendants().OfType<BarButton>().Single(b => b.Key == "Footer"));
		Settle(window);
		// The dismiss control is taken as the footer's Button part with no name given.
		var dismiss = Part<Button>(Part<RibbonFooterControl>(ribbon), null);
		window.Click(dismiss);
		Settle(window);
		Assert.Null(ribbon.FooterContent);
		Assert.False(ribbon.IsFooterVisible);
	}

	[AvaloniaFact]
	public void Menu_opening_lets_the_app_change_or_cancel_the_ribbon_menus()
	{
		var (window, _, ribbon) = ShowRibbon();
		// Records each menu kind in the order its MenuOpening event fires.
		var kinds = new System.Collections.Generic.List<BarMenuKind>();
		MenuFlyout? contextMenu = null;
		// The handler adds an item to the options menu, keeps the context menu it is given, and
		// cancels every other kind of menu.
		ribbon.MenuOpening += (_, e) =>
		{
			kinds.Add(e.Kind);
			if (e.Kind == BarMenuKind.RibbonOptionsButtonMenu)
				e.Items!.Add(new BarMenuItem("Customize...") { Key = "Customize" });
			else if (e.Kind == BarMenuKind.ControlContextMenu)
				contextMenu = (MenuFlyout?)e.Menu;
			else
				e.Cancel = true;
		};

		var options = Part<RibbonOptionsButton>(ribbon);
		window.Click(options);
		Assert.True(options.IsOpen);
		Assert.Contains(options.Items.OfType<BarMenuItem>(), m => m.Key == "Customize");
		options.Close();

		var paste = Group(ribbon, "Clipboard").GetVisualDescendants().OfType<BarButton>().Single(b => b.Key == "Paste");
		var point = paste.TranslatePoint(new Point(10, 10), window)!.Value;
		// A right button press and release on Paste requests its context menu; running jobs
		// afterwards lets the menu open before it is checked.
		window.MouseDown(point, MouseButton.Right);
		window.MouseUp(point, MouseButton.Right);
		Dispatcher.UIThread.RunJobs();
		Assert.NotNull(contextMenu);
		Assert.True(contextMenu!.IsOpen);
		// The context menu includes the item that toggles ribbon minimization.
		Assert.Contains(contextMenu.Items.OfType<BarMenuItem>(), m => m.Key == "ToggleRibbonMinimization");
		contextMenu.Hide();

		window.Click(Part<RibbonGalleryMoreButton>(ribbon, "PART_MoreButton"));
		// The gallery's More menu arrives as the popup button kind, which the handler cancels, so
		// it stays closed.
		Assert.False(Part<RibbonGalleryMoreButton>(ribbon, "PART_MoreButton").IsOpen);
		// Kinds arrive in the same order as the three menu requests.
		Assert.Equal(new[] { BarMenuKind.RibbonOptionsButtonMenu, BarMenuKind.ControlContextMenu, BarMenuKind.PopupButtonMenu }, kinds);
	}

	[AvaloniaFact]
	public void Automation_peers_expand_and_collapse_the_ribbon_and_gallery_and_select_tabs()
	{
		var (window, _, ribbon) = ShowRibbon();
		// The ribbon's peer works as an expand/collapse provider: Collapse minimizes the ribbon
		// and Expand restores it.
		var ribbonPeer = (IExpandCollapseProvider)ControlAutomationPeer.CreatePeerForElement(ribbon);
		ribbonPeer.Collapse();
		Assert.True(ribbon.IsMinimized);
		Assert.Equal(ExpandCollapseState.Collapsed, ribbonPeer.ExpandCollapseState);
		ribbonPeer.Expand();
		Assert.False(ribbon.IsMinimized);

		var headerPeer = ControlAutomationPeer.CreatePeerForElement(Header(ribbon, "Insert"));
		((ISelectionItemProvider)headerPeer).Select();
		Assert.Equal(1, ribbon.SelectedIndex);
		Assert.True(((ISelectionItemProvider)headerPeer).IsSelected);

		((ISelectionItemProvider)ControlAutomationPeer.CreatePeerForElement(Header(ribbon, "Home"))).Select();
		// Home is selected again so that the Styles gallery of its Styles group is the one shown.
		Settle(window);
		var gallery = Part<RibbonGallery>(ribbon, "StylesGallery");
		var galleryPeer = (IExpandCollapseProvider)ControlAutomationPeer.CreatePeerForElement(gallery);
		// Expanding the gallery peer opens the More menu; collapsing it reports Collapsed again.
		galleryPeer.Expand();
		Assert.True(Part<RibbonGalleryMoreButton>(gallery, "PART_MoreButton").IsOpen);
		Assert.Equal(ExpandCollapseState.Expanded, galleryPeer.ExpandCollapseState);
		galleryPeer.Collapse();
		Assert.Equal(ExpandCollapseState.Collapsed, galleryPeer.ExpandCollapseState);

		// The group's peer takes its name from the group label.
		Assert.Equal("Clipboard", ControlAutomationPeer.CreatePeerForElement(Group(ribbon, "Clipboard")).GetName());
	}

	[AvaloniaFact]
	public void With_a_variant_set_the_groups_take_its_sizes_and_then_collapse_from_the_right()
	{
		// Builds a group with the key as its label and two buttons.
		RibbonGroup NewGroup(string key) => new() { Key = key, Label = key, Items = { new BarButton { Label = key + " one" }, new BarButton { Label = key + " two" } } };
		var (a, b) = (NewGroup("A"), NewGroup("B"));
		// One variant set sizes A and B to Small together, as a single step.
		var tab = new RibbonTabItem
		{
			Label = "Tab",
			GroupVariants = [new VariantSet(new SizeVariant("A", VariantSize.Small), new SizeVariant("B", VariantSize.Small))],
			Items = { a, b },
		};
		// IsCollapsible is false, so the widths down to 40 are not expected to hide the whole
		// ribbon as the example window does at 240 in the last test.
		var window = new Window { Width = 600, Height = 300, Content = new Ribbon { IsCollapsible = false, Items = { tab } } }.ShowAndLayout();
		Settle(window);
		Assert.Equal((VariantSize.Large, VariantSize.Large), (a.VariantSize, b.VariantSize));

		var seen = new System.Collections.Generic.List<(VariantSize, VariantSize)>();
		// Shrinks from 600 to 40 in steps of 10 and records a pair only when it differs from the
		// last one, so seen holds the sequence of transitions.
		for (var width = 600; width >= 40; width -= 10)
		{
			window.Width = width;
			Settle(window);
			if (seen.Count == 0 || seen[^1] != (a.VariantSize, b.VariantSize))
				seen.Add((a.VariantSize, b.VariantSize));
		}
		// The set makes both small in one step (B collapses in the same pass when that is not enough); then only collapsing
		// is added, from the right; never medium
		Assert.Equal(new[]
		{
			(VariantSize.Large, VariantSize.Large), (VariantSize.Small, VariantSize.Collapsed), (VariantSize.Collapsed, VariantSize.Collapsed),
		}, seen);
	}

	[AvaloniaFact]
	public void Minimized_popup_toggles_on_the_selected_tab_and_closes_on_escape_and_a_ribbon_that_is_not_minimizable_stays_open()
	{
		var (window, _, ribbon) = ShowRibbon();
		// Minimized directly through the property, so a click on a header opens the popup.
		ribbon.IsMinimized = true;
		var home = Header(ribbon, "Home");
		window.Click(home);
		Assert.True(ribbon.IsMinimizedPopupOpen);
		// A second click on the selected header closes the popup again.
		window.Click(home);
		Assert.False(ribbon.IsMinimizedPopupOpen);

		window.Click(home);
		// Escape closes the popup but leaves the ribbon minimized.
		window.KeyPressQwerty(PhysicalKey.Escape, RawInputModifiers.None);
		Assert.False(ribbon.IsMinimizedPopupOpen);
		Assert.True(ribbon.IsMinimized);

		ribbon.IsMinimized = false;
		ribbon.IsMinimizable = false;
		// With IsMinimizable false, setting IsMinimized to true does not take effect and it reads
		// back false.
		ribbon.IsMinimized = true;
		Assert.False(ribbon.IsMinimized);
		window.Click(home);
		// A double click on the header no longer minimizes either.
		window.Click(home);
		Assert.False(ribbon.IsMinimized);
		var options = Part<RibbonOptionsButton>(ribbon);
		window.Click(options);
		// The options menu drops its minimize item.
		Assert.DoesNotContain(options.Items.OfType<BarMenuItem>(), m => m.Key == "MinimizeRibbon");
	}

	[AvaloniaFact]
	public void Simplified_layout_has_no_large_groups_and_the_layout_items_need_can_change_layout_mode()
	{
		var (window, _, ribbon) = ShowRibbon();
		ribbon.SetLayoutModeCommand.Execute(RibbonLayoutMode.Simplified);
		Settle(window);
		// In simplified mode neither Clipboard nor Font stays at the large size.
		Assert.All(new[] { "Clipboard", "Font" }.Select(k => Group(ribbon, k)), g => Assert.NotEqual(VariantSize.Large, g.VariantSize));
		// Buttons inside the groups carry the simplified layout pseudo-class as well.
		Assert.Contains(":layout-mode-simplified", Part<BarButton>(Group(ribbon, "Clipboard")).Classes);

		// With CanChangeLayoutMode false, the options menu no longer offers a switch back to
		// classic.
		ribbon.CanChangeLayoutMode = false;
		var options = Part<RibbonOptionsButton>(ribbon);
		window.Click(options);
		Assert.DoesNotContain(options.Items.OfType<BarMenuItem>(), m => m.Key == "SetClassicLayoutMode");
	}

	[AvaloniaFact]
	public void Context_menu_offers_a_plain_button_to_the_toolbar_and_a_gallery_item_its_gallery()
	{
		var (window, _, ribbon) = ShowRibbon();
		// Right-clicks the center of the target, captures the menu passed to MenuOpening, hides
		// it, and returns the label of its add-to-toolbar item.
		string? AddText(Control target)
		{
			MenuFlyout? menu = null;
			ribbon.MenuOpening += (_, e) => menu = (MenuFlyout?)e.Menu;
			var point = Center(target, window);
			window.MouseDown(point, MouseButton.Right);
			window.MouseUp(point, MouseButton.Right);
			Settle(window);
			menu!.Hide();
			return menu.Items.OfType<BarMenuItem>().Single(m => m.Key == "AddToQuickAccessToolBar").Label;
		}

		// Each key is looked up as the first control carrying that bar key, and all three get the
		// plain button wording.
		foreach (var key in new[] { "Paste", "Cut", "Bold" })
			Assert.Equal("Add to Quick Access Toolbar", AddText(ribbon.GetVisualDescendants().OfType<Control>().First(c => BarControlService.GetKey(c) == key)));
		// A gallery item gets wording that adds its whole gallery.
		Assert.Equal("Add Gallery to Quick Access Toolbar", AddText(Part<BarGalleryItem>(Part<RibbonGallery>(ribbon, "StylesGallery"))));
	}

	[AvaloniaFact]
	public void Contextual_group_name_shows_once_over_its_own_tab_only()
	{
		var (window, view, ribbon) = ShowRibbon();
		window.Click(Header(ribbon, "Insert"));
		window.Click(view.PictureButton);
		Settle(window);
		var format = Header(ribbon, "Format");
		// Only text blocks with the group name that are effectively visible and have a non-zero
		// width count as shown.
		var names = ribbon.GetVisualDescendants().OfType<TextBlock>().Where(t => t.Text == "Picture Tools" && t.IsEffectivelyVisible && t.Bounds.Width > 0).ToList();
		var name = Assert.Single(names);
		// The single name sits inside the Format header.
		Assert.Same(format, name.FindAncestorOfType<RibbonTabHeader>());
		// The view's PictureTools element takes no height in the layout.
		Assert.Equal(0, view.PictureTools.Bounds.Height);
	}

	[AvaloniaFact]
	public void Styles_gallery_shows_at_most_its_max_columns_and_gives_up_one_at_a_time_before_its_group_collapses()
	{
		var (window, _, ribbon) = ShowRibbon();
		var gallery = Part<RibbonGallery>(ribbon, "StylesGallery");
		var panel = Part<RibbonGalleryPanel>(gallery);
		var styles = Group(ribbon, "Styles");
		var columns = new System.Collections.Generic.List<int>();
		// Shrinks from 1000 in steps of 10 and ends only once Styles reports Collapsed, recording
		// each new column count seen before that.
		for (var width = 1000; styles.VariantSize != VariantSize.Collapsed; width -= 10)
		{
			window.Width = width;
			Settle(window);
			if (styles.VariantSize != VariantSize.Collapsed && !columns.Contains(panel.ArrangedColumnCount))
				columns.Add(panel.ArrangedColumnCount);
		}
		// The gallery shows four columns at most, then gives them up one at a time down to two
		// before the group collapses.
		Assert.Equal(new[] { 4, 3, 2 }, columns);

		// With the large minimum above the maximum, the maximum still holds
		window.Width = 1000;
		// A large minimum of 5, above the maximum of 4, still yields four columns.
		gallery.MinLargeColumnCount = 5;
		Settle(window);
		Assert.Equal(VariantSize.Large, styles.VariantSize);
		Assert.Equal(4, panel.ArrangedColumnCount);
	}

	[AvaloniaFact]
	public void A_very_narrow_window_hides_the_whole_ribbon_and_widening_brings_it_back()
	{
		var (window, _, ribbon) = ShowRibbon();
		var home = Header(ribbon, "Home");
		var clipboard = Group(ribbon, "Clipboard");
		// At 240 wide the whole ribbon collapses to zero height and its headers and groups are
		// hidden.
		window.Width = 240;
		Settle(window);
		Assert.True(ribbon.IsCollapsed);
		Assert.False(home.IsEffectivelyVisible);
		Assert.False(clipboard.IsEffectivelyVisible);
		Assert.Equal(0, ribbon.Bounds.Height);
		// The title row stays whole, though the QAT host in it hides with the ribbon
		var titleBar = Part<QuaneniaSoftware.UI.Avalonia.Controls.WindowTitleBar>(window, "PART_TitleBar");
		// The title bar still starts at the window's left edge.
		Assert.Equal(0, titleBar.TranslatePoint(default, window)!.Value.X);

		// Widening to 900 brings the ribbon back with the same header and group instances visible.
		window.Width = 900;
		Settle(window);
		Assert.False(ribbon.IsCollapsed);
		Assert.True(home.IsEffectivelyVisible);
		Assert.True(clipboard.IsEffectivelyVisible);
	}
}
