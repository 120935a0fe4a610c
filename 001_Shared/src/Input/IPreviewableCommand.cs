using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// Represents a command that can show a live preview of its effect before it executes.
/// </summary>
public interface IPreviewableCommand : ICommand
{
	/// <summary>
	/// Shows a preview of the command's effect for the parameter.
	/// </summary>
	void Preview(object? parameter);

	/// <summary>
	/// Cancels the preview for the parameter.
	/// </summary>
	void CancelPreview(object? parameter);
}
