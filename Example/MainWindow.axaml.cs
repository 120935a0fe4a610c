using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;

namespace Example;

/// <summary>
/// The example's main window: a ribbon above a dock site whose tool and document windows put the controls of each part to work.
/// </summary>
public partial class MainWindow : RibbonWindow
{
	public MainWindow()
	{
		this.InitializeComponent();
	}

	private void OnReopenClick(object? sender, RoutedEventArgs e)
	{
		foreach (var window in this.DockSite.ToolWindows.Where(x => !x.IsOpen).ToArray())
			window.Open();
	}
}
