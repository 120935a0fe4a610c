/*
 * Builds bare ribbons and controls in code, without the example, to check the rules behind
 * serialization, minimizing, key tip texts, recent document grouping and screen tip text.
 * ShowRibbon makes a one-tab ribbon with a single Save button and an empty quick access toolbar,
 * shown in its own window. The serializer test calls it twice, so the saved layout is read back
 * onto a separate ribbon instance.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Data;
using Xunit;

namespace QuaneniaSoftware.Avalonia.Tests;

public class RibbonRulesTests
{
	private static (Ribbon Ribbon, BarButton Save) ShowRibbon()
	{
		var save = new BarButton { Key = "Save", Label = "Save" };
		var ribbon = new Ribbon
		{
			Items = { new RibbonTabItem { Label = "Home", Items = { new RibbonGroup { Label = "File", Items = { save } } } } },
		};
		new Window { Width = 800, Height = 600, Content = ribbon }.ShowAndLayout();
		return (ribbon, save);
	}

	[AvaloniaFact]
	public void Serializer_restores_layout_mode_minimized_state_and_quick_access_toolbar()
	{
		var (ribbon, save) = ShowRibbon();
		ribbon.LayoutMode = RibbonLayoutMode.Simplified;
		ribbon.IsMinimized = true;
		ribbon.AllowLabelsOnQuickAccessToolBar = true;
		ribbon.QuickAccessToolBarLocation = RibbonQuickAccessToolBarLocation.Below;
		ribbon.AddToQuickAccessToolBar(save);
		Assert.True(ribbon.IsMinimized);
		// Adding Save gives exactly one toolbar item, since this ribbon starts with an empty
		// toolbar.
		Assert.Single(ribbon.QuickAccessToolBar.Items);

		var xml = new RibbonSerializer().Serialize(ribbon);

		var (restored, _) = ShowRibbon();
		// Called without options; the assertions below show it restores layout mode, minimized
		// state, labels, location, mode and toolbar items.
		new RibbonSerializer().Deserialize(restored, xml);
		Dispatcher.UIThread.RunJobs();

		Assert.Equal(RibbonLayoutMode.Simplified, restored.LayoutMode);
		Assert.True(restored.IsMinimized);
		Assert.True(restored.AllowLabelsOnQuickAccessToolBar);
		Assert.Equal(RibbonQuickAccessToolBarLocation.Below, restored.QuickAccessToolBarLocation);
		Assert.Equal(RibbonQuickAccessToolBarMode.Visible, restored.QuickAccessToolBarMode);
		Assert.Equal("Save", BarControlService.GetKey((AvaloniaObject)restored.QuickAccessToolBar.Items.Single()!));
	}

	[AvaloniaFact]
	public void Minimizing_moves_the_tab_content_into_the_tab_row_popup_and_hides_the_toolbar_separator()
	{
		var (ribbon, _) = ShowRibbon();
		// Until the ribbon is minimized, the tab content lives in PART_PrimaryContentHost.
		var host = ribbon.GetTemplateChildren().OfType<Decorator>().Single(x => x.Name == "PART_PrimaryContentHost");
		var tabRow = ribbon.GetTemplateChildren().OfType<RibbonTabHeaderItemsControl>().Single();
		var content = host.Child;
		var raised = 0;
		ribbon.IsMinimizedChanged += (_, _) => raised++;
		ribbon.QuickAccessToolBarLocation = RibbonQuickAccessToolBarLocation.Below;
		Assert.True(ribbon.IsQuickAccessToolBarSeparatorVisible);

		// Minimizing moves the same content object into the tab row's popup, empties the host and
		// hides the separator shown for a toolbar placed below.
		ribbon.SetIsMinimizedCommand.Execute(true);
		Assert.Null(host.Child);
		Assert.False(ribbon.IsQuickAccessToolBarSeparatorVisible);
		Assert.Same(content, tabRow.MinimizedPopupContent);
		Assert.Contains(":minimized", ribbon.Classes);

		// Toggling back returns the content to the host. IsMinimizedChanged fires once per change,
		// which makes two in all.
		ribbon.ToggleMinimizeCommand!.Execute(null);
		Assert.Same(content, host.Child);
		Assert.Null(tabRow.MinimizedPopupContent);
		Assert.Equal(2, raised);
	}

	[AvaloniaFact]
	public void Key_tip_text_comes_from_the_label_unless_set_and_must_be_up_to_three_letters_or_digits()
	{
		var paste = new BarButton { Label = "Paste" };
		var plain = new Button();
		BarControlService.SetLabel(plain, "Paste");

		// Without KeyTipText, a BarButton takes its label's first letter. A plain Button with a
		// label gets an empty text.
		Assert.Equal("P", KeyTipService.GetKeyTipText(paste));
		Assert.Equal(string.Empty, KeyTipService.GetKeyTipText(plain));

		paste.KeyTipText = "V";
		Assert.Equal("V", KeyTipService.GetKeyTipText(paste));
		// Both four characters and a character that is not a letter or digit throw
		// ArgumentException.
		Assert.Throws<ArgumentException>(() => paste.KeyTipText = "ABCD");
		Assert.Throws<ArgumentException>(() => paste.KeyTipText = "P-");
	}

	[AvaloniaFact]
	public void Recent_documents_are_grouped_pinned_today_yesterday_older_and_sorted_newest_first()
	{
		// Every time is an offset from today's midnight, so the grouping does not depend on when
		// the test runs.
		var today = DateTime.Now.Date;
		RecentDocumentItem Doc(string name, DateTime opened, bool pinned = false)
			=> new() { DocumentName = name, LastOpenedDateTime = opened, IsPinned = pinned };
		var control = new RecentDocumentControl
		{
			ItemsSource = new[]
			{
				Doc("old", today.AddDays(-5)),
				Doc("morning", today.AddMinutes(1)),
				Doc("pinned", today.AddDays(-10), pinned: true),
				Doc("yesterday", today.AddDays(-1)),
				Doc("noon", today.AddHours(12)),
			},
		};
		new Window { Content = control }.ShowAndLayout();

		var groups = control.Items.Cast<CollectionViewGroup>().ToList();
		// Pinned comes first whatever its age, then Today, Yesterday and Older. Within Today, noon
		// sorts before a minute past midnight.
		Assert.Equal(new object[] { "Pinned", "Today", "Yesterday", "Older" }, groups.Select(g => g.Name!));
		Assert.Equal(new[] { "noon", "morning" }, groups[1].Items.Cast<RecentDocumentItem>().Select(d => d.DocumentName));

		// The pin sorts first; the limit keeps the newest
		control.MaxDocumentCount = 2;
		// With a limit of 2 the pinned document stays ahead, and noon is the newest of the rest.
		Assert.Equal(new[] { "pinned", "noon" }, control.Items.Cast<CollectionViewGroup>().SelectMany(g => g.Items).Cast<RecentDocumentItem>().Select(d => d.DocumentName));

		// A document's name follows its location unless it was given one
		var document = new RecentDocumentItem { Location = new Uri("file:///home/user/Notes.txt") };
		document.Location = new Uri("file:///home/user/Plan.docx");
		// The name follows the last segment of the new location.
		Assert.Equal("Plan.docx", document.DocumentName);
	}

	[AvaloniaFact]
	public void Screen_tip_shows_the_label_with_the_input_gesture_and_keeps_explicit_content_below_it()
	{
		var save = new BarButton { Label = "Save...", KeyTipText = "S" };
		BarControlService.SetInputGesture(save, new KeyGesture(Key.S, KeyModifiers.Control));
		var provider = new ScreenTipProvider();

		// Without content, the label without its trailing dots plus the gesture becomes the
		// content and the header stays empty. When content is given, that text moves to the
		// header.
		var tip = provider.CreateScreenTipUsingContent(save, null)!;
		Assert.Null(tip.Header);
		Assert.Equal("Save (Ctrl+S)", tip.Content);

		tip = provider.CreateScreenTipUsingContent(save, "Saves the document.")!;
		Assert.Equal("Save (Ctrl+S)", tip.Header);
		Assert.Equal("Saves the document.", tip.Content);

		// A button with no label and whitespace content yields no tip.
		Assert.Null(provider.CreateScreenTipUsingContent(new BarButton(), " "));
	}
}
