using Avalonia.Controls;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls;

namespace Example;

/// <summary>
/// The example's main window: a panel that puts the controls of each part to work.
/// </summary>
public partial class MainWindow : Window
{
	public MainWindow()
	{
		this.Title = "QuaneniaSoftware controls for Avalonia";
		this.Width = 900;
		this.Height = 640;

		this.InfoBar = new InfoBar
		{
			Severity = InfoBarSeverity.Warning,
			Title = "Unsaved changes",
			Message = "Your document has changes that have not been saved yet.",
			CanClose = true,
		};

		this.Content = new TabControl
		{
			Items =
			{
				new TabItem
				{
					Header = "Fundamentals",
					Content = new ScrollViewer
					{
						Content = new StackPanel
						{
							Margin = new(16),
							Spacing = 12,
							Children = { this.InfoBar, this.CreateBadgeAndCardDemos(), this.CreateSettingsAndProgressDemos() },
						},
					},
				},
				new TabItem { Header = "Windows and prompts", Content = this.CreatePromptDemos() },
				new TabItem { Header = "Tabs", Content = this.CreateTabDemos() },
			},
		};
	}

	/// <summary>
	/// Gets the warning info bar at the top of the window.
	/// </summary>
	public InfoBar InfoBar { get; }
}
