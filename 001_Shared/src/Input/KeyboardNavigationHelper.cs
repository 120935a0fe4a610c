using Avalonia;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// Provides keyboard navigation helpers.
/// </summary>
public static class KeyboardNavigationHelper
{
	/// <summary>
	/// Returns the next focusable element in the direction, if it lies within the scope; otherwise <c>null</c>.
	/// </summary>
	public static IInputElement? GetNext(IInputElement element, NavigationDirection direction, Visual scope)
	{
		var next = KeyboardNavigationHandler.GetNext(element, direction);
		return next is Visual visual && scope.IsVisualAncestorOf(visual) ? next : null;
	}
}
