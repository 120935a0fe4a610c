/*
 * Drives the example main window's info bar headlessly: the close button raises Closing then
 * Closed and hides the bar, a cancelling Closing handler keeps IsOpen true, and a narrow window
 * wraps the message under the title. Each test builds its own window, so no state carries between
 * them.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Example;
using QuaneniaSoftware.UI.Avalonia.Controls;
using Xunit;

namespace QuaneniaSoftware.Avalonia.Tests;

public class InfoBarTests
{
	[AvaloniaFact]
	public void Close_button_closes_the_example_info_bar_and_raises_closing_then_closed()
	{
		var window = new MainWindow().ShowAndLayout();
		var infoBar = window.InfoBar;
		// Events are logged as strings, with the close reason folded into the Closing entry, so
		// one assertion checks both order and reason.
		var events = new System.Collections.Generic.List<string>();
		infoBar.Closing += (_, e) => events.Add("Closing:" + e.Reason);
		infoBar.Closed += (_, _) => events.Add("Closed");

		Assert.Contains(":warning", infoBar.Classes);
		var icon = infoBar.GetVisualDescendants().OfType<ContentPresenter>().Single(p => p.Name == "PART_IconPresenter");
		Assert.NotNull(icon.Content);
		var texts = infoBar.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
		Assert.Contains("Unsaved changes", texts);

		var close = infoBar.GetVisualDescendants().OfType<Button>().Single(b => b.Name == "PART_CloseButton");
		window.Click(close);

		Assert.False(infoBar.IsOpen);
		Assert.Equal(new[] { "Closing:CloseButton", "Closed" }, events);
		Assert.False(close.IsEffectivelyVisible);
	}

	[AvaloniaFact]
	public void Canceled_closing_keeps_the_info_bar_open()
	{
		var window = new MainWindow().ShowAndLayout();
		var closed = false;
		window.InfoBar.Closing += (_, e) => e.Cancel = true;
		window.InfoBar.Closed += (_, _) => closed = true;

		// Setting IsOpen in code still raises Closing; the handler's cancel leaves IsOpen true and
		// Closed is never raised.
		window.InfoBar.IsOpen = false;

		Assert.True(window.InfoBar.IsOpen);
		Assert.False(closed);
	}

	[AvaloniaFact]
	public void Narrow_info_bar_wraps_into_two_rows()
	{
		var window = new MainWindow().ShowAndLayout();
		Assert.False(window.InfoBar.IsWrapped);

		window.Width = 260;
		// Running the queued UI jobs lets the width change reach layout before IsWrapped is read.
		Dispatcher.UIThread.RunJobs();

		Assert.True(window.InfoBar.IsWrapped);
		Assert.Contains(":wrapped", window.InfoBar.Classes);
		var title = window.InfoBar.GetVisualDescendants().OfType<TextBlock>().Single(t => t.Name == "PART_TitleElement");
		var message = window.InfoBar.GetVisualDescendants().OfType<TextBlock>().Single(t => t.Name == "PART_MessageElement");
		// The one-pixel slack allows for rounding when the message starts right at the title's
		// bottom edge.
		Assert.True(message.Bounds.Top > title.Bounds.Bottom - 1);
	}
}
