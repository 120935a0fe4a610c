using Avalonia;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// Provides extension methods for <see cref="PointerEventArgs"/>.
/// </summary>
public static class PointerEventArgsExtensions
{
	/// <summary>
	/// Returns whether the pointer location of the event lies within the bounds of a visual.
	/// </summary>
	/// <param name="e">The pointer event arguments.</param>
	/// <param name="visual">The visual to test.</param>
	/// <returns><see langword="true"/> if the pointer is over <paramref name="visual"/>; otherwise, <see langword="false"/>.</returns>
	public static bool IsPointerOver(this PointerEventArgs e, Visual visual)
		=> new Rect(visual.Bounds.Size).Contains(e.GetPosition(visual));
}
