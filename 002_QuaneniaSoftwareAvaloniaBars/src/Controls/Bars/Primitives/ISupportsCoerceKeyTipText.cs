namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Marks a control whose key tip text is coerced (generated from its label or gesture when not set).
/// </summary>
public interface ISupportsCoerceKeyTipText
{
}
