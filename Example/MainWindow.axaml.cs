using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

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

	private void OnArrangeClick(object? sender, RoutedEventArgs e) => this.DockSite.ArrangeDocumentsInGrid(Orientation.Horizontal, 2);

	private void OnConsolidateClick(object? sender, RoutedEventArgs e) => this.DockSite.ConsolidateMdiDocuments();

	// Swapping the workspace's MDI host moves the documents into classic windows and back into tabs
	private void OnClassicMdiChanged(object? sender, RoutedEventArgs e)
		=> this.Workspace.Content = ((CheckBox)sender!).IsChecked == true ? new StandardMdiHost() : new TabbedMdiHost();
}
