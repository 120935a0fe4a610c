using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
///   A panel used internally for the overflow items of a standalone tool bar.
/// </summary>
[ToolboxItem(false)]
public class StandaloneToolBarOverflowPanel : OverflowingItemsControlOverflowPanel
{
}
