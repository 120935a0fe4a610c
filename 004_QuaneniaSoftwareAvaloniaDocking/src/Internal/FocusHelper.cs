using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Stands in for the focus utilities of <c>lorveRel/Docking/FocusHelper.cs</c>, with the members that the tab control
/// calls and without its docking-window branches, until the docking core brings that file into the build (then delete this one).
/// </summary>
internal abstract class FocusHelper
{
	/// <summary>
	/// Tries to focus the specified <see cref="InputElement"/> (a presenter's content first), or a focusable element within it.
	/// </summary>
	public static bool IsFocused(InputElement e)
	{
		var element = (e as ContentPresenter)?.Content as InputElement ?? e;
		if (element.IsKeyboardFocusWithin || (element.IsTabStop && element.Focus()))
			return true;

		return (element.GetFirstFocusableVisualDescendant()?.Focus() ?? false) || element.Focus();
	}

	/// <summary>
	/// Returns the focused element for the <see cref="TopLevel"/> of the specified <see cref="Visual"/>; otherwise, <see langword="null"/>.
	/// </summary>
	public static IInputElement? GetFocusedElement(Visual e) => TopLevel.GetTopLevel(e)?.FocusManager?.GetFocusedElement();
}
