using Avalonia.Controls;

namespace Example;

public partial class BadgesAndCardsDemo : UserControl
{
	public BadgesAndCardsDemo()
	{
		this.InitializeComponent();
	}
}
