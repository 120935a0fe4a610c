namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies how a user prompt is displayed.
/// </summary>
public enum UserPromptDisplayMode {
	/// <summary>A dialog window.</summary>
	Dialog,
	/// <summary>A dialog window where supported; otherwise an overlay.</summary>
	DialogPreferred,
	/// <summary>An overlay within the owner window.</summary>
	Overlay,
}
