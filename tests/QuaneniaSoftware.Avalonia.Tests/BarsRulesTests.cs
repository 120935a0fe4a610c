/*
 * Checks the bar rules that need little or no UI: label and key tip generation, named colour
 * shades, variant sizing of a container's items, cloning of controls, replaceable strings and
 * input gesture text. Variant sizing runs on small test doubles whose items report a width from
 * their current size only, so each result can be traced as a sum. Tests that change process-wide
 * state, the current culture or a custom string, restore it in a finally block so other tests see
 * the defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;

namespace QuaneniaSoftware.Avalonia.Tests;

public class BarsRulesTests
{
	/// <summary>
	/// An empty subclass that gives the tests an instance of CloneServiceBase with no overrides.
	/// </summary>
	private sealed class TestCloneService : CloneServiceBase { }

	// A toolbar-like container whose items are 60/40/20/0 wide when large/medium/small/collapsed
	private sealed class Container(params Item[] items) : IVariantSizeItemContainer
	{
		public IEnumerable<IVariantSizeItem> Items => items;
		public IEnumerable<IVariant>? Variants { get; set; }
		public bool HasOverflowedItems { get; set; }
		public Orientation Orientation => Orientation.Horizontal;
		/// <summary>
		/// Returns the available size unchanged; the sizing itself is done by
		/// VariantSizeItemContainerHelper.
		/// </summary>
		public Size ApplyVariantSizing(Size availableSize) => availableSize;
	}

	private sealed class Item(string key) : IVariantSizeItem
	{
		public string? Key => key;
		public VariantSize VariantSize { get; set; }
		public int VariantStepIndex { get; set; }
		public int GetVariantStepCount(VariantSize variantSize) => 1;
		public bool IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize) => true;
		/// <summary>
		/// Width is the size's numeric value times 20 and height a fixed 30; the helper sees only
		/// these measurements.
		/// </summary>
		public Size MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize) => new((int)this.VariantSize * 20, 30);
	}

	private static void WithCulture(string name, Action action)
	{
		// The culture is saved and restored in finally so a failing assertion does not leave the
		// thread in another culture.
		var previous = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo(name);
		try { action(); }
		finally { CultureInfo.CurrentCulture = previous; }
	}

	[Fact]
	public void Label_generator_makes_a_label_from_an_item_key()
	{
		var generator = new LabelGenerator();

		// Words split at case changes with a run of capitals kept together, underscores become
		// spaces with capitalised words, all-caps becomes title case, text with spaces is kept as
		// is, and blank input gives null.
		Assert.Equal("Save As", generator.FromKey("SaveAs"));
		Assert.Equal("HTML Export", generator.FromKey("HTMLExport"));
		Assert.Equal("Insert Table", generator.FromKey("insert_table"));
		Assert.Equal("New", generator.FromKey("NEW"));
		Assert.Equal("Save as…", generator.FromKey("Save as…"));
		Assert.Null(generator.FromKey(" "));
	}

	[Fact]
	public void Key_tip_generator_takes_a_leading_number_or_the_first_letter_of_a_word()
	{
		var generator = new KeyTipTextGenerator();

		// A leading number is taken whole; otherwise the letter of the first capitalised word, so
		// "go to Page" gives P. Ctrl+B gives B while F5 gives none.
		Assert.Equal("10", generator.FromLabel("10 Percent"));
		Assert.Equal("S", generator.FromLabel("Save As"));
		Assert.Equal("P", generator.FromLabel("go to Page"));
		Assert.Equal("B", generator.FromKeyGesture(KeyGesture.Parse("Ctrl+B")));
		Assert.Null(generator.FromKeyGesture(KeyGesture.Parse("F5")));
		Assert.Null(generator.FromLabel(""));
	}

	[AvaloniaFact]
	public void Colour_shades_of_a_dark_colour_are_three_lighter_and_two_darker_named_shades()
	{
		WithCulture("en-US", () =>
		{
			// The culture is fixed to en-US so the percent names read exactly as written.
			var shades = ColorShadeGenerator.Generate(Colors.Blue, "Blue");

			Assert.Equal(new[] { "Blue, Lighter 80%", "Blue, Lighter 60%", "Blue, Lighter 40%", "Blue, Darker 25%", "Blue, Darker 50%" },
				shades.Select(s => s.Name));
			// The first lighter shade keeps blue at 255 and raises red and green to 204, 80% of
			// 255. The last darker shade has a lightness of 0.25, checked to two decimals.
			Assert.Equal(Color.FromRgb(204, 204, 255), shades[0].Color);
			Assert.Equal(0.25, new HslColor(shades[4].Color).L, 2);

			// White can only get darker
			Assert.Equal("White, Darker 5%", ColorShadeGenerator.Generate(Colors.White, "White")[0].Name);
		});
	}

	[AvaloniaFact]
	public void Variant_sizing_steps_the_last_items_down_until_the_items_fit()
	{
		var items = new[] { new Item("a"), new Item("b"), new Item("c") };
		var helper = new VariantSizeItemContainerHelper(new Container(items));

		// Each large item is 60 wide, 180 in all, against 100 available; the expected Medium,
		// Medium, Small sums to 40 + 40 + 20 = 100, which fits exactly.
		var size = helper.ApplyVariantSizing(new Size(100, 50));

		Assert.Equal(new[] { VariantSize.Medium, VariantSize.Medium, VariantSize.Small }, items.Select(i => i.VariantSize));
		Assert.Equal(100, size.Width);

		// Room again: the items grow back to large
		Assert.Equal(180, helper.ApplyVariantSizing(new Size(500, 50)).Width);
		Assert.All(items, i => Assert.Equal(VariantSize.Large, i.VariantSize));
	}

	[AvaloniaFact]
	public void Declared_size_variants_apply_first_then_items_collapse()
	{
		var items = new[] { new Item("a"), new Item("b"), new Item("c") };
		// The declared variant makes item a small before anything else is resized.
		var container = new Container(items) { Variants = new IVariant[] { new SizeVariant("a", VariantSize.Small) } };

		new VariantSizeItemContainerHelper(container).ApplyVariantSizing(new Size(100, 50));

		// The result sums to 20 + 60 + 0 = 80, within the 100 available.
		Assert.Equal(new[] { VariantSize.Small, VariantSize.Large, VariantSize.Collapsed }, items.Select(i => i.VariantSize));
	}

	[AvaloniaFact]
	public void Clone_service_copies_the_local_values_and_maps_content_to_a_menu_item_header()
	{
		ICommand command = new DelegateCommand<object>(_ => { });
		var button = new Button { Content = "Save", Command = command, IsEnabled = false };
		var service = new TestCloneService();

		// The clone is a new Button with the same local values; its Width is still NaN, the unset
		// default.
		var clone = Assert.IsType<Button>(service.CreateClone(button));
		Assert.NotSame(button, clone);
		Assert.Equal("Save", clone.Content);
		Assert.Same(command, clone.Command);
		Assert.False(clone.IsEnabled);
		Assert.True(double.IsNaN(clone.Width));

		// Cloning into a MenuItem moves the button's content to Header and keeps the same command
		// instance.
		var menuItem = service.CreateClone<MenuItem>(button)!;
		Assert.Equal("Save", menuItem.Header);
		Assert.Same(command, menuItem.Command);
	}

	[Fact]
	public void Custom_strings_win_over_the_english_defaults_until_removed()
	{
		var name = SRName.UIStandaloneToolBarOverflowButtonText;
		// SR.GetString returns the English default while no custom string is set.
		Assert.Equal("More Options", SR.GetString(name));

		// Custom strings are shared state, so the finally block removes this one again for other
		// tests.
		SR.SetCustomString(name, "Mehr");
		try
		{
			Assert.True(SR.ContainsCustomString(name));
			Assert.Equal("Mehr", SR.GetString(name));
		}
		finally
		{
			SR.RemoveCustomString(name);
		}

		Assert.Equal("More Options", SR.GetString(name));
		// Format strings take arguments: the header format turns "Font" into "Font:".
		Assert.Equal("Font:", SR.GetString(SRName.UIExternalHeaderFormatText, "Font"));
	}

	[AvaloniaFact]
	public void Input_gesture_text_comes_from_an_attached_gesture_first_then_the_source_itself()
	{
		var provider = new InputGestureDisplayStringProvider();
		var menuItem = new MenuItem { InputGesture = new KeyGesture(Key.O, KeyModifiers.Control) };

		// Falls back to the menu item's own InputGesture while nothing is attached.
		Assert.Equal("Ctrl+O", provider.GetDisplayString(menuItem));
		// A gesture attached through BarControlService takes priority over the item's own.
		BarControlService.SetInputGesture(menuItem, new KeyGesture(Key.F4, KeyModifiers.Alt));
		Assert.Equal("Alt+F4", provider.GetDisplayString(menuItem));
		// A KeyBinding gives its Gesture, and a control with no gesture at all gives null.
		Assert.Equal("Ctrl+Shift+N", provider.GetDisplayString(new KeyBinding { Gesture = new KeyGesture(Key.N, KeyModifiers.Control | KeyModifiers.Shift) }));
		Assert.Null(provider.GetDisplayString(new Button()));
	}
}
