using Avalonia.Controls;

namespace Example;

/// <summary>
/// The example's main window: a tab for each area, putting the controls of each part to work.
/// </summary>
public partial class MainWindow : Window
{
	public MainWindow()
	{
		this.InitializeComponent();
	}
}
