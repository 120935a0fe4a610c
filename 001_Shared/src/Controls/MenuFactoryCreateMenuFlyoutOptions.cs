using System.Collections.Generic;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides the options of <see cref="MenuFactory.CreateMenuFlyout"/>.
/// </summary>
public class MenuFactoryCreateMenuFlyoutOptions
{
	/// <summary>
	/// Gets or sets the items of the menu, if any.
	/// </summary>
	public IList<Control>? MenuItems { get; set; }
}
