using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>The items control of a classic MDI host (its panel is a <see cref="StandardMdiPanel"/>).</summary>
public class StandardMdiItemsControl : ItemsControl
{
}
