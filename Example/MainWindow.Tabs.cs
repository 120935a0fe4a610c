using Avalonia.Controls;

namespace Example;

public partial class MainWindow
{
	/// <summary>
	/// Creates the demos of the advanced tab control.
	/// </summary>
	private Control CreateTabDemos() => new StackPanel();
}
