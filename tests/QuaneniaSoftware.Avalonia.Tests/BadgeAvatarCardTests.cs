/*
 * Headless UI tests for badges, numeric badges, avatars, avatar groups and cards, partly through
 * the example's badges and cards demo and partly on controls built in the test. A badge is not a
 * child of its control: BadgeService places it in an adorner in the window's adorner layer.
 * OffsetOnControl therefore checks that the adorner covers the control and returns the badge's
 * place inside it. Adorners are placed only on a render tick, so each test calls Layout after a
 * change to size, alignment, content or visibility and before asserting.
 */
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Headless;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Example;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Images;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;

namespace QuaneniaSoftware.Avalonia.Tests;

public class BadgeAvatarCardTests
{
	private static BadgesAndCardsDemo ShowDemo(out Window window)
	{
		var demo = new BadgesAndCardsDemo();
		// Layout runs after ShowAndLayout so the badges' adorners are also placed.
		window = new Window { Width = 800, Height = 600, Content = demo }.ShowAndLayout();
		Layout();
		return demo;
	}

	private static Window Show(Control content)
	{
		var window = new Window { Width = 600, Height = 400, Content = content }.ShowAndLayout();
		Layout();
		return window;
	}

	/// <summary>
	/// Single throws unless exactly one descendant of type T has the name, so a missing or doubled
	/// template part fails the test.
	/// </summary>
	private static T Part<T>(Visual root, string name) where T : Visual
		=> root.GetVisualDescendants().OfType<T>().Single(c => (c as StyledElement)?.Name == name);

	// The badge's place on its control: the adorner layer lays the badge's canvas over the control (the compositor moves it there)
	private static Point OffsetOnControl(Badge badge, Visual control)
	{
		// The badge's visual parent is its adorner; the asserts tie it to the control and check it
		// is the control's size, so the badge's position is its offset on the control.
		var adorner = (Control)badge.GetVisualParent()!;
		Assert.Same(control, AdornerLayer.GetAdornedElement(adorner));
		Assert.Equal(control.Bounds.Size, adorner.Bounds.Size);
		return badge.Bounds.Position;
	}

	// Runs the layout and a render tick, which places the adorners
	private static void Layout()
	{
		for (var i = 0; i < 2; i++)
		{
			Dispatcher.UIThread.RunJobs();
			AvaloniaHeadlessPlatform.ForceRenderTimerTick();
		}
		// A last round of jobs after the loop runs any work queued by the final render tick.
		Dispatcher.UIThread.RunJobs();
	}

	[AvaloniaFact]
	public void Badge_set_by_the_service_shows_a_dot_at_the_chosen_corner_follows_the_control_and_hides_when_inactive()
	{
		var demo = ShowDemo(out var window);
		var badge = demo.UpdatesBadge;
		var button = demo.UpdatesButton;

		// A dot at the left interior corner, 4 px in (BadgeService offsets), in the adorner layer
		Assert.Contains(":dot", badge.Classes);
		Assert.Equal(new Size(8, 8), badge.Bounds.Size);
		Assert.NotNull(badge.FindAncestorOfType<AdornerLayer>());
		Assert.Equal(new Point(4, 4), OffsetOnControl(badge, button));

		// It follows the chosen corner and the control's size
		BadgeService.SetHorizontalAlignment(button, AdornmentHorizontalAlignment.RightInterior);
		Layout();
		// The demo's offset of 4 is added to the aligned place: RightInterior gives width − 8 + 4,
		// and after the resize 150 − 8 + 4 = 146, so the place follows the control's new size.
		Assert.Equal(new Point(button.Bounds.Width - 8 + 4, 4), OffsetOnControl(badge, button));
		button.Width = 150;
		Layout();
		Assert.Equal(new Point(150 - 8 + 4, 4), OffsetOnControl(badge, button));

		// The "Show dot" check box sets IsActive: off hides the dot, on shows it again
		window.Click(demo.ShowDotCheckBox);
		Assert.False(badge.IsActive);
		Assert.Contains(":hide", badge.Classes);
		Assert.False(badge.IsVisible);
		window.Click(demo.ShowDotCheckBox);
		Assert.Contains(":show", badge.Classes);
		Assert.True(badge.IsEffectivelyVisible);
	}

	[AvaloniaFact]
	public void Numeric_badge_shows_the_overflow_text_and_hides_at_zero_unless_active_when_zero()
	{
		var demo = ShowDemo(out var window);
		var badge = demo.InboxBadge;

		// With the demo's count of 120, the content is the overflow text rather than the number,
		// and the numeric badge is at least as wide as it is high.
		Assert.Equal("99+", badge.Content);
		Assert.Contains("99+", badge.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text));
		Assert.DoesNotContain(":dot", badge.Classes);
		Assert.True(badge.Bounds.Width >= badge.Bounds.Height);
		Assert.True(badge.IsEffectivelyVisible);

