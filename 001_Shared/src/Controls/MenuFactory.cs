using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Creates the menus that components show (e.g. docking window menus); an app sets <see cref="Current"/> to change their look.
/// </summary>
public class MenuFactory
{
	/// <summary>
	/// Gets or sets the factory in use.
	/// </summary>
	public static MenuFactory Current { get; set; } = new();

	/// <summary>
	/// Creates an icon control from the icon with the template.
	/// </summary>
	protected Control? CreateIconControl(object? icon, IDataTemplate template)
	{
		var control = template.Build(icon);
		if (control is not null)
			control.DataContext = icon;
		return control;
	}

	/// <summary>
	/// Creates an empty menu flyout.
	/// </summary>
	protected virtual MenuFlyout CreateMenuFlyoutCore() => new();

	/// <summary>
	/// Creates a menu item.
	/// </summary>
	public virtual MenuItem CreateMenuItem(MenuFactoryCreateMenuItemOptions options)
	{
		options ??= new MenuFactoryCreateMenuItemOptions();
		var menuItem = new MenuItem
		{
			Name = options.Name,
			Command = options.Command,
			CommandParameter = options.CommandParameter,
			Header = this.ResolveHeaderText(options.Text, options.AllowAccessKey),
			InputGesture = options.InputGesture,
			Icon = options.IconTemplate is not null ? this.CreateIconControl(options.Icon, options.IconTemplate) : options.Icon,
		};
		if (options.IsChecked.HasValue)
		{
			menuItem.IsChecked = options.IsChecked.GetValueOrDefault();
			menuItem.ToggleType = options.ToggleType;
		}
		return menuItem;
	}

	/// <summary>
	/// Creates a menu separator.
	/// </summary>
	public virtual Separator CreateMenuSeparator() => new();

	/// <summary>
	/// Returns the header text; without access keys, underscores are doubled so they show as typed.
	/// </summary>
	protected string ResolveHeaderText(string? text, bool allowAccessKey)
		=> allowAccessKey ? text ?? string.Empty : (text ?? string.Empty).Replace("_", "__");
}
