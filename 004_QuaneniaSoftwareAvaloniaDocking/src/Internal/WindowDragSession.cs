using System;
using Avalonia;

namespace QuaneniaSoftware.Internal;

/// <summary>A drag of a native window.</summary>
internal abstract class WindowDragSession : IDisposable
{
	/// <summary>The drag-moved callback.</summary>
	protected Action<WindowDragSession> dragMovedCallback;

	/// <summary>The drag-completed callback.</summary>
	protected Action<WindowDragSession> dragCompletedCallback;

	/// <summary>The pointer position on the screen.</summary>
	public virtual PixelPoint? CurrentPointerScreenPosition => null;

	/// <summary>The window position on the screen.</summary>
	public PixelPoint? CurrentWindowScreenPosition { get; set; }

	/// <summary>Whether the drag was canceled.</summary>
	public bool Canceled { get; protected set; }

	/// <summary>Whether Ctrl is down.</summary>
	public virtual bool IsCtrlKeyDown => false;

	/// <summary>Whether Shift is down.</summary>
	public virtual bool IsShiftKeyDown => false;

	/// <summary>Sets the drag-moved callback.</summary>
	public WindowDragSession OnDragMove(Action<WindowDragSession> callback)
	{
		// Replaces any earlier callback, so only one is kept per kind. Returns this so the calls
		// can be chained.
		this.dragMovedCallback = callback;
		return this;
	}

	/// <summary>Sets the drag-completed callback.</summary>
	public WindowDragSession OnDragComplete(Action<WindowDragSession> callback)
	{
		// Invoked once per drag, after Canceled is final.
		this.dragCompletedCallback = callback;
		return this;
	}

	/// <summary>Releases the session.</summary>
	protected virtual void Dispose(bool disposing) { }

	/// <inheritdoc />
	public void Dispose()
	{
		// Derived sessions end their work in Dispose(bool).
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}
}
