using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal;

/// <summary>Tells whether a dock host is a drag preview.</summary>
internal interface IDockPreviewProvider
{
	/// <summary>Whether the dock host is a drag preview.</summary>
	bool IsPreviewing(DockHost dockHost);
}
