using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents the chrome of an <see cref="AdvancedTabItem"/>; the tab reads back its effective background and border brush.
/// </summary>
public class TabItemBorder : Border
{
}
