using System;
using Avalonia;

namespace QuaneniaSoftware.Internal;

/// <summary>The base of window drag event data.</summary>
internal abstract class WindowDragEventArgsBase : EventArgs
{
	/// <summary>The pointer position on the screen.</summary>
	public abstract PixelPoint? GetPointerPosition();

	/// <summary>The pointer position on the screen.</summary>
	public abstract PixelPoint? GetPosition();

	/// <summary>The window position on the screen.</summary>
	public abstract PixelPoint? GetWindowPosition();

	/// <summary>Moves the window.</summary>
	public abstract void SetNewPosition(PixelPoint position);

	/// <summary>The offset of the window from the pointer.</summary>
	public abstract Vector? GetOffset();
}
