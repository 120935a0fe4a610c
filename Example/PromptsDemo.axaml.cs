using Avalonia.Controls;

namespace Example;

public partial class PromptsDemo : UserControl
{
	public PromptsDemo()
	{
		this.InitializeComponent();
	}
}
