using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

namespace QuaneniaSoftware.Internal;

/// <summary>A drag of a native window started by a pointer press.</summary>
internal abstract class WindowDragBase : WindowDragSession
{
	private readonly PointerPressedEventArgs pressedEventArgs;

	/// <summary>Initializes the drag.</summary>
	protected WindowDragBase(Window window, PointerPressedEventArgs e)
	{
		this.DraggedWindow = window;
		this.pressedEventArgs = e;
	}

	/// <summary>The window being moved.</summary>
	protected Window DraggedWindow { get; }

	/// <summary>The press that started the drag.</summary>
	protected PointerPressedEventArgs GetPressedEventArgs() => this.pressedEventArgs;

	/// <summary>The pointer position in screen pixels.</summary>
	protected PixelPoint? GetScreenPointerPosition(PointerEventArgs e)
	{
		var topLevel = TopLevel.GetTopLevel(this.DraggedWindow);
		// The position is taken relative to the window's top level and converted to screen pixels.
		// The result is null when the window has no top level.
		return topLevel is null ? null : topLevel.PointToScreen(e.GetPosition(topLevel));
	}
}
