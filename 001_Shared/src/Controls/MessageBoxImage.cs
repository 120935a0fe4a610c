namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the standard status icon shown by a user prompt.
/// </summary>
public enum MessageBoxImage {
	/// <summary>No icon.</summary>
	None,
	/// <summary>An error icon.</summary>
	Error,
	/// <summary>An information icon.</summary>
	Information,
	/// <summary>A question icon.</summary>
	Question,
	/// <summary>A warning icon.</summary>
	Warning,
}
