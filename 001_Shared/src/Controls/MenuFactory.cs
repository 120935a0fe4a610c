using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Creates the menus that the controls show; a product replaces <see cref="Current"/> to give them its own menu controls.
/// </summary>
public class MenuFactory
{
	/// <summary>
	/// Gets or sets the factory that the controls use.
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
	/// Creates a menu flyout holding the items of the options.
	/// </summary>
	/// <param name="options">The options.</param>
	/// <returns>The new menu flyout.</returns>
	public virtual MenuFlyout CreateMenuFlyout(MenuFactoryCreateMenuFlyoutOptions options)
	{
		var menu = this.CreateMenuFlyoutCore();
		if (options.MenuItems is { } items)
		{
			foreach (var item in items)
				menu.Items.Add(item);
		}
		return menu;
	}

	/// <summary>
	/// Creates an empty menu flyout.
	/// </summary>
	/// <returns>The new menu flyout.</returns>
	protected virtual MenuFlyout CreateMenuFlyoutCore() => new();

	/// <summary>
	/// Creates a menu item as the options describe it.
	/// </summary>
	/// <param name="options">The options.</param>
	/// <returns>The new menu item.</returns>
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
			Tag = options.Owner,
		};

		// A visual icon already has a parent (e.g. a tab), so only non-visual content is presented again
		if (options.IconTemplate is not null && options.Icon is not Visual)
			menuItem.Icon = this.CreateIconControl(options.Icon, options.IconTemplate);
		else if (options.Icon is IImage image)
			menuItem.Icon = new Image { Source = image };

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
