namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a control that the user resizes by dragging a grip.
/// </summary>
public interface IDragResizableControl
{
	/// <summary>
	/// Applies the distance the grip was dragged.
	/// </summary>
	void ApplyDragResizeDelta(double dx, double dy);
}
