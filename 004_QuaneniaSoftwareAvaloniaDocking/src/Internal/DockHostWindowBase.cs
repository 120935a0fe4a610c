using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.Internal;

/// <summary>A native floating window (a <see cref="ChromedWindow"/>) that shows a floating <see cref="DockHost"/>.</summary>
internal abstract class DockHostWindowBase : DockHostObserver
{
	private ChromedWindow window;

	/// <summary>Initializes the window manager for the dock host.</summary>
	protected DockHostWindowBase(DockHost dockHost) : base(dockHost) { }

	/// <summary>Returns the window, creating it the first time.</summary>
	public ChromedWindow GetWindow()
	{
		// The window is created lazily and only while a host is attached. After OnDetached clears
		// it, the next call builds a fresh window.
		if (this.window is null && this.DockHost is not null)
		{
			this.window = this.CreateChromedWindow();
			this.OnWindowChanged(null, this.window);
		}

		return this.window;
	}

	/// <summary>Applies the dock host's floating location and size to the window.</summary>
	public void ApplyFloatingBounds()
	{
		if (this.GetWindow() is not { } w || this.DockHost is not { } dockHost)
			return;

		var size = dockHost.GetFloatingSize();
		w.Width = size.Width;
		w.Height = size.Height;
		var location = dockHost.GetFloatingLocation();
		// A saved position overrides the host's floating location. The int casts truncate
		// fractional coordinates.
		w.Position = this.GetSavedPosition() ?? new PixelPoint((int)location.X, (int)location.Y);
	}

	/// <summary>Moves the window into the working area of its screen.</summary>
	public void SnapToScreen()
	{
		if (this.GetWindow() is not { } w || w.Screens.ScreenFromWindow(w) is not { } screen)
			return;

		var area = screen.WorkingArea;
		// WorkingArea is in pixels, while Width and Height are in device-independent units.
		// Example: a width of 800 at scaling 1.5 becomes 1200 pixels.
		var size = PixelSize.FromSize(new Size(w.Width, w.Height), screen.Scaling);
		// Max keeps the clamp's upper bound at or above its lower bound when the window is bigger
		// than the area. Such a window is pinned to the left or top edge.
		var x = System.Math.Clamp(w.Position.X, area.X, System.Math.Max(area.X, area.Right - size.Width));
		var y = System.Math.Clamp(w.Position.Y, area.Y, System.Math.Max(area.Y, area.Bottom - size.Height));
		w.Position = new PixelPoint(x, y);
	}

	/// <summary>Creates the window.</summary>
	protected virtual ChromedWindow CreateChromedWindow() => new ChromedWindow();

	/// <summary>The position saved while a drag pauses.</summary>
	protected virtual PixelPoint? GetSavedPosition() => null;

	/// <summary>Syncs the window state with the dock host.</summary>
	protected virtual void SyncWindowState() { }

	/// <summary>Refreshes the chrome.</summary>
	protected virtual void RefreshChrome() { }

	/// <summary>Called when the window changes.</summary>
	protected virtual void OnWindowChanged(Window oldWindow, Window newWindow) { }

	/// <summary>Restores the saved window state.</summary>
	protected virtual void RestoreWindowState() { }

	/// <summary>Shows the window.</summary>
	public virtual void ShowWindow(bool snapToScreen, bool activate, bool sizeToContent) { }

	/// <summary>Updates whether the window shows in the taskbar.</summary>
	protected virtual void UpdateTaskbarVisibility() { }

	/// <summary>Updates the window buttons.</summary>
	protected virtual void UpdateWindowButtons() { }

	/// <summary>Updates the close button.</summary>
	protected virtual void UpdateCloseButton() { }

	/// <inheritdoc />
	public override Window GetOwnerWindow() => this.window;

	/// <inheritdoc />
	public override void ShowFloatingWindow(bool snapToScreen, bool activate, bool sizeToContent) => this.ShowWindow(snapToScreen, activate, sizeToContent);

	/// <inheritdoc />
	public override void Refresh()
	{
		this.SyncWindowState();
		this.RefreshChrome();
	}

	/// <inheritdoc />
	protected override void OnDetached()
	{
		if (this.window is { } w)
		{
			// The field is cleared before closing, so any further OnDetached finds no window.
			// Content is released before Close so the host's content is no longer parented by this
			// window.
			this.window = null;
			this.OnWindowChanged(w, null);
			w.Content = null;
			w.Close();
		}
	}

	/// <inheritdoc />
	protected override void OnSiteChanged()
	{
		// A host taken off its site (emptied by a dock or a close) closes its window
		if (this.DockSite is not { } dockSite || !System.Linq.Enumerable.Contains(dockSite.FloatingDockHosts, this.DockHost))
			this.OnDetached();
		else
			this.RefreshChrome();
	}

	/// <inheritdoc />
	protected override void OnDragRequested(PointerDragEventArgs e)
	{
		// The drag request of the host shows its native window (a host just torn off) and moves it with the pointer
		if (this.GetWindow() is { IsVisible: false })
			this.ShowWindow(false, true, false);

		// (a host just torn off was already placed for the pointer, its drag offset past the press: the drag starts there)
		var pressed = e.GetSourceArgs();
		var offset = this.DockHost.GetFloatingDragOffset();
		// The offset applies to one drag only, so it is reset once read.
		this.DockHost.SetFloatingDragOffset(default);
		var source = TopLevel.GetTopLevel(pressed.Source as Visual);
		// The screen point from the event is preferred. If neither it nor a top level is
		// available, start stays null.
		var start = e.GetScreenPoint() ?? source?.PointToScreen(pressed.GetPosition(source));
		// The offset is in device-independent units and is scaled to pixels by the source top
		// level, using 1 when there is none.
		this.GetWindow()?.StartDragSession(pressed, start + (PixelVector)PixelPoint.FromPoint((Point)offset, source?.RenderScaling ?? 1));
	}

	/// <inheritdoc />
	protected override void OnWindowStateChanged() => this.SyncWindowState();

	/// <inheritdoc />
	protected override void OnPanelsChanged() => this.UpdateWindowButtons();

	/// <inheritdoc />
	protected override void OnGuidesChanged() { }

	/// <inheritdoc />
	protected override void OnReset() => this.RestoreWindowState();

	/// <inheritdoc />
	protected override void OnStateChanged()
	{
		this.SyncWindowState();
		this.UpdateCloseButton();
		// State is synced before the validity check. An invalid host then closes its window.
		if (this.DockHost is { } dockHost && !dockHost.IsValid())
			this.OnDetached();
	}
}
