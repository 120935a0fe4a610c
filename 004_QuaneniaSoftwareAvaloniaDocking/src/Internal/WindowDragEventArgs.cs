using Avalonia;

namespace QuaneniaSoftware.Internal;

/// <summary>Event data of a native window drag.</summary>
internal class WindowDragEventArgs : WindowDragEventArgsBase
{
	/// <summary>Whether Ctrl is down.</summary>
	public bool IsCtrlKeyDown { get; init; }

	/// <summary>Whether Shift is down.</summary>
	public bool IsShiftKeyDown { get; init; }

	/// <summary>The pointer position on the screen.</summary>
	public PixelPoint? PointerScreenPosition { get; init; }

	/// <summary>The window position on the screen.</summary>
	public PixelPoint? WindowScreenPosition { get; set; }

	/// <inheritdoc />
	public override PixelPoint? GetPointerPosition() => this.PointerScreenPosition;

	/// <inheritdoc />
	public override PixelPoint? GetPosition() => this.PointerScreenPosition;

	/// <inheritdoc />
	public override PixelPoint? GetWindowPosition() => this.WindowScreenPosition;

	/// <inheritdoc />
	public override void SetNewPosition(PixelPoint position) => this.WindowScreenPosition = position;

	/// <inheritdoc />
	public override Vector? GetOffset()
		=> this.WindowScreenPosition is { } w && this.PointerScreenPosition is { } p ? new Vector(w.X - p.X, w.Y - p.Y) : null;
}
