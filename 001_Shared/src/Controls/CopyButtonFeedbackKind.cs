namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the feedback a <see cref="CopyButton"/> gives after copying.
/// </summary>
public enum CopyButtonFeedbackKind {
	/// <summary>No feedback.</summary>
	None,
	/// <summary>An icon (checkmark).</summary>
	Icon,
	/// <summary>A text ("Copied").</summary>
	Text,
	/// <summary>Both an icon and a text.</summary>
	Both,
}
