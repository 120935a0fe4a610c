using Avalonia.Controls;

namespace Example;

public partial class ToolbarMenusDemo : UserControl
{
	public ToolbarMenusDemo()
	{
		this.InitializeComponent();
	}
}
