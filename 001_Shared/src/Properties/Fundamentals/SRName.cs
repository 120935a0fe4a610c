namespace QuaneniaSoftware.Properties.Fundamentals;

/// <summary>
/// Specifies the names of the localized strings of the Fundamentals assembly.
/// </summary>
public enum SRName
{
	/// <summary>The text of the exception prompt's details toggle while the details are collapsed.</summary>
	UIExceptionPromptToggleDetailsCollapsedText,
	/// <summary>The text of the exception prompt's details toggle while the details are expanded.</summary>
	UIExceptionPromptToggleDetailsExpandedText,
	/// <summary>The text of the exception prompt's copy button.</summary>
	UIExceptionPromptCopyButtonText,
	/// <summary>The text of the exception prompt's details label.</summary>
	UIExceptionPromptDetailsLabelText,
}
