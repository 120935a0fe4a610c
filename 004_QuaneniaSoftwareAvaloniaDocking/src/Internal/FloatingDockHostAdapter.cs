/*
 * Hosts a top-level dock host inside a floating window and keeps that window's chrome in step with
 * the host. The borderless style copies close and title-bar settings from the host and allows only
 * restore; later state changes refresh just the close button.
 */
namespace QuaneniaSoftware.Internal;

using UI.Avalonia.Controls.Docking;
using UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Defines the container that visually wraps a top-level <see cref="DockHost"/>.
/// </summary>
internal class FloatingDockHostAdapter : FloatingWindowBase {

	public FloatingDockHostAdapter(DockHost dockHost) : base(dockHost) {
		// The dock host becomes the window's content, so it is shown inside the floating window.
		GetFloatingWindow().Content = dockHost;
	}

	/// <inheritdoc />
	protected override void ApplyBorderlessStyle() {
		var dockHost = DockHost;
		if (dockHost != null) {
			FloatingWindowControl floatingWindow = GetFloatingWindow();
			if (floatingWindow != null) {
				floatingWindow.IsCloseButtonAllowed = dockHost.CanClose;
				floatingWindow.HasTitleBar = dockHost.HasTitleBar();
				floatingWindow.IsMinimizeButtonAllowed = false;
				floatingWindow.IsRestoreButtonAllowed = true;
				floatingWindow.IsMaximizeButtonAllowed = false;
			}
		}
	}

	/// <inheritdoc />
	protected override void OnStateChanged() {
		var dockHost = DockHost;
		if (dockHost != null) {
			FloatingWindowControl floatingWindow = GetFloatingWindow();
			if (floatingWindow != null) {
				// The title bar and other buttons are not touched here.
				floatingWindow.IsCloseButtonAllowed = dockHost.CanClose;
			}
		}
	}
}
