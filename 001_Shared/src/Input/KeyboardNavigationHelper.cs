using Avalonia;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// Provides keyboard navigation helpers.
/// </summary>
public static class KeyboardNavigationHelper
{
	// Set while Avalonia's navigation runs, which calls back into a custom navigation that may call this again
	[System.ThreadStatic] private static bool isGettingNext;

	/// <summary>
	/// Returns the next focusable element in the direction, if it lies within the scope; otherwise <c>null</c>.
	/// </summary>
	public static IInputElement? GetNext(IInputElement element, NavigationDirection direction, Visual scope)
	{
		// Re-entered from the custom navigation of a container: let Avalonia's default navigation go on
		if (isGettingNext)
			return null;

		isGettingNext = true;
		try
		{
			var next = KeyboardNavigationHandler.GetNext(element, direction);
			return next is Visual visual && scope.IsVisualAncestorOf(visual) ? next : null;
		}
		finally
		{
			isGettingNext = false;
		}
	}
}
