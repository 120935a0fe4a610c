namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Marks a control whose label is coerced (generated from its key or command when not set).
/// </summary>
public interface ISupportsCoerceLabel
{
}
