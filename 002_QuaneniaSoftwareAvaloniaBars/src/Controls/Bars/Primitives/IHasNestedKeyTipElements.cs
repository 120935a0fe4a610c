using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a key tip target whose key tips open a nested key tip scope (e.g. a collapsed ribbon group's popup).
/// </summary>
public interface IHasNestedKeyTipElements
{
	/// <summary>
	/// Returns the element whose descendants form the nested key tip scope.
	/// </summary>
	InputElement GetNestedKeyTipScope();
}
