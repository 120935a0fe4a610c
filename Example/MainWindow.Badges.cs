using Avalonia.Controls;

namespace Example;

public partial class MainWindow
{
	/// <summary>
	/// Creates the demos of badges, avatars and cards.
	/// </summary>
	private Control CreateBadgeAndCardDemos() => new StackPanel();
}
