using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the standard buttons shown by a user prompt.
/// </summary>
[Flags]
public enum MessageBoxButtons {
	/// <summary>The OK button.</summary>
	OK = 0x1,
	/// <summary>The Yes button.</summary>
	Yes = 0x2,
	/// <summary>The No button.</summary>
	No = 0x4,
	/// <summary>The Abort button.</summary>
	Abort = 0x8,
	/// <summary>The Retry button.</summary>
	Retry = 0x10,
	/// <summary>The Ignore button.</summary>
	Ignore = 0x20,
	/// <summary>The Close button.</summary>
	Close = 0x40,
	/// <summary>The Cancel button.</summary>
	Cancel = 0x80,
	/// <summary>The Help button.</summary>
	Help = 0x100,

	/// <summary>The OK and Cancel buttons.</summary>
	OKCancel = OK | Cancel,
	/// <summary>The Yes and No buttons.</summary>
	YesNo = Yes | No,
	/// <summary>The Yes, No and Cancel buttons.</summary>
	YesNoCancel = Yes | No | Cancel,
	/// <summary>The Abort, Retry and Ignore buttons.</summary>
	AbortRetryIgnore = Abort | Retry | Ignore,
	/// <summary>The Retry and Cancel buttons.</summary>
	RetryCancel = Retry | Cancel,
}
