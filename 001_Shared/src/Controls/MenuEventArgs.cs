using Avalonia.Controls;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides data for events raised when a menu is about to open.
/// </summary>
public class MenuEventArgs : RoutedEventArgs
{
	/// <summary>
	/// Gets or sets the menu to open; <see langword="null"/> opens no menu.
	/// </summary>
	/// <value>The menu to open.</value>
	public ContextMenu? Menu { get; set; }
}
