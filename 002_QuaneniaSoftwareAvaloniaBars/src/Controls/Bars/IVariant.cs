namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a variant that a variant-sizing container applies to its items.
/// </summary>
public interface IVariant
{
}
