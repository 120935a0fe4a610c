using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace Example;

/// <summary>
/// The example's ribbon: Home and Insert tabs, a contextual Format tab, a gallery, a tab-row command and a footer.
/// </summary>
public partial class ExampleRibbon : UserControl
{
	public ExampleRibbon()
	{
		this.RunCommand = new DelegateCommand<object?>(p => this.Ribbon.FooterContent = $"Ran: {p}");
		this.InitializeComponent();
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
