using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal;

/// <summary>A container that can be the active one of its dock site.</summary>
internal interface DockContainer
{
	/// <summary>The dock host.</summary>
	DockHost DockHost { get; }

	/// <summary>Whether the container is active.</summary>
	bool IsActive { get; set; }
}
