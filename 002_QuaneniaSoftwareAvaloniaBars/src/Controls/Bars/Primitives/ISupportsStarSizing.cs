namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a control that may stretch to fill the space left in its panel.
/// </summary>
public interface ISupportsStarSizing
{
	/// <summary>
	/// Gets whether star sizing is allowed.
	/// </summary>
	bool IsStarSizingAllowed { get; }
}
