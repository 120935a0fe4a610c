using Avalonia.Controls;

namespace Example;

public partial class MainWindow
{
	/// <summary>
	/// Creates the demos of settings cards, the segmented bar, the spinner, the progress ring and the multi-column panel.
	/// </summary>
	private Control CreateSettingsAndProgressDemos() => new StackPanel();
}
