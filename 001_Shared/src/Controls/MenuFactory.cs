using Avalonia;
using Avalonia.Controls;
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
		var text = options.Text;
		if (!options.AllowAccessKey)
			text = text?.Replace("_", "__");

		var item = new MenuItem
		{
			Name = options.Name,
			Header = text,
			Command = options.Command,
			CommandParameter = options.CommandParameter,
			Tag = options.Owner,
		};

		if (options.IsChecked is { } isChecked)
		{
			item.ToggleType = MenuItemToggleType.CheckBox;
			item.IsChecked = isChecked;
		}

		// A visual icon already has a parent (e.g. a tab), so only non-visual content is presented again
		if (options.IconTemplate is not null && options.Icon is not Visual)
			item.Icon = new ContentControl { Content = options.Icon, ContentTemplate = options.IconTemplate };
		else if (options.Icon is IImage image)
			item.Icon = new Image { Source = image };

		return item;
	}
}
