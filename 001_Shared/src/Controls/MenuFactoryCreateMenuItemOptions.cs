using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides the options of <see cref="MenuFactory.CreateMenuItem"/>.
/// </summary>
public class MenuFactoryCreateMenuItemOptions
{
	/// <summary>Gets or sets whether an underscore in <see cref="Text"/> marks an access key; otherwise it is shown as is.</summary>
	public bool AllowAccessKey { get; set; } = true;

	/// <summary>Gets or sets the command invoked when the item is clicked.</summary>
	public ICommand? Command { get; set; }

	/// <summary>Gets or sets the parameter passed to <see cref="Command"/>.</summary>
	public object? CommandParameter { get; set; }

	/// <summary>Gets or sets the icon content.</summary>
	public object? Icon { get; set; }

	/// <summary>Gets or sets the template that presents <see cref="Icon"/>.</summary>
	public IDataTemplate? IconTemplate { get; set; }

	/// <summary>Gets or sets the input gesture shown with the item.</summary>
	public KeyGesture? InputGesture { get; set; }

	/// <summary>Gets or sets whether the item is checked; <see langword="null"/> for an item that is not checkable.</summary>
	public bool? IsChecked { get; set; }

	/// <summary>Gets or sets the name of the item.</summary>
	public string? Name { get; set; }

	/// <summary>Gets or sets the object that the item stands for, kept as the item's <see cref="global::Avalonia.StyledElement.Tag"/>.</summary>
	public object? Owner { get; set; }

	/// <summary>Gets or sets the header text.</summary>
	public string? Text { get; set; }

	/// <summary>Gets or sets how the item toggles when it can be checked.</summary>
	public MenuItemToggleType ToggleType { get; set; } = MenuItemToggleType.CheckBox;
}
