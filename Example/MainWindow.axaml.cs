using QuaneniaSoftware.UI.Avalonia.Controls.Bars;

namespace Example;

/// <summary>
/// The example's main window: a ribbon above a tab for each area, putting the controls of each part to work.
/// </summary>
public partial class MainWindow : RibbonWindow
{
	public MainWindow()
	{
		this.InitializeComponent();
	}
}
