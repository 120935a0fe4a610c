using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents the top bar control (a ribbon or a standalone toolbar), which owns the context menus and is told before any menu opens.
/// </summary>
public interface IRootBarControl
{
	/// <summary>
	/// Notifies that the submenu of a menu item is opening; returns whether it may open.
	/// </summary>
	bool NotifyMenuOpening(BarMenuItem menuItem);

	/// <summary>
	/// Notifies that the menu of a popup button is opening; returns whether it may open.
	/// </summary>
	bool NotifyMenuOpening(BarPopupButtonBase popupButton);

	/// <summary>
	/// Opens the context menu for the element; returns whether one opened.
	/// </summary>
	bool OpenContextMenuForElement(Control? element);
}
