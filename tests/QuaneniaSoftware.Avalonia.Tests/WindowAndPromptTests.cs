/*
 * Headless tests drive the example's main window with simulated mouse and key input. They check
 * the window control, message boxes, dialog and overlay prompts, exception prompts and automation
 * peers, then test prompt rules directly. Most tests start from ShowDemo, and dialog tests add a
 * DesktopLifetime so owned windows can open. Show returns a task that is never awaited: the test
 * finds the prompt, clicks or presses keys, and reads the result through Wait, which pumps the
 * dispatcher until the task ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Example;
using QuaneniaSoftware.Properties.Shared;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Xunit;
using static QuaneniaSoftware.Avalonia.Tests.TestHelpers;

namespace QuaneniaSoftware.Avalonia.Tests;

public class WindowAndPromptTests
{
	#region Helpers

	/// <summary>
	/// Shows the example's main window with its "Windows and prompts" document activated.
	/// </summary>
	private static (MainWindow Window, PromptsDemo Demo) ShowDemo()
	{
		// Activating the prompts document and running the queued jobs builds its visual tree
		// before the search; Single throws unless exactly one PromptsDemo exists.
		var window = new MainWindow().ShowAndLayout();
		window.PromptsWindow.Activate();
		Dispatcher.UIThread.RunJobs();
		return (window, window.GetVisualDescendants().OfType<PromptsDemo>().Single());
	}

	/// <summary>
	/// Makes the application a classic desktop one while a test runs, as dialogs and native floating windows need it (the headless
	/// application has no lifetime, and its setter is closed once it runs).
	/// </summary>
	internal sealed class DesktopLifetime : IDisposable
	{
		/// <summary>
		/// The private field is written directly because the public setter refuses changes once the
		/// application runs.
		/// </summary>
		private static readonly FieldInfo Field = typeof(Application).GetField("_applicationLifetime", BindingFlags.Instance | BindingFlags.NonPublic)!;
		/// <summary>
		/// One lifetime instance is shared by every test; OnExplicitShutdown keeps the application
		/// running when a dialog closes.
		/// </summary>
		private static readonly ClassicDesktopStyleApplicationLifetime Lifetime = new() { ShutdownMode = ShutdownMode.OnExplicitShutdown };
		/// <summary>
		/// Field initializers run before the constructor body, so this captures the earlier
		/// lifetime before the constructor replaces it.
		/// </summary>
		private readonly object? previous = Field.GetValue(Application.Current);

		public DesktopLifetime() => Field.SetValue(Application.Current, Lifetime);

		/// <summary>
		/// Tests hold this with "using var", so the earlier lifetime comes back at the end of the
		/// test even when an assertion throws.
		/// </summary>
		public void Dispose() => Field.SetValue(Application.Current, this.previous);
	}

	/// <summary>
	/// The move through the midpoint carries the left-button modifier so handlers see a pressed
	/// drag. For example, from (10, 10) to (60, 40) passes (35, 25).
	/// </summary>
	private static void Drag(Window window, Point from, Point to)
	{
		window.MouseDown(from, MouseButton.Left);
		window.MouseMove(new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2), RawInputModifiers.LeftMouseButton);
		window.MouseMove(to, RawInputModifiers.LeftMouseButton);
		window.MouseUp(to, MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
	}

	/// <summary>
	/// Sends a key down and up with no physical key and no key symbol, then runs the jobs it
	/// queued.
	/// </summary>
	private static void Key(TopLevel topLevel, Key key, RawInputModifiers modifiers = RawInputModifiers.None)
	{
		topLevel.KeyPress(key, modifiers, PhysicalKey.None, null);
		Dispatcher.UIThread.RunJobs();
	}

	/// <summary>
	/// Runs the dispatcher until the task ends (the overlay polls its result on the thread pool).
	/// </summary>
	private static T Wait<T>(Task<T> task)
	{
		// Polls for up to 5000 ms, sleeping 10 ms per pass so thread-pool work can finish. Once
		// the assertion passes, task.Result returns without blocking.
		var watch = Stopwatch.StartNew();
		while (!task.IsCompleted && (watch.ElapsedMilliseconds < 5000))
		{
			Dispatcher.UIThread.RunJobs();
			Thread.Sleep(10);
		}
		Assert.True(task.IsCompleted, "The prompt did not return.");
		return task.Result;
	}

	/// <summary>
	/// Only buttons inside the prompt's button items control count, which leaves out title-bar and
	/// copy buttons. Single requires exactly one button per result.
	/// </summary>
	private static Button ButtonOf(Visual root, MessageBoxResult result)
		=> root.GetVisualDescendants().OfType<Button>().Single(b => b.FindAncestorOfType<UserPromptButtonItemsControl>() is not null && UserPromptControl.GetButtonResult(b) == result);

	/// <summary>
	/// Returns the first control with the automation id and throws when there is none.
	/// </summary>
	private static Control ByAutomationId(Visual root, string id)
		=> root.GetVisualDescendants().OfType<Control>().First(c => AutomationProperties.GetAutomationId(c) == id);

	/// <summary>
	/// Running jobs first lets the dialog opened by Show join the owner's owned windows; Single
	/// fails if none or several are open.
	/// </summary>
	private static UserPromptWindow Dialog(Window owner)
	{
		Dispatcher.UIThread.RunJobs();
		return owner.OwnedWindows.OfType<UserPromptWindow>().Single();
	}

	private static string? ClipboardText(TopLevel topLevel)
	{
		// The text is read through Wait, so the dispatcher keeps running while the clipboard task
		// completes.
		var task = topLevel.Clipboard!.GetTextAsync();
		return Wait(task);
	}

	#endregion

	#region Jobs

	[AvaloniaFact]
	public void Window_control_moves_by_its_title_bar_resizes_by_its_edge_and_its_buttons_change_its_state()
	{
		var (window, demo) = ShowDemo();
		var tool = demo.ToolWindow;
		var titleBar = tool.GetVisualDescendants().OfType<ChromedTitleBar>().Single(t => t.Name == "PART_TitleBar");
		var (left, top, width, height) = (tool.Left, tool.Top, tool.Bounds.Width, tool.Bounds.Height);

		// The grab point is 30 px into the title bar at half its height, in window coordinates,
		// away from the caption buttons.
		var from = titleBar.TranslatePoint(new Point(30, titleBar.Bounds.Height / 2), window)!.Value;
		Drag(window, from, from + new Point(50, 30));
		// A title-bar drag moves the control by exactly the pointer offset: 50 right and 30 down.
		Assert.Equal((left + 50, top + 30), (tool.Left, tool.Top));

		// Two pixels inside the bottom-right corner lands on the resize border, so this drag
		// resizes instead of moving.
		var corner = tool.TranslatePoint(new Point(tool.Bounds.Width - 2, tool.Bounds.Height - 2), window)!.Value;
		Drag(window, corner, corner + new Point(40, 20));
		Assert.Equal((width + 40, height + 20), (tool.Bounds.Width, tool.Bounds.Height));
		// A bottom-right resize grows the size and leaves the top-left position where the earlier
		// move put it.
		Assert.Equal((left + 50, top + 30), (tool.Left, tool.Top));

		// Looked up again on each call, since which caption buttons are visible depends on the
		// window state.
		Button Part(string name) => titleBar.GetVisualDescendants().OfType<Button>().Single(b => b.Name == name);
		window.Click(Part("PART_MaximizeButton"));
		Assert.Equal(WindowState.Maximized, tool.WindowState);
		Assert.Contains(":maximized", tool.Classes);
		// When maximized, the control fills the canvas that hosts it.
		Assert.Equal(demo.WindowCanvas.Bounds.Size, tool.Bounds.Size);
		Assert.False(Part("PART_MaximizeButton").IsVisible);

		window.Click(Part("PART_RestoreButton"));
		Assert.Equal(WindowState.Normal, tool.WindowState);
		// Restore brings back the bounds from before maximizing, that is, the moved position and
		// the resized size.
		Assert.Equal(new Rect(left + 50, top + 30, width + 40, height + 20), tool.Bounds);

		window.Click(Part("PART_MinimizeButton"));
		Assert.Equal(WindowState.Minimized, tool.WindowState);
		// The TemplatedParent filter picks the tool's own content presenter and skips presenters
		// nested inside its content.
		Assert.False(tool.GetVisualDescendants().OfType<Control>().Single(c => c.Name == "PART_ContentPresenter" && c.TemplatedParent == tool).IsVisible);
	}

	[AvaloniaFact]
	public void Window_control_close_button_closes_unless_closing_is_canceled()
	{
		var (window, demo) = ShowDemo();
		var tool = demo.ToolWindow;
		var close = tool.GetVisualDescendants().OfType<Button>().Single(b => b.Name == "PART_CloseButton");
		var cancel = true;
		// The handler reads cancel each time Closing is raised, so flipping the variable changes
		// the outcome without subscribing again.
		tool.Closing += (_, e) => e.Cancel = cancel;

		window.Click(close);
		Assert.True(tool.IsVisible);

		cancel = false;
		window.Click(close);
		Assert.False(tool.IsVisible);
	}

	[AvaloniaFact]
	public void Window_control_is_active_while_focus_is_inside_and_raises_the_title_bar_menu_event_on_right_click()
	{
		var (window, demo) = ShowDemo();
		var tool = demo.ToolWindow;
		var textBox = tool.GetVisualDescendants().OfType<TextBox>().Single();

		// Focus inside the control makes it active; moving focus out below clears the class.
		window.Click(textBox);
		Assert.True(tool.IsActive);
		Assert.Contains(":active", tool.Classes);

		demo.ShowWindowButton.Focus();
		Dispatcher.UIThread.RunJobs();
		Assert.DoesNotContain(":active", tool.Classes);

		MenuEventArgs? menuEvent = null;
		tool.TitleBarMenuOpening += (_, e) => menuEvent = e;
		var titleBar = tool.GetVisualDescendants().OfType<ChromedTitleBar>().Single();
		var point = titleBar.TranslatePoint(new Point(30, titleBar.Bounds.Height / 2), window)!.Value;
		// A right button down and up on the title bar raises the menu event that the following
		// assertions check by identity and source.
		window.MouseDown(point, MouseButton.Right);
		window.MouseUp(point, MouseButton.Right);
		Dispatcher.UIThread.RunJobs();

		Assert.NotNull(menuEvent);
		Assert.Same(WindowControl.TitleBarMenuOpeningEvent, menuEvent!.RoutedEvent);
		Assert.Same(tool, menuEvent.Source);
	}

	[AvaloniaFact]
	public void Message_box_shows_a_modal_dialog_and_returns_the_clicked_button()
	{
		var (window, _) = ShowDemo();
		using var desktop = new DesktopLifetime();

		// The returned task is kept, not awaited, so the test can work the modal dialog while it
		// is open.
		var task = MessageBox.Show(window, "Do you want to save?", "Example", MessageBoxButtons.YesNo, MessageBoxImage.Question);
		var dialog = Dialog(window);
		var prompt = dialog.GetVisualDescendants().OfType<UserPromptControl>().Single();

		Assert.Equal("Example", dialog.Title);
		Assert.Contains(":question", prompt.Classes);
		// The status image is a content presenter whose content must be an image while the
		// question icon shows.
		var statusImage = (ContentPresenter)ByAutomationId(prompt, "StatusImage");
		Assert.True(statusImage.IsEffectivelyVisible);
		Assert.IsAssignableFrom<global::Avalonia.Media.IImage>(statusImage.Content);
		Assert.Contains("Do you want to save?", prompt.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text));
		var yes = ButtonOf(prompt, MessageBoxResult.Yes);
		var no = ButtonOf(prompt, MessageBoxResult.No);
		Assert.Equal(SR.GetString(SRName.UIStandardButtonTextYes), yes.GetVisualDescendants().OfType<AccessText>().Single().Text);
		Assert.Equal(SR.GetString(SRName.UIStandardButtonTextNo), no.GetVisualDescendants().OfType<AccessText>().Single().Text);
		Assert.NotNull(dialog.GetVisualDescendants().OfType<WindowTitleBar>().SingleOrDefault());

		// Clicks use the dialog's own coordinates, since it is a separate top level.
		dialog.Click(no);

		Assert.Equal(MessageBoxResult.No, Wait(task));
		// Answering closes the dialog and removes it from the owner's owned windows.
		Assert.Empty(window.OwnedWindows);
	}

	[AvaloniaFact]
	public void Dialog_prompt_shows_every_part_runs_its_callbacks_and_returns_the_result()
	{
		var (window, demo) = ShowDemo();
		using var desktop = new DesktopLifetime();
		var calls = new List<string>();
		// The first OnResponding call cancels and clears this flag, so only the second click on
		// Save is accepted.
		var cancelFirst = true;

		var task = demo.ConfigurePrompt(UserPromptDisplayMode.Dialog)
			.AfterBuild(_ => calls.Add("AfterBuild"))
			.BeforeShow(_ => calls.Add("BeforeShow"))
			.OnResponding((_, e) => { calls.Add("OnResponding:" + e.Response); e.Cancel = cancelFirst; cancelFirst = false; })
			.AfterShow((_, result) => calls.Add("AfterShow:" + result))
			.Show();
		var dialog = Dialog(window);
		var prompt = dialog.GetVisualDescendants().OfType<UserPromptControl>().Single();

		var texts = prompt.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text).ToList();
		Assert.Contains("Save changes to the document?", texts);
		Assert.Contains("Your changes are lost if you close without saving.", texts);
		Assert.Contains("Saved versions stay in the history.", texts);
		Assert.Contains("Show details", texts);
		// Expanded information stays hidden until the toggle is clicked below.
		Assert.DoesNotContain("The document has 3 unsaved changes.", texts);
		Assert.True(ByAutomationId(prompt, "FooterCheckBox").IsEffectivelyVisible);
		// Underscores mark access keys in the button texts and are removed before the labels are
		// compared.
		Assert.Equal(new[] { "Save", "Don't save", "Cancel" },
			prompt.GetVisualDescendants().OfType<UserPromptButtonItemsControl>().Single().GetVisualDescendants().OfType<AccessText>().Select(t => t.Text!.Replace("_", "")));

		dialog.Click(ByAutomationId(prompt, "FooterCheckBox"));
		dialog.Click(ByAutomationId(prompt, "ExpandedInformationToggle"));
		Assert.True(prompt.IsChecked);
		Assert.True(prompt.IsExpanded);
		Assert.Contains("The document has 3 unsaved changes.", prompt.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text));

		var save = ButtonOf(prompt, MessageBoxResult.Yes);
		dialog.Click(save);
		// The first Save click was canceled in OnResponding, so the prompt stays open.
		Assert.False(task.IsCompleted);
		dialog.Click(save);

		Assert.Equal(MessageBoxResult.Yes, Wait(task));
		// Each callback runs once, except OnResponding, which runs for each click. AfterShow runs
		// once with the accepted result.
		Assert.Equal(new[] { "AfterBuild", "BeforeShow", "OnResponding:Yes", "OnResponding:Yes", "AfterShow:Yes" }, calls);
	}

	[AvaloniaFact]
	public void Overlay_prompt_covers_the_owner_blocks_the_content_under_it_and_goes_away_with_the_response()
	{
		var (window, demo) = ShowDemo();
		var clicked = false;
		demo.ShowWindowButton.Click += (_, _) => clicked = true;
		var buttonCenter = Center(demo.ShowWindowButton, window);

		// No desktop lifetime is needed: overlay mode places the prompt inside the owner window.
		var task = demo.ConfigurePrompt(UserPromptDisplayMode.Overlay).Show();
		Dispatcher.UIThread.RunJobs();
		Assert.True(WindowOverlayManager.TryFind(window, out var manager));
		var host = Assert.IsType<UserPromptOverlayHost>(manager!.Overlays.Single());
		// The host covers the whole client area, and the prompt's window control sits centred
		// within 4 px.
		Assert.Equal(window.ClientSize, host.Bounds.Size);
		var windowControl = host.GetVisualDescendants().OfType<WindowControl>().Single();
		var center = Center(windowControl, window);
		Assert.InRange(center.X, window.ClientSize.Width / 2 - 4, window.ClientSize.Width / 2 + 4);
		Assert.InRange(center.Y, window.ClientSize.Height / 2 - 4, window.ClientSize.Height / 2 + 4);
		Assert.Same(host.UserPromptControl, windowControl.Content);

		// Raw input at the covered button's centre must not reach it, because the overlay host is
		// on top.
		window.MouseDown(buttonCenter, MouseButton.Left);
		window.MouseUp(buttonCenter, MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		Assert.False(clicked);

		window.Click(ButtonOf(host, MessageBoxResult.No));

		Assert.Equal(MessageBoxResult.No, Wait(task));
		Assert.Empty(manager.Overlays);
		// After the response the overlay is removed and its host is detached from any visual root.
		Assert.Null(host.GetVisualRoot());
	}

	[AvaloniaFact]
	public void Exception_prompt_shows_the_stack_trace_in_its_details_and_copies_it()
	{
		var (window, _) = ShowDemo();
		Exception error;
		// Throwing and catching gives the exception a stack trace that names this test method,
		// which the details text must include.
		try { throw new InvalidOperationException("The file could not be saved."); }
		catch (Exception ex) { error = ex; }

		// Without a display mode or a desktop lifetime, the prompt shows inside the owner window,
		// so it is found in the window's visual tree.
		var task = UserPromptBuilder.Configure().WithOwner(window).ForException(error).Show();
		Dispatcher.UIThread.RunJobs();
		var prompt = window.GetVisualDescendants().OfType<UserPromptControl>().Single();
		Assert.Contains(":error", prompt.Classes);
		Assert.Contains("The file could not be saved.", prompt.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text));

		window.Click(ByAutomationId(prompt, "ExpandedInformationToggle"));
		var details = prompt.GetVisualDescendants().OfType<TextBox>().Single();
		Assert.True(details.IsEffectivelyVisible);
		Assert.Equal(error.ToString(), details.Text);
		Assert.Contains(nameof(Exception_prompt_shows_the_stack_trace_in_its_details_and_copies_it), details.Text);

		window.Click(prompt.GetVisualDescendants().OfType<CopyButton>().Single());
		Assert.Equal(error.ToString(), ClipboardText(window));

		window.Click(ButtonOf(prompt, MessageBoxResult.OK));
		Assert.Equal(MessageBoxResult.OK, Wait(task));
	}

	[AvaloniaFact]
	public void Exception_prompt_copy_button_is_a_link_and_shows_a_check_mark_and_copied_for_a_moment_then_its_text_again()
	{
		var (window, _) = ShowDemo();
		var task = UserPromptBuilder.Configure().WithOwner(window).ForException(new InvalidOperationException("Error")).Show();
		Dispatcher.UIThread.RunJobs();
		var prompt = window.GetVisualDescendants().OfType<UserPromptControl>().Single();
		window.Click(ByAutomationId(prompt, "ExpandedInformationToggle"));
		var copy = prompt.GetVisualDescendants().OfType<CopyButton>().Single();
		// Lists the visible text blocks inside the copy button: one label before copying, another
		// while the copied state lasts.
		string?[] Shown() => copy.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text).ToArray();
		Assert.Equal(new[] { "Copy" }, Shown());
		// A transparent background and the accent foreground make the button look like a link.
		Assert.Equal(Colors.Transparent, Assert.IsAssignableFrom<ISolidColorBrush>(Part<Border>(copy).Background).Color);
		Assert.Same(window.FindResource("SystemControlForegroundAccentBrush"), copy.Foreground);

		window.Click(copy);
		Assert.Contains(":copied", copy.Classes);
		Assert.Equal(new[] { "Copied" }, Shown());
		Assert.True(copy.GetVisualDescendants().OfType<global::Avalonia.Controls.Shapes.Path>().Single().IsEffectivelyVisible);

		// A one-shot 2500 ms timer ends a pushed dispatcher frame, so the dispatcher runs that
		// long and the copied state must reset within it.
		var frame = new DispatcherFrame();
		DispatcherTimer.RunOnce(() => frame.Continue = false, TimeSpan.FromMilliseconds(2500));
		Dispatcher.UIThread.PushFrame(frame);
		Assert.DoesNotContain(":copied", copy.Classes);
		Assert.Equal(new[] { "Copy" }, Shown());

		window.Click(ButtonOf(prompt, MessageBoxResult.OK));
		Assert.Equal(MessageBoxResult.OK, Wait(task));
	}

	[AvaloniaFact]
	public void Prompt_keys_copy_its_text_run_help_and_close_with_the_close_result_and_the_default_button_has_focus()
	{
		var (window, _) = ShowDemo();
		using var desktop = new DesktopLifetime();
		var helped = 0;

		var task = UserPromptBuilder.Configure().WithOwner(window).WithDisplayMode(UserPromptDisplayMode.Dialog)
			.WithTitle("Example").WithContent("Delete the file?").WithStandardButtons(MessageBoxButtons.OKCancel)
			.WithDefaultResult(MessageBoxResult.Cancel).WithHelpCommand(() => helped++).Show();
		var dialog = Dialog(window);
		var prompt = dialog.GetVisualDescendants().OfType<UserPromptControl>().Single();

		// The default result, Cancel, gets focus when the dialog opens.
		Assert.Same(ButtonOf(prompt, MessageBoxResult.Cancel), dialog.FocusManager!.GetFocusedElement());

		Key(dialog, global::Avalonia.Input.Key.C, RawInputModifiers.Control);
		var text = ClipboardText(dialog)!;
		Assert.Contains("Example", text);
		Assert.Contains("Delete the file?", text);
		// Ctrl+C copies the title, content and button labels; the labels are joined by three
		// spaces.
		Assert.Contains("OK   Cancel", text);

		Key(dialog, global::Avalonia.Input.Key.F1);
		Assert.Equal(1, helped);

		// Escape closes the prompt, and the task completes with Cancel.
		Key(dialog, global::Avalonia.Input.Key.Escape);
		Assert.Equal(MessageBoxResult.Cancel, Wait(task));
	}

	[AvaloniaFact]
	public void Window_control_prompt_controls_and_button_items_return_their_automation_peers()
	{
		var (window, demo) = ShowDemo();
		using var desktop = new DesktopLifetime();
		var task = MessageBox.Show(window, "Text", "Example", MessageBoxButtons.OK);
		var dialog = Dialog(window);
		var prompt = dialog.GetVisualDescendants().OfType<UserPromptControl>().Single();

		// Peers are created on demand for the tool window, the prompt, the dialog and the button
		// items control; each must have its specific peer type.
		var windowPeer = Assert.IsType<WindowControlAutomationPeer>(ControlAutomationPeer.CreatePeerForElement(demo.ToolWindow));
		Assert.Equal("Tool window", windowPeer.GetName());
		Assert.Equal(AutomationControlType.Window, windowPeer.GetAutomationControlType());
		Assert.IsType<UserPromptControlAutomationPeer>(ControlAutomationPeer.CreatePeerForElement(prompt));
		Assert.IsType<UserPromptWindowAutomationPeer>(ControlAutomationPeer.CreatePeerForElement(dialog));
		Assert.IsType<UserPromptButtonItemsControlAutomationPeer>(ControlAutomationPeer.CreatePeerForElement(prompt.GetVisualDescendants().OfType<UserPromptButtonItemsControl>().Single()));

		dialog.Click(ButtonOf(prompt, MessageBoxResult.OK));
		Assert.Equal(MessageBoxResult.OK, Wait(task));
	}

	#endregion

	#region Rules

	/// <summary>
	/// YesNo has no close result, so closing without a button press is not allowed; the other sets
	/// close with Cancel, Ignore or OK.
	/// </summary>
	[AvaloniaTheory]
	[InlineData(MessageBoxButtons.YesNoCancel, new[] { MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel }, MessageBoxResult.Cancel)]
	[InlineData(MessageBoxButtons.AbortRetryIgnore, new[] { MessageBoxResult.Abort, MessageBoxResult.Retry, MessageBoxResult.Ignore }, MessageBoxResult.Ignore)]
	[InlineData(MessageBoxButtons.OK, new[] { MessageBoxResult.OK }, MessageBoxResult.OK)]
	[InlineData(MessageBoxButtons.YesNo, new[] { MessageBoxResult.Yes, MessageBoxResult.No }, null)]
	public void Standard_buttons_give_their_results_in_order_and_the_close_result(MessageBoxButtons buttons, MessageBoxResult[] results, MessageBoxResult? closeResult)
	{
		// The prompt needs no window: setting StandardButtons fills ButtonItems at once with
		// buttons tagged by result.
		var prompt = new UserPromptControl { StandardButtons = buttons };

		Assert.Equal(results, buttons.ToResults());
		Assert.Equal(results, prompt.ButtonItems!.Cast<Button>().Select(UserPromptControl.GetButtonResult));
		Assert.Equal(closeResult, prompt.CloseResult);
		// Closing is allowed exactly when a close result exists.
		Assert.Equal(closeResult is not null, prompt.IsCloseAllowed);
	}

	[AvaloniaFact]
	public void Prompt_text_for_the_clipboard_lists_title_header_content_buttons_check_box_footer_and_details()
	{
		var window = new Window().ShowAndLayout();
		var prompt = new UserPromptControl
		{
			Header = "Header", Content = "Content", StandardButtons = MessageBoxButtons.YesNo,
			CheckBoxContent = new AccessText { Text = "_Always" }, IsChecked = true, Footer = "Footer", ExpandedInformationContent = "Details",
		};
		window.Content = prompt;
		Dispatcher.UIThread.RunJobs();

		prompt.CopyToClipboard("Title");

		// Each section is preceded by a 27-dash line. Buttons are joined by three spaces, and the
		// checked box shows as "[X]" with its access underscore removed. The empty last item adds
		// a final newline.
		var line = new string('-', 27);
		var expected = string.Join(Environment.NewLine, line, "Title", line, "Header", line, "Content", line, "Yes   No", line, "[X]  Always", line, "Footer", line, "Details", "");
		Assert.Equal(expected, ClipboardText(window));
	}

	[AvaloniaFact]
	public void Window_control_resize_hit_test_finds_edges_and_corners_only_while_normal_and_resizable()
	{
		var (_, demo) = ShowDemo();
		var tool = demo.ToolWindow;
		// Hit tests use the control's own coordinates, so (0, 0) is its top-left corner.
		var (w, h) = (tool.Bounds.Width, tool.Bounds.Height);

		Assert.Equal(ResizeOperation.TopLeft, tool.HitTestResizeOperation(new Point(1, 1)));
		Assert.Equal(ResizeOperation.Top, tool.HitTestResizeOperation(new Point(w / 2, 1)));
		// Corner zones reach past the very corner: (w - 1, 6) still counts as top right, and (8, h
		// - 1) as bottom left.
		Assert.Equal(ResizeOperation.TopRight, tool.HitTestResizeOperation(new Point(w - 1, 6)));
		Assert.Equal(ResizeOperation.Left, tool.HitTestResizeOperation(new Point(2, h / 2)));
		Assert.Equal(ResizeOperation.Right, tool.HitTestResizeOperation(new Point(w - 2, h / 2)));
		Assert.Equal(ResizeOperation.BottomLeft, tool.HitTestResizeOperation(new Point(8, h - 1)));
		Assert.Equal(ResizeOperation.Bottom, tool.HitTestResizeOperation(new Point(w / 2, h - 1)));
		Assert.Equal(ResizeOperation.BottomRight, tool.HitTestResizeOperation(new Point(w - 1, h - 1)));
		Assert.Equal(ResizeOperation.None, tool.HitTestResizeOperation(new Point(w / 2, h / 2)));
		// A point outside the bounds hits nothing.
		Assert.Equal(ResizeOperation.None, tool.HitTestResizeOperation(new Point(w + 1, h / 2)));

		tool.WindowState = WindowState.Maximized;
		// A maximized or non-resizable control reports no resize zone, even at a corner.
		Assert.Equal(ResizeOperation.None, tool.HitTestResizeOperation(new Point(1, 1)));
		tool.WindowState = WindowState.Normal;
		tool.CanResize = false;
		Assert.Equal(ResizeOperation.None, tool.HitTestResizeOperation(new Point(1, 1)));
	}

	[AvaloniaFact]
	public void Window_control_resized_from_the_left_keeps_its_right_edge_and_its_minimum_width()
	{
		var (window, demo) = ShowDemo();
		var tool = demo.ToolWindow;
		var right = tool.Left + tool.Bounds.Width;

		var edge = tool.TranslatePoint(new Point(2, tool.Bounds.Height / 2), window)!.Value;
		// Dragging the left edge right by the full width would leave no width. The control stops
		// at MinWidth and moves its left edge so the right edge stays put.
		Drag(window, edge, edge + new Point(tool.Bounds.Width, 0));

		Assert.Equal(tool.MinWidth, tool.Bounds.Width);
		Assert.Equal(right, tool.Left + tool.Bounds.Width);
	}

	#endregion
}
