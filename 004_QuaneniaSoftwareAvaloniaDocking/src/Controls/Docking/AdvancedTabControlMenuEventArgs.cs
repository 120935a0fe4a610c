using System;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Provides arguments for <see cref="AdvancedTabControlMenuEventHandler" />.
/// </summary>
public class AdvancedTabControlMenuEventArgs : EventArgs
{
	private MenuFlyout menu;
	private readonly AdvancedTabItem tabItem;

	/// <summary>
	/// Gets or sets the generated tab item list menu to be shown.
	/// </summary>
	public MenuFlyout Menu
	{
		get
		{
			return menu;
		}
		// Settable so a handler can substitute its own menu for the generated one.
		set
		{
			menu = value;
		}
	}

	/// <summary>
	/// Gets the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.Docking.AdvancedTabItem" /> that was selected from the menu.
	/// </summary>
	public AdvancedTabItem TabItem
	{
		get
		{
			return tabItem;
		}
		// Only this assembly can set the tab item, and only in an object initializer, so handlers
		// cannot change it.
		internal init
		{
			tabItem = value;
		}
	}
}
