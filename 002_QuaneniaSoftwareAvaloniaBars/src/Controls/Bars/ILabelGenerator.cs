using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a generator of bar item labels, used when an item has no label of its own.
/// </summary>
public interface ILabelGenerator
{
	/// <summary>
	/// Returns a label for the command, or <c>null</c>.
	/// </summary>
	string? FromCommand(ICommand command);

	/// <summary>
	/// Returns a label for the item key (e.g. <c>"Save As"</c> for <c>"SaveAs"</c>), or <c>null</c>.
	/// </summary>
	string? FromKey(string key);
}
