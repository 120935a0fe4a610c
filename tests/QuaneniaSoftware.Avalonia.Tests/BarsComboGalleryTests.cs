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
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Xunit;

namespace QuaneniaSoftware.Avalonia.Tests;

public class BarsComboGalleryTests
{
	// Shows the example's combo box and gallery demo in a window
	private static (Window Window, ComboGalleryDemo Demo) ShowDemo()
	{
		var demo = new ComboGalleryDemo();
		var window = new Window { Width = 900, Height = 600, Content = demo }.ShowAndLayout();
		return (window, demo);
	}

	private static T Part<T>(Visual parent, string name) where T : Visual
		=> parent.GetVisualDescendants().OfType<T>().First(c => c.Name == name);

	// The gallery items shown in the open popup of a combo box
	private static BarGalleryItem[] ComboItems(BarComboBox combo)
	{
		Dispatcher.UIThread.RunJobs();
		var button = Part<BarComboBoxDropDownButton>(combo, "PART_DropDownButton");
		return button.FirstGallery!.GetVisualDescendants().OfType<BarGalleryItem>().ToArray();
	}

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
		Assert.Single(items.Select(i => i.Bounds.X).Distinct());

		window.Click(items[1]);
		Assert.Equal("Calibri", combo.Text);
		Assert.Equal("Calibri", ((ComboGalleryDemo.FontItem)combo.SelectedItem!).Name);
		Assert.Equal("Ran: FontItem { Name = Calibri }", Status(demo));
		Assert.False(combo.IsPopupOpen);
		Assert.Equal("Calibri", Part<TextBlock>(combo, "PART_Text").Text);
	}
}
