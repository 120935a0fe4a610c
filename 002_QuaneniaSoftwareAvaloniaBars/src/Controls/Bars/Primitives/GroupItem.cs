using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents the container of a group of items (a category header with its items).
/// </summary>
public class GroupItem : HeaderedItemsControl
{
}
