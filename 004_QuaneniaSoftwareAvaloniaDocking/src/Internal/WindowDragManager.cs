using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

namespace QuaneniaSoftware.Internal;

/// <summary>Starts native window drags.</summary>
internal static class WindowDragManager
{
	/// <summary>Begins moving the window with the pointer.</summary>
	public static WindowDragSession BeginDrag(Window window, PointerPressedEventArgs e, PixelPoint? start) => new WindowDragHandler(window, e, start);
}
