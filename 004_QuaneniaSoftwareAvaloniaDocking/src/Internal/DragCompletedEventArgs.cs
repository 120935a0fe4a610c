using System;

namespace QuaneniaSoftware.Internal;

/// <summary>The base of window drag completion data.</summary>
internal abstract class DragCompletedEventArgs : EventArgs
{
	/// <summary>Whether the drag was canceled.</summary>
	public abstract bool IsCanceled();
}
