/*
 * Only loads the markup; the view has no logic of its own.
 */
using Avalonia.Controls;

namespace Example;

public partial class SettingsAndProgressDemo : UserControl
{
	public SettingsAndProgressDemo()
	{
		this.InitializeComponent();
	}
}
