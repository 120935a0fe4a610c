using Avalonia;

namespace QuaneniaSoftware.Internal;

/// <summary>A window that other windows snap to.</summary>
internal interface ISnapTarget
{
	/// <summary>The bounds of the window.</summary>
	Rect Bounds { get; }
}
