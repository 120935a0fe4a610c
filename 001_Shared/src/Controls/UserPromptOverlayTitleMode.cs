namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies when the title bar of an overlay user prompt is shown.
/// </summary>
public enum UserPromptOverlayTitleMode {
	/// <summary>The title bar is never shown.</summary>
	AlwaysHide,
	/// <summary>The title bar is always shown.</summary>
	AlwaysShow,
	/// <summary>The title bar is shown only when the prompt has no header.</summary>
	ShowWhenNoHeader,
}
