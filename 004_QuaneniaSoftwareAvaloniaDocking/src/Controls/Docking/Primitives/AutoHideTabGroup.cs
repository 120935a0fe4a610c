using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>The tabs of one auto-hidden tool container (its content: the container).</summary>
public class AutoHideTabGroup : ContentControl
{
}
