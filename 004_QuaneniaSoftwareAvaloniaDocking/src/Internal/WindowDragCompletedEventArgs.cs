namespace QuaneniaSoftware.Internal;

/// <summary>Completion data of a native window drag.</summary>
internal class WindowDragCompletedEventArgs : DragCompletedEventArgs
{
	/// <summary>Whether the drag was canceled.</summary>
	public bool Canceled { get; init; }

	/// <inheritdoc />
	public override bool IsCanceled() => this.Canceled;
}
