using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Mvvm;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace Example;

/// <summary>
/// The example's ribbon: Home and Insert tabs, a Review tab built from view models, a contextual Format tab, a gallery, a tab-row command and a footer.
/// </summary>
public partial class ExampleRibbon : UserControl
{
	public ExampleRibbon()
	{
		this.RunCommand = new DelegateCommand<object?>(p => this.Ribbon.FooterContent = $"Ran: {p}");
		this.InitializeComponent();
		this.AddReviewTab();
	}

	// A Review tab built from view models: the ribbon's template selector picks BarsMvvmResources' templates for them
	private void AddReviewTab()
	{
		var colors = new BarGalleryViewModel { Items = { "Red", "Green", "Blue" } };
		var track = new BarSplitToggleButtonViewModel { Label = "Track changes", Items = { colors } };
		track.PropertyChanged += (_, _) => this.Ribbon.FooterContent = $"Track changes: {(track.IsChecked ? "on" : "off")}";
		colors.PropertyChanged += (_, _) => this.Ribbon.FooterContent = $"Markup color: {colors.SelectedItem}";
		this.Ribbon.ItemContainerTemplateSelector = new ViewModelTemplateSelector();
		this.Ribbon.Items.Add(new RibbonTabViewModel { Label = "Review", Items = { new RibbonGroup { Key = "Tracking", Label = "Tracking", ItemsSource = new object[] { track } } } });
	}

	/// <summary>Shows which command ran in the ribbon's footer.</summary>
	public ICommand RunCommand { get; }

	// The Picture toggle shows the picture tools
	private void OnPictureClick(object? sender, RoutedEventArgs e)
		=> this.PictureTools.IsVisible = this.PictureButton.IsChecked;

	// Shows a footer with a button that clears it
	private void OnFooterClick(object? sender, RoutedEventArgs e)
		=> this.Ribbon.FooterContent = new StackPanel
		{
			Orientation = Avalonia.Layout.Orientation.Horizontal,
			Spacing = 8,
			Children =
			{
				new TextBlock { Text = "This document is read-only.", VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center },
				new Button { Content = "Dismiss", Command = this.Ribbon.ClearFooterCommand },
			},
		};
}
