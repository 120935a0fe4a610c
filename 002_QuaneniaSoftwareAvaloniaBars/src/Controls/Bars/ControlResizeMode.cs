namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies how the user may resize a control (e.g. a menu gallery).
/// </summary>
public enum ControlResizeMode
{
	/// <summary>No resizing.</summary>
	None,

	/// <summary>Vertical resizing only.</summary>
	Vertical,

	/// <summary>Horizontal and vertical resizing.</summary>
	Both,
}
