namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// Specifies the operation to invoke on a command.
/// </summary>
public enum CommandOperation
{
	/// <summary>Execute the command.</summary>
	Execute,

	/// <summary>Preview the command's effect (e.g. while a gallery item is hovered).</summary>
	Preview,

	/// <summary>Cancel a preview.</summary>
	CancelPreview,
}
