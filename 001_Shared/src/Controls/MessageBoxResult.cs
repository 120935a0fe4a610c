namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies which button of a user prompt was clicked.
/// </summary>
/// <remarks>The values match the Win32 dialog result identifiers, so integer results can be cast.</remarks>
public enum MessageBoxResult {
	/// <summary>No result.</summary>
	None = 0,
	/// <summary>The OK button.</summary>
	OK = 1,
	/// <summary>The Cancel button.</summary>
	Cancel = 2,
	/// <summary>The Abort button.</summary>
	Abort = 3,
	/// <summary>The Retry button.</summary>
	Retry = 4,
	/// <summary>The Ignore button.</summary>
	Ignore = 5,
	/// <summary>The Yes button.</summary>
	Yes = 6,
	/// <summary>The No button.</summary>
	No = 7,
	/// <summary>The Close button.</summary>
	Close = 8,
	/// <summary>The Help button.</summary>
	Help = 9,
	/// <summary>A custom button.</summary>
	CustomButton = 100,
}
