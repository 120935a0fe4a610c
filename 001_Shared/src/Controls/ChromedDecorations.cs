namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies which window decorations are drawn by the control instead of the operating system.
/// </summary>
public enum ChromedDecorations {
	/// <summary>The operating system draws all decorations.</summary>
	None,
	/// <summary>Only the title bar is chromed.</summary>
	TitleBarOnly,
	/// <summary>Only the title bar is chromed where the platform supports it well; otherwise full chrome.</summary>
	TitleBarOnlyPreferred,
	/// <summary>The title bar and window frame are chromed.</summary>
	Full,
}
