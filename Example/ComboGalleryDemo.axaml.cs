using Avalonia.Controls;

namespace Example;

public partial class ComboGalleryDemo : UserControl
{
	public ComboGalleryDemo()
	{
		this.InitializeComponent();
	}
}
