using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace Example;

public partial class ToolbarMenusDemo : UserControl
{
	public ToolbarMenusDemo()
	{
		this.RunCommand = new DelegateCommand<object?>(p => this.Status.Text = $"Ran: {p}");
		this.InitializeComponent();
	}

	/// <summary>Shows which action ran.</summary>
	public ICommand RunCommand { get; }

	// Fills the share menu on demand
	private void OnShareOpening(object? sender, CancelRoutedEventArgs e)
	{
		if (this.ShareButton.ItemCount < 4)
			this.ShareButton.Items.Add(new BarMenuItem("Copy link") { Command = this.RunCommand, CommandParameter = "Copy link" });
	}

	// Makes the menus that other parts build through MenuFactory (e.g. the tab menu) bar menus
	private static readonly MenuFactory DefaultMenuFactory = MenuFactory.Current;

	private void OnBarsMenuFactoryChanged(object? sender, RoutedEventArgs e)
		=> MenuFactory.Current = ((CheckBox)sender!).IsChecked == true ? new BarsMenuFactory() : DefaultMenuFactory;

	// Adds an item to the context menu of a toolbar item
	private void OnToolBarMenuOpening(object? sender, BarMenuEventArgs e)
	{
		if (e.Kind == BarMenuKind.ControlContextMenu && e.Menu is MenuFlyout menu && e.Owner is Control owner)
			menu.Items.Add(new BarMenuItem($"About {BarControlService.GetLabel(owner)}") { Command = this.RunCommand, CommandParameter = "About" });
	}
}
