namespace QuaneniaSoftware.Internal {
	using global::Avalonia;
	using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
	using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

	/// <summary>
	/// Represents a floating window that is used as a preview while dragging.
	/// </summary>
	internal class FloatPreviewWindow : FloatingWindowBase {

		/// <summary>
		/// Initializes a new instance of the <see cref="FloatPreviewWindow"/> class.
		/// </summary>
		/// <param name="host">The host whose documents and tools are to be managed.</param>
		public FloatPreviewWindow(DockHost host)
			: base(host) {
			// This starts the window at the 0.4 opacity that UpdatePreviewOpacity restores.
			this.GetFloatingWindow()!.Content = new FloatPreview();
			this.GetFloatingWindow()!.Opacity = 0.4;
		}

		/// <summary>
		/// Hides the preview while the drag operation has a target.
		/// </summary>
		protected override void UpdatePreviewOpacity() {
			var window = this.GetFloatingWindow();

			if (window == null)
				return;

			var dragContext = this.GetDragContext();
			var isPreviewing = dragContext != null && dragContext.IsDragging() && dragContext.GetActiveTarget() != null;

			// The opacity drops to 0 while a drag has an active target and returns to 0.4
			// otherwise, the same value the constructor sets.
			window.Opacity = isPreviewing ? 0 : 0.4;
		}

		/// <summary>
		/// Closes the <see cref="DockHost"/> unless the dock site is still previewing it.
		/// </summary>
		/// <param name="isReleased">Whether the pointer was released.</param>
		protected override void CloseDockHost(bool isReleased) {
			if (isReleased) {
				// On release, the host stays open as long as the dock site's preview provider
				// still previews it.
				if (this.DockSite is { } dockSite && dockSite.GetPreviewProvider().IsPreviewing(this.DockHost))
					return;
			}

			if (this.DockHost is not { } dockHost)
				return;

			// The temporary floating behavior and location are cleared before the host is closed.
			dockHost.SetTemporaryFloatingWindowBehavior(null);
			dockHost.TemporaryFloatingWindowLocation = null;

			dockHost.Close(true);
		}

		/// <summary>
		/// Removes the title bar, border, background and shadow of the preview window.
		/// </summary>
		protected override void ApplyBorderlessStyle() {
			var window = this.GetFloatingWindow();

			if (window == null)
				return;

			window.Background = null;
			window.BorderThickness = new Thickness(0);
			window.IsShadowEnabled = false;
			window.HasTitleBar = false;
		}
	}
}
