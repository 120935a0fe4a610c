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
		this.e2V = window;
		this.pressedEventArgs = e;
	}

	/// <summary>The window being moved.</summary>
	protected Window e2V { get; }

	/// <summary>The press that started the drag.</summary>
	protected PointerPressedEventArgs M2b() => this.pressedEventArgs;

	/// <summary>The pointer position in screen pixels.</summary>
	protected PixelPoint? A27(PointerEventArgs e)
	{
		var topLevel = TopLevel.GetTopLevel(this.e2V);
		return topLevel is null ? null : topLevel.PointToScreen(e.GetPosition(topLevel));
	}
}
