using System.Windows.Input;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a generator of key tip texts, used when an item has no key tip text of its own.
/// </summary>
public interface IKeyTipTextGenerator
{
	/// <summary>
	/// Returns the key tip text for the command, or <c>null</c>.
	/// </summary>
	string FromCommand(ICommand command);

	/// <summary>
	/// Returns the key tip text for the key gesture, or <c>null</c>.
	/// </summary>
	string FromKeyGesture(KeyGesture keyGesture);

	/// <summary>
	/// Returns the key tip text for the label, or <c>null</c>.
	/// </summary>
	string FromLabel(string label);
}
