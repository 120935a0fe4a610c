using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.Internal;

/// <summary>The floating window that shows a floating dock host.</summary>
internal interface IDockHostOwner
{
	/// <summary>The dock host.</summary>
	DockHost DockHost { get; }

	/// <summary>The dock site.</summary>
	DockSite DockSite { get; }

	/// <summary>Refreshes the window.</summary>
	void Refresh();

	/// <summary>Shows the window.</summary>
	void ShowFloatingWindow(bool snapToScreen, bool activate, bool sizeToContent);

	/// <summary>The owner window.</summary>
	Window GetOwnerWindow();

	/// <summary>The hosted floating window control, if any.</summary>
	FloatingWindowControl? GetFloatingWindowControl();
}
