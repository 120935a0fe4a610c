using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal;

/// <summary>A target that windows can be docked to.</summary>
public interface IDockTarget
{
	/// <summary>The dock site.</summary>
	DockSite DockSite { get; }

	/// <summary>The dock host.</summary>
	DockHost DockHost { get; }

	/// <summary>Returns the state a window gets when docked to the target at the side.</summary>
	DockingWindowState GetState(Dock? side);
}
