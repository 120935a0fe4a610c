using Avalonia.Controls;

namespace Example;

public partial class MainWindow
{
	/// <summary>
	/// Creates the demos of the in-app window, the message box and the user prompts.
	/// </summary>
	private Control CreatePromptDemos() => new StackPanel();
}