		// Mark all read sets the count to 0, which makes the badge inactive and hidden until
		// IsActiveWhenZero lets it show "0".
		window.Click(demo.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, "Mark all read")));
		Assert.Equal(0, badge.Count);
		Assert.False(badge.IsActive);
		Assert.False(badge.IsVisible);

		badge.IsActiveWhenZero = true;
		Layout();
		Assert.True(badge.IsEffectivelyVisible);
		Assert.Equal("0", badge.Content);
	}

	[AvaloniaFact]
	public void Avatar_shows_fitted_initials_for_a_name_and_an_image_for_an_image()
	{
		var demo = ShowDemo(out _);

		var initials = demo.NameAvatar.GetVisualDescendants().OfType<AvatarTextPresenter>().Single();
		Assert.Equal("JD", initials.Text);
		Assert.Equal(demo.NameAvatar.Bounds.Height - 4, initials.Bounds.Height); // inside the 2 px ring
		Assert.Equal(FontWeight.SemiBold, initials.FontWeight);
		// A single word with surrounding spaces yields one initial.
		demo.NameAvatar.Content = "  madonna ";
		Layout();
		Assert.Equal("M", demo.NameAvatar.GetVisualDescendants().OfType<AvatarTextPresenter>().Single().Text);

		var image = demo.ImageAvatar.GetVisualDescendants().OfType<Image>().Single();
		Assert.IsType<FundamentalsLogo48>(image.Source);
		// An avatar whose content is an image shows that image and no initials presenter.
		Assert.Empty(demo.ImageAvatar.GetVisualDescendants().OfType<AvatarTextPresenter>());
	}

	[AvaloniaFact]
	public void Avatar_group_shows_overlapping_avatars_and_a_plus_button_whose_popup_holds_the_rest()
	{
		var demo = ShowDemo(out var window);
		var group = demo.Team;

		var panel = group.GetVisualDescendants().OfType<AvatarGroupPanel>().Single();
		var inline = panel.Children.OfType<Avatar>().ToList();
		Assert.Equal(new object[] { "Ann Lee", "Bo Chen", "Cy Diaz" }, inline.Select(a => a.Content));
		// Each avatar overlaps the one before by 20% of the item length (40)
		Assert.Equal(32, inline[1].Bounds.X - inline[0].Bounds.X, 3);
		Assert.Equal(new Size(40, 40), inline[0].Bounds.Size);

		// Three members show inline and three more are counted as overflow, so the button reads
		// +3.
		var button = Part<ToggleButton>(group, "PART_OverflowButton");
		Assert.True(group.IsOverflowed);
		Assert.Equal(3, group.OverflowedItemCount);
		Assert.Equal("+3", button.Content);
		Assert.True(button.IsEffectivelyVisible);

		window.Click(button);
		var popup = Part<Popup>(group, "PART_OverflowPopup");
		Assert.True(popup.IsOpen);
		// The popup's border holds the overflow panel, which lists the remaining members in order.
		var overflowPanel = Assert.IsType<AvatarGroupOverflowPanel>(((Border)popup.Child!).Child);
		Assert.Equal(new object[] { "Dee Eto", "Eli Fox", "Flo Gray" }, overflowPanel.Children.OfType<Avatar>().Select(a => a.Content));
		Assert.True(overflowPanel.Children[2].IsEffectivelyVisible);
	}

	[AvaloniaFact]
	public void Card_shows_its_parts_with_automatic_separators_and_raises_click_only_when_enabled()
	{
		var demo = ShowDemo(out var window);
		var card = demo.ProjectCard;

		// Only visible text blocks are gathered, so hidden template text cannot satisfy the
		// checks.
		var texts = card.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text).ToList();
		Assert.Contains("Project Aurora", texts);
		Assert.Contains("Updated 2 hours ago", texts);
		Assert.True(Part<Control>(card, "PART_CoverPresenter").IsEffectivelyVisible);
		Assert.True(Part<Control>(card, "PART_FooterPresenter").IsEffectivelyVisible);
		// The footer separator shows under a body and goes when the body goes
		Assert.Equal(1, Part<Border>(card, "PART_FooterArea").BorderThickness.Top);
		card.Content = null;
		Layout();
		Assert.Equal(0, Part<Border>(card, "PART_FooterArea").BorderThickness.Top);
		Assert.Equal(0, Part<Border>(demo.NoteCard, "PART_FooterArea").BorderThickness.Top);
		Assert.Contains("Header content", demo.NoteCard.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text));

		window.Click(card);
		// The demo counts card clicks in a text block, which reads one click after a single click.
		Assert.Equal("Clicked 1×", demo.ProjectCardClicks.Text);

		var noteClicks = 0;
		demo.NoteCard.Click += (_, _) => noteClicks++;
		window.Click(demo.NoteCard);
		// The note card raises no Click until IsClickEnabled is set.
		Assert.Equal(0, noteClicks);
		demo.NoteCard.IsClickEnabled = true;
		window.Click(demo.NoteCard);
		Assert.Equal(1, noteClicks);
	}

	[AvaloniaFact]
	public void Controls_return_their_automation_peers()
	{
		var demo = ShowDemo(out _);

		Assert.IsType<BadgeAutomationPeer>(ControlAutomationPeer.CreatePeerForElement(demo.UpdatesBadge));
		var numeric = Assert.IsType<NumericBadgeAutomationPeer>(ControlAutomationPeer.CreatePeerForElement(demo.InboxBadge));
		// The numeric peer reports the raw count of 120, not the overflow text the badge shows,
		// and is read-only.
		Assert.Equal("120", ((IValueProvider)numeric).Value);
		Assert.True(((IValueProvider)numeric).IsReadOnly);
		var avatar = Assert.IsType<AvatarAutomationPeer>(ControlAutomationPeer.CreatePeerForElement(demo.NameAvatar));
		Assert.Equal("avatar", avatar.GetLocalizedControlType());
		Assert.IsType<AvatarGroupAutomationPeer>(ControlAutomationPeer.CreatePeerForElement(demo.Team));
		var card = Assert.IsType<CardAutomationPeer>(ControlAutomationPeer.CreatePeerForElement(demo.ProjectCard));
		Assert.Equal(AutomationControlType.Group, card.GetAutomationControlType());
	}

	[AvaloniaFact]
	public void Badge_adorner_places_the_badge_by_alignment_and_offset_and_clips_only_a_badge_inside_the_control()
	{
		// A 100 by 40 target shifted 60 px right, with a 10 px dot, makes the expected offsets
		// easy to trace.
		var target = new Border { Width = 100, Height = 40, Margin = new Thickness(60, 0, 0, 0), HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Left, VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Top };
		var badge = new Badge { Kind = BadgeKind.Dot, DotLength = 10 };
		Show(target);
		BadgeService.SetBadge(target, badge);
		Layout();
		var adorner = badge.GetVisualParent()!;

		// Traced with the 10 px dot: CenterAroundLeft centres it on the left edge, 0 − 10 / 2 =
		// −5; RightInterior keeps it inside, 100 − 10 = 90; FlushBottomInterior gives 40 − 10 =
		// 30; FlushBottomExterior puts it just below, at 40.
		var cases = new (AdornmentHorizontalAlignment H, AdornmentVerticalAlignment V, Point Expected)[]
		{
			(AdornmentHorizontalAlignment.Right, AdornmentVerticalAlignment.Top, new Point(100, 0)),
			(AdornmentHorizontalAlignment.Left, AdornmentVerticalAlignment.FlushTopExterior, new Point(-10, -10)),
			(AdornmentHorizontalAlignment.CenterAroundLeft, AdornmentVerticalAlignment.CenterAroundTop, new Point(-5, -5)),
			(AdornmentHorizontalAlignment.Outer, AdornmentVerticalAlignment.Outer, new Point(40, 10)),
			(AdornmentHorizontalAlignment.CenterAroundInterior, AdornmentVerticalAlignment.CenterAroundInterior, new Point(45, 15)),
			(AdornmentHorizontalAlignment.Inner, AdornmentVerticalAlignment.Inner, new Point(50, 20)),
			(AdornmentHorizontalAlignment.RightInterior, AdornmentVerticalAlignment.FlushBottomInterior, new Point(90, 30)),
			(AdornmentHorizontalAlignment.CenterAroundExterior, AdornmentVerticalAlignment.CenterAroundExterior, new Point(95, 35)),
			(AdornmentHorizontalAlignment.LeftInterior, AdornmentVerticalAlignment.FlushBottomExterior, new Point(0, 40)),
		};
		foreach (var (h, v, expected) in cases)
		{
			BadgeService.SetHorizontalAlignment(target, h);
			BadgeService.SetVerticalAlignment(target, v);
			Layout();
			Assert.Equal(expected, OffsetOnControl(badge, target));
			// Clipping is on just when the badge's rectangle lies within the control's rectangle:
			// on for the interior cases, off for any reaching outside.
			var inside = new Rect(target.Bounds.Size).Contains(new Rect(expected, badge.Bounds.Size));
			Assert.Equal(inside, AdornerLayer.GetIsClipEnabled(adorner));
		}

		BadgeService.SetHorizontalOffset(target, 3);
		BadgeService.SetVerticalOffset(target, -2);
		Layout();
		// The offsets add to the last case's place (0, 40): 0 + 3 = 3 and 40 − 2 = 38.
		Assert.Equal(new Point(3, 38), OffsetOnControl(badge, target));
	}

	[AvaloniaFact]
	public void Badge_follows_the_visibility_of_its_control_and_is_removed_with_it()
	{
		var target = new Button { Content = "Target" };
		var badge = new Badge { Content = "New" };
		var host = new StackPanel { Children = { target } };
		Show(host);
		BadgeService.SetBadge(target, badge);
		Layout();
		Assert.DoesNotContain(":dot", badge.Classes);
		Assert.True(badge.IsEffectivelyVisible);

		// Hiding the target hides its badge, and showing it again shows the badge.
		target.IsVisible = false;
		Layout();
		Assert.False(badge.IsVisible);
		target.IsVisible = true;
		Layout();
		Assert.True(badge.IsVisible);

		badge.Kind = BadgeKind.Dot;
		// Changing Kind updates the :dot class at once, without a layout pass.
		Assert.Contains(":dot", badge.Classes);

		var layer = badge.FindAncestorOfType<AdornerLayer>()!;
		// Removing the target from its panel takes the badge out of the adorner layer and leaves
		// no badge adorner behind.
		host.Children.Remove(target);
		Layout();
		Assert.Null(badge.FindAncestorOfType<AdornerLayer>());
		Assert.DoesNotContain(layer.Children, c => c is BadgeAdorner);
	}

	[AvaloniaFact]
	public void Numeric_badge_coerces_its_content_and_activity_from_the_count()
	{
		var badge = new NumericBadge();
		// A new numeric badge starts at −1, and once shown it is inactive with empty content.
		Assert.Equal(-1, badge.Count);
		Show(new Button { [BadgeService.BadgeProperty] = badge });
		Assert.False(badge.IsActive);
		Assert.Equal(string.Empty, badge.Content);

		badge.Count = 120;
		badge.OverflowStringFormat = "{0}…";
		badge.OverflowCount = 50;
		Assert.True(badge.IsActive);
		// The count of 120 exceeds OverflowCount 50, so the format gives 50….
		Assert.Equal("50…", badge.Content);

		badge.OverflowCount = 0;
		// An OverflowCount of 0 shows the plain count instead.
		Assert.Equal("120", badge.Content);
		badge.IsActive = false;
		// Setting IsActive to false is coerced back to true while the count is positive.
		Assert.True(badge.IsActive);
	}

	[AvaloniaFact]
	public void Avatar_group_overflows_by_width_and_keeps_all_inline_when_it_cannot_overflow()
	{
		var group = new AvatarGroup { Width = 130, HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Left, ItemsSource = new[] { "A B", "C D", "E F", "G H", "I J" } };
		Show(group);
		var panel = group.GetVisualDescendants().OfType<AvatarGroupPanel>().Single();

		// 130 px hold two avatars (40 + 32) and the "+3" button, which overlaps the last one (32)
		Assert.True(group.IsOverflowed);
		Assert.Equal(2, panel.Children.Count);
		Assert.Equal(3, group.OverflowedItemCount);
		Assert.Equal("+3", Part<ToggleButton>(group, "PART_OverflowButton").Content);

		// With OverflowKind None all five avatars stay inline and the overflow button is hidden.
		group.OverflowKind = AvatarGroupOverflowKind.None;
		Layout();
		Assert.False(group.IsOverflowed);
		Assert.Equal(5, panel.Children.Count);
		Assert.False(Part<ToggleButton>(group, "PART_OverflowButton").IsVisible);
	}

	[AvaloniaFact]
	public void Card_with_a_command_is_clickable_and_runs_the_command()
	{
		var runs = 0;
		var card = new Card { Title = "Run", Command = new DelegateCommand<object?>(_ => runs++) };
		var window = Show(card);
		// Setting a command alone enables clicking; clearing it disables clicking, so the later
		// click runs nothing.
		Assert.True(card.IsClickEnabled);

		window.Click(card);
		Assert.Equal(1, runs);

		card.Command = null;
		Assert.False(card.IsClickEnabled);
		window.Click(card);
		Assert.Equal(1, runs);
	}
}
