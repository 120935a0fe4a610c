using Avalonia.Controls;

namespace Example;

public partial class TabsDemo : UserControl
{
	public TabsDemo()
	{
		this.InitializeComponent();
	}
}
