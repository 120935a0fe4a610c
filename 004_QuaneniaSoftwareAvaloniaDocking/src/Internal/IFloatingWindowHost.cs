using Avalonia;

namespace QuaneniaSoftware.Internal;

/// <summary>The owner of a hosted floating window.</summary>
internal interface IFloatingWindowHost
{
	/// <summary>Returns the window position.</summary>
	Point GetWindowPosition();
}
