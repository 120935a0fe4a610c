namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a provider of the text that shows the input gesture of an object (e.g. <c>"Ctrl+S"</c>).
/// </summary>
public interface IInputGestureDisplayStringProvider
{
	/// <summary>
	/// Returns the display text of the input gesture of the source, or <c>null</c>.
	/// </summary>
	string? GetDisplayString(object? source);
}
