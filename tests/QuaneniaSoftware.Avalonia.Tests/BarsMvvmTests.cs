/*
 * Checks that a Ribbon built from bar view models shows matching bar controls and keeps them in
 * step with those view models both ways. The controls are built through ViewModelTemplateSelector
 * and the templates in BarsMvvmResources. Property changes on the view models reach the controls,
 * while a user's toggle and gallery choice flow back into the view models. The templates are also
 * checked on their own. Items that already are controls, or that have no view model template, keep
 * their own containers.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Example;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Mvvm;
using QuaneniaSoftware.UI.Avalonia.Themes.Bars.Mvvm;
using Xunit;
using static QuaneniaSoftware.Avalonia.Tests.TestHelpers;

namespace QuaneniaSoftware.Avalonia.Tests;

/// <summary>
/// A ribbon built from bar view models through the app's <c>BarsMvvmResources</c> and the example's template selector.
/// </summary>
public class BarsMvvmTests
{
	[AvaloniaFact]
	public void Ribbon_bound_to_view_models_shows_their_bar_controls_and_follows_their_changes()
	{
		// The gallery view model sits inside the split toggle button's view model, which a
		// RibbonGroup control lists through ItemsSource, so view models and controls are mixed at
		// several levels.
		var gallery = new BarGalleryViewModel { Items = { "Red", "Green", "Blue" } };
		var track = new BarSplitToggleButtonViewModel { Label = "Track", Items = { gallery } };
		var review = new RibbonTabViewModel { Label = "Review", Items = { new RibbonGroup { Label = "Tracking", ItemsSource = new object[] { track } } } };
		var tabRow = new RibbonTabRowToolBarViewModel { Items = { new BarButton { Key = "Share", Label = "Share" } } };
		var qat = new RibbonQuickAccessToolBarViewModel { Items = { new BarButton { Key = "Save", Label = "Save" } }, CommonItems = { new BarButton { Key = "Undo", Label = "Undo" } } };
		var ribbon = new Ribbon
		{
			ItemContainerTemplateSelector = new ViewModelTemplateSelector(),
			ItemsSource = new[] { review },
			TabRowToolBarContent = tabRow,
			QuickAccessToolBarContent = qat,
		};
		var window = new Window { Width = 900, Height = 500, Content = ribbon }.ShowAndLayout();
		Settle(window);

		var tab = ribbon.GetVisualDescendants().OfType<RibbonTabItem>().Single();
		Assert.Equal("Review", tab.Label);
		var header = ribbon.GetVisualDescendants().OfType<RibbonTabHeader>().Single();
		Assert.Equal("Review", BarControlService.GetLabel(header));
		var button = tab.GetVisualDescendants().OfType<BarSplitToggleButton>().Single();
		Assert.Equal("Track", button.Label);
		Assert.True(button.IsEffectivelyVisible);
		var toolBar = Assert.IsType<RibbonTabRowToolBar>(ribbon.TabRowToolBar);
		Assert.True(toolBar.IsEffectivelyVisible);
		Assert.Single(toolBar.GetVisualDescendants().OfType<BarButton>(), b => b.Label == "Share");
		var quick = ribbon.QuickAccessToolBar;
		// The quick access toolbar keeps its own control and takes the view model as DataContext,
		// sharing the very same CommonItems collection.
		Assert.Same(qat, quick.DataContext);
		Assert.Same(qat.CommonItems, quick.CommonItems);
		Assert.True(quick.IsCustomizeButtonVisible);
		Assert.Equal("Save", BarControlService.GetKey((AvaloniaObject)quick.Items.Single()!));

		// Changing view model properties after layout updates the controls bound to them.
		review.Label = "Changes";
		track.Label = "Track changes";
		tabRow.IsVisible = false;
		qat.IsCustomizeButtonVisible = false;
		Settle(window);
		Assert.Equal("Changes", BarControlService.GetLabel(header));
		Assert.Equal("Track changes", button.Label);
		Assert.False(toolBar.IsVisible);
		Assert.False(quick.IsCustomizeButtonVisible);

		// A user's toggle and gallery choice go back to the view models
		window.Click(Part<Border>(button, "PART_Main"));
		Assert.True(track.IsChecked);
		window.Click(Part<Border>(button, "PART_PopupToggle"));
		Assert.True(button.IsOpen);
		// The gallery lives in the button's popup, whose content is hosted in its own visual root,
		// so it is found through the logical tree; its DataContext is the gallery view model
		// itself.
		var menuGallery = button.GetLogicalDescendants().OfType<BarMenuGallery>().Single();
		Assert.Same(gallery, menuGallery.DataContext);
		var items = menuGallery.GetVisualDescendants().OfType<BarGalleryItem>().ToArray();
		Assert.Equal(new[] { "Red", "Green", "Blue" }, items.Select(i => i.Content));
		// Clicking Green writes the choice back to the view model's SelectedItem.
		window.Click(items[1]);
		Assert.Equal("Green", gallery.SelectedItem);
	}

	[AvaloniaFact]
	public void Each_template_builds_a_new_control_whose_tag_and_visibility_follow_its_view_model()
	{
		// The template is looked up in the resources by the view model's type.
		var template = Assert.IsAssignableFrom<IDataTemplate>(new BarsMvvmResources().Resources[typeof(RibbonTabRowToolBarViewModel)]);
		var viewModel = new RibbonTabRowToolBarViewModel { Tag = "first" };
		Assert.True(template.Match(viewModel));
		var toolBar = Assert.IsType<RibbonTabRowToolBar>(template.Build(viewModel));
		// Each Build call returns a new control, so one template can serve several view models.
		Assert.NotSame(toolBar, template.Build(viewModel));

		// Tag and IsVisible follow the view model through DataContext, and changes show at once,
		// with no window or layout.
		toolBar.DataContext = viewModel;
		Assert.Equal("first", toolBar.Tag);
		viewModel.Tag = "second";
		viewModel.IsVisible = false;
		Assert.Equal("second", toolBar.Tag);
		Assert.False(toolBar.IsVisible);
	}

	[AvaloniaFact]
	public void Items_without_a_view_model_template_keep_their_own_containers()
	{
		var ribbon = new Ribbon
		{
			ItemContainerTemplateSelector = new ViewModelTemplateSelector(),
			ItemsSource = new object[] { new RibbonTabItem { Label = "Home" }, new RibbonTabViewModel { Label = "Review" }, "Plain" },
		};
		var window = new Window { Width = 900, Height = 500, Content = ribbon }.ShowAndLayout();
		Settle(window);

		var tabs = ribbon.GetVisualDescendants().OfType<RibbonTabHeader>().Select(h => BarControlService.GetLabel(h)).ToArray();
		// The RibbonTabItem is its own container and the view model gets its template's tab, while
		// the plain string still gets a header but no label.
		Assert.Equal(new[] { "Home", "Review", null }, tabs);
	}
}
