using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents the options of a menu item that a <see cref="MenuFactory"/> creates.
/// </summary>
public class MenuFactoryCreateMenuItemOptions
{
	/// <summary>Gets or sets whether an underscore in <see cref="Text"/> marks an access key.</summary>
	public bool AllowAccessKey { get; set; }

	/// <summary>Gets or sets the command.</summary>
	public ICommand? Command { get; set; }

	/// <summary>Gets or sets the command parameter.</summary>
	public object? CommandParameter { get; set; }

	/// <summary>Gets or sets the icon.</summary>
	public object? Icon { get; set; }

	/// <summary>Gets or sets the template that builds the icon control.</summary>
	public IDataTemplate? IconTemplate { get; set; }

	/// <summary>Gets or sets the input gesture shown with the item.</summary>
	public KeyGesture? InputGesture { get; set; }

	/// <summary>Gets or sets whether the item is checked; <c>null</c> for an item that cannot be checked.</summary>
	public bool? IsChecked { get; set; }

	/// <summary>Gets or sets the name of the item.</summary>
	public string? Name { get; set; }

	/// <summary>Gets or sets the text.</summary>
	public string? Text { get; set; }

	/// <summary>Gets or sets how the item toggles when it can be checked.</summary>
	public MenuItemToggleType ToggleType { get; set; } = MenuItemToggleType.CheckBox;
}
