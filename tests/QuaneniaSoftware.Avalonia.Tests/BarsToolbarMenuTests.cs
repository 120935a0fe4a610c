using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Example;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using Xunit;

namespace QuaneniaSoftware.Avalonia.Tests;

public class BarsToolbarMenuTests
{
	// Shows the example's toolbar and menu demo in a window
	private static (Window Window, ToolbarMenusDemo Demo) ShowDemo(double width = 900)
	{
		var demo = new ToolbarMenusDemo();
		var window = new Window { Width = width, Height = 500, Content = demo }.ShowAndLayout();
		return (window, demo);
	}

	private static T Part<T>(Visual parent, string name) where T : Visual
		=> parent.GetVisualDescendants().OfType<T>().First(c => c.Name == name);

	[AvaloniaFact]
	public void Toolbar_button_click_runs_its_command_and_toggle_keeps_its_state()
	{
		var (window, demo) = ShowDemo();
		var save = demo.FindControl<BarButton>("SaveButton")!;
		var bold = demo.FindControl<BarToggleButton>("BoldButton")!;
		var @new = demo.FindControl<BarButton>("NewButton")!;

		Assert.Contains(":image-only", @new.Classes);
		Assert.Contains(":variant-medium", save.Classes);
		Assert.Contains(":label-only", save.Classes);
		Assert.True(Part<TextBlock>(save, "PART_Label").IsEffectivelyVisible);
		Assert.False(Part<TextBlock>(@new, "PART_Label").IsEffectivelyVisible);

		window.Click(save);
		Assert.Equal("Ran: Save", demo.FindControl<TextBlock>("Status")!.Text);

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
		Assert.False(overflowButton.IsHitTestVisible);

		window.Width = 250;
		Dispatcher.UIThread.RunJobs();

		Assert.True(toolBar.IsOverflowed);
		Assert.True(overflowButton.IsHitTestVisible);
		var highlight = demo.FindControl<BarSplitToggleButton>("HighlightButton")!;
		Assert.IsType<StandaloneToolBarOverflowPanel>(highlight.GetVisualParent());

		window.Click(overflowButton);
		Assert.True(highlight.IsEffectivelyVisible);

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

		window.Click(share);
		Assert.True(share.IsOpen);
		Assert.Contains(":flyout-open", share.Classes);
		var item = share.Items.OfType<BarMenuItem>().Single(i => i.Label == "Copy link");
		window.Click(item);
		Assert.Equal("Ran: Copy link", demo.FindControl<TextBlock>("Status")!.Text);
		Assert.False(share.IsOpen);
	}
}
