using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>The panel of a classic MDI host: windows placed at their own positions.</summary>
public class StandardMdiPanel : Canvas
{
}
