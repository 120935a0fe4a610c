namespace QuaneniaSoftware.Properties.Shared;

/// <summary>
/// Specifies the names of the localized strings of the Shared assembly.
/// </summary>
public enum SRName
{
	/// <summary>The text of a standard Yes button.</summary>
	UIStandardButtonTextYes,
	/// <summary>The text of a standard No button.</summary>
	UIStandardButtonTextNo,
	/// <summary>The text of a standard OK button.</summary>
	UIStandardButtonTextOk,
	/// <summary>The text of a standard Abort button.</summary>
	UIStandardButtonTextAbort,
	/// <summary>The text of a standard Retry button.</summary>
	UIStandardButtonTextRetry,
	/// <summary>The text of a standard Ignore button.</summary>
	UIStandardButtonTextIgnore,
	/// <summary>The text of a standard Close button.</summary>
	UIStandardButtonTextClose,
	/// <summary>The text of a standard Cancel button.</summary>
	UIStandardButtonTextCancel,
	/// <summary>The text of a standard Help button.</summary>
	UIStandardButtonTextHelp,
	/// <summary>The title of an error message box.</summary>
	UIMessageBoxTitleError,
	/// <summary>The title of an information message box.</summary>
	UIMessageBoxTitleInformation,
	/// <summary>The title of a general message box.</summary>
	UIMessageBoxTitleGeneral,
	/// <summary>The title of a question message box.</summary>
	UIMessageBoxTitleQuestion,
	/// <summary>The title of a warning message box.</summary>
	UIMessageBoxTitleWarning,
}
