using System;
using System.Linq;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Mvvm;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace Example;

/// <summary>
/// The example's ribbon: Home and Insert tabs, a Review tab built from view models, a contextual Format tab, a gallery, a tab-row command, a footer, a quick access toolbar and a backstage (recent documents, task tabs, layout saving).
/// </summary>
public partial class ExampleRibbon : UserControl
{
	public ExampleRibbon()
	{
		this.RunCommand = new DelegateCommand<object?>(p => this.Ribbon.FooterContent = $"Ran: {p}");
		this.InitializeComponent();
		this.AddReviewTab();
		// The title bar's toolbar and the backstage are not in this view's logical tree, so their commands come from here
		this.Qat.DataContext = this;
		foreach (var item in this.Qat.CommonItems!.OfType<Control>())
			item.DataContext = this;
		this.RecentDocuments.OpenCommand = new DelegateCommand<RecentDocumentItem?>(d => this.RunCommand.Execute(d?.DocumentName));
		var now = DateTime.Now;
		this.RecentDocuments.ItemsSource = new[]
		{
			new RecentDocumentItem { Location = new Uri("file:///home/user/Report.docx"), LastOpenedDateTime = now, IsPinned = true },
			new RecentDocumentItem { Location = new Uri("file:///home/user/Notes.txt"), LastOpenedDateTime = now.AddDays(-1) },
			new RecentDocumentItem { Location = new Uri("file:///home/user/Plan.docx"), LastOpenedDateTime = now.AddDays(-9) },
		};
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

	/// <summary>The layout the Save layout command kept last.</summary>
	public string? SavedLayout { get; private set; }

	// Keeps the ribbon's layout (layout mode, minimized state, quick access toolbar)
	private void OnSaveLayoutClick(object? sender, RoutedEventArgs e)
		=> this.SavedLayout = new RibbonSerializer().Serialize(this.Ribbon);

	// Puts back the layout kept last
	private void OnRestoreLayoutClick(object? sender, RoutedEventArgs e)
	{
		if (this.SavedLayout is { } layout)
			new RibbonSerializer().Deserialize(this.Ribbon, layout);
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
