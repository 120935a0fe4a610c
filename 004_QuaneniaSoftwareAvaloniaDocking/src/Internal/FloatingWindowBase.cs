namespace QuaneniaSoftware.Internal;

using System;
using System.Diagnostics.CodeAnalysis;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Data;
using global::Avalonia.Input;
using global::Avalonia.Interactivity;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents the base class for floating windows that host a <see cref="DockHost"/>.
/// </summary>
internal abstract class FloatingWindowBase : DockHostObserver, IFloatingWindowHost, IDockHostOwner {

	// Fields
	private IPointer? dragPointer;
	private FloatingWindowControl? floatingWindowControl;
	private Point dragStartPoint;
	private DragContext? dragContext;

	/// <summary>
	/// Applies the style of the floating window.
	/// </summary>
	protected abstract void ApplyBorderlessStyle();

	/// <summary>
	/// Initializes a new instance of the <see cref="FloatingWindowBase"/> class.
	/// </summary>
	/// <param name="host">The host whose documents and tools are to be managed.</param>
	[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
	protected FloatingWindowBase(DockHost host)
		: base(host) {
		// The window is created first because every step below reads it. SetFloatingWindow also
		// hooks its events and binds the title and icon.
		this.SetFloatingWindow(new FloatingWindowControl(this));

		// Set the default size based on the preferred size of the host
		var window = this.GetFloatingWindow()!;
		var itemSize = host.GetFloatingSize();
		// The preferred size is clamped to the window limits. A preferred width of 1000 with
		// MaxWidth 800 gives 800.
		window.Width = itemSize.Width.ClampToRange(this.GetFloatingWindow()!.MinWidth, this.GetFloatingWindow()!.MaxWidth);
		itemSize = host.GetFloatingSize();
		window.Height = itemSize.Height.ClampToRange(this.GetFloatingWindow()!.MinHeight, this.GetFloatingWindow()!.MaxHeight);

		// Set the default location based on the preferred docked item location
		if (host.GetPreferredDockedItemLocation() is { } point) {
			this.GetFloatingWindow()!.Left = point.X;
			this.GetFloatingWindow()!.Top = point.Y;
		}

		// This abstract method runs inside the base constructor, before any derived constructor
		// body, so overrides must not depend on derived-class fields.
		this.ApplyBorderlessStyle();
	}

	/// <summary>
	/// Starts dragging the floating window with the pointer of the specified event.
	/// </summary>
	/// <param name="e">An <see cref="PointerEventArgs"/> that contains the event data.</param>
	private void BeginDrag(PointerEventArgs e) {
		// Any earlier drag is ended first, so handlers and pointer capture are never doubled.
		this.ReleaseDragPointer(false);

		if (this.DockHost is null)
			return;

		if (this.DockSite is not { } dockSite)
			return;

		if (this.GetFloatingWindow() is not { } window)
			return;

		// Handle pointer changes on the dock site to move the floating window
		dockSite.PointerCaptureLost += this.DockSite_PointerReleased;
		dockSite.PointerMoved += this.DockSite_PointerMoved;
		dockSite.PointerReleased += this.DockSite_PointerReleased;

		// Calculate the difference in position
		var dragStartPoint = e.GetPosition(dockSite);
		// This stores the window-minus-pointer offset, not the pointer. A window at (100,50) with
		// the pointer at (130,60) stores (-30,-10); moving the pointer to (200,100) then places
		// the window at (170,90).
		this.dragStartPoint = new Point(window.Left - dragStartPoint.X, window.Top - dragStartPoint.Y);

		this.dragPointer = e.Pointer;
		// Capturing on the window keeps pointer events flowing for the whole drag.
		this.dragPointer.Capture(window);

		this.SetDragContext(dockSite.BeginDragContext(this));
		this.GetDragContext()!.AddChangedHandler(this.DragContext_Changed);
	}

	/// <summary>
	/// Called from the <see cref="DockSite"/> PointerReleased and PointerCaptureLost events.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event data.</param>
	private void DockSite_PointerReleased(object? sender, EventArgs e) {
		this.ReleaseDragPointer(true);
	}

	/// <summary>
	/// Called from the <see cref="DockSite"/> PointerMoved event.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event data.</param>
	private void DockSite_PointerMoved(object? sender, PointerEventArgs e) {
		if (sender is not DockSite dockSite)
			return;

		if (this.GetFloatingWindow() is not { } window)
			return;

		// Update the floating window position
		var position = e.GetPosition(dockSite);

		var bounds = window.LayoutBounds.WithX(position.X + this.dragStartPoint.X);
		bounds = bounds.WithY(position.Y + this.dragStartPoint.Y);
		// The adjusted bounds may differ from the raw pointer-derived position, so Left and Top
		// are taken from them.
		bounds = window.GetAdjustedBounds(bounds, ResizeOperation.Move);
		window.Left = bounds.X;
		window.Top = bounds.Y;

		// Notify the DockSite that it should handle positioning of drag surfaces
		dockSite.NotifyWindowDragMove(position);
	}

	/// <summary>
	/// Called when the drag context changes.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event data.</param>
	private void DragContext_Changed(object? sender, EventArgs e) {
		this.UpdatePreviewOpacity();
	}

	/// <summary>
	/// Called from the <see cref="FloatingWindowControl"/> LocationChanged event.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event data.</param>
	private void FloatingWindowControl_LocationChanged(object? sender, RoutedEventArgs e) {
		// Only the Normal state records the location, so a maximized position never overwrites the
		// host's floating location.
		if (this.GetFloatingWindow() is { } window && window.WindowState == WindowState.Normal)
			this.SyncFloatingLocation();

		// The canvas position follows Left and Top in every window state.
		this.ApplyLocation();
	}

	/// <summary>
	/// Called from the <see cref="FloatingWindowControl"/> SizeChanged event.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event data.</param>
	private void FloatingWindowControl_SizeChanged(object? sender, RoutedEventArgs e) {
		if (this.DockHost is not { } dockHost)
			return;

		if (this.GetFloatingWindow() is not { } window)
			return;

		// Only a Normal-state size is stored back into the host.
		if (window.WindowState == WindowState.Normal)
			dockHost.SetFloatingSize(window.Bounds.Size);
	}

	/// <summary>
	/// Called from the <see cref="FloatingWindowControl"/> StateChanged event.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event data.</param>
	private void FloatingWindowControl_StateChanged(object? sender, RoutedEventArgs e) {
		if (this.DockHost is { } dockHost) {
			if (this.GetFloatingWindow() is { } window)
				dockHost.OnFloatingWindowStateChanged(window.WindowState);
		}
	}

	/// <summary>
	/// Ends the drag operation and releases the <see cref="dragPointer"/>.
	/// </summary>
	/// <param name="isReleased">Whether the pointer was released.</param>
	private void ReleaseDragPointer(bool isReleased) {
		// The handler is removed before the context is dropped, so a finishing context no longer
		// reaches this window.
		if (this.GetDragContext() is { } dragContext)
			dragContext.RemoveChangedHandler(this.DragContext_Changed);
		this.SetDragContext(null);

		if (this.DockSite is { } dockSite) {
			// Remove handlers
			dockSite.PointerCaptureLost -= this.DockSite_PointerReleased;
			dockSite.PointerMoved -= this.DockSite_PointerMoved;
			dockSite.PointerReleased -= this.DockSite_PointerReleased;

			// The dock site receives isReleased and a callback that closes the host. Restarting a
			// drag or refreshing passes false.
			dockSite.EndDragContext(this, isReleased, () => this.CloseDockHost(isReleased));
		}

		if (this.dragPointer is { }) {
			this.dragPointer.Capture(null);
			this.dragPointer = null;
		}
	}

	/// <summary>
	/// Synchronizes the <see cref="DockHost"/> floating location with the location of the floating window.
	/// </summary>
	private void SyncFloatingLocation() {
		if (this.DockHost is { } dockHost)
			dockHost.SetFloatingLocation(this.GetWindowPosition());
	}

	/// <summary>
	/// Applies the location of the floating window to its canvas position.
	/// </summary>
	private void ApplyLocation() {
		if (this.GetFloatingWindow() is { } window) {
			Canvas.SetLeft(window, window.Left);
			Canvas.SetTop(window, window.Top);
		}
	}

	/// <summary>
	/// Gets the floating window control.
	/// </summary>
	/// <returns>The floating window control.</returns>
	internal FloatingWindowControl? GetFloatingWindow() => this.floatingWindowControl;

	/// <summary>
	/// Sets the specified <see cref="FloatingWindowControl"/> instance, updating the event handlers and bindings in the process.
	/// </summary>
	/// <param name="floatingWindowControl">The <see cref="FloatingWindowControl"/> instance to set.</param>
	internal void SetFloatingWindow(FloatingWindowControl? floatingWindowControl) {
		// Setting the same instance again is a no-op, which prevents double subscriptions.
		if (this.floatingWindowControl == floatingWindowControl)
			return;

		// Remove the previous instance's event handling
		if (this.floatingWindowControl is { } prevFloatingWindowControl) {
			prevFloatingWindowControl.LocationChanged -= this.FloatingWindowControl_LocationChanged;
			prevFloatingWindowControl.SizeChanged -= this.FloatingWindowControl_SizeChanged;
			prevFloatingWindowControl.StateChanged -= this.FloatingWindowControl_StateChanged;

			// Clearing the values removes the bindings set below, so the old control stops
			// following the host.
			prevFloatingWindowControl.ClearValue(WindowControl.IconProperty);
			prevFloatingWindowControl.ClearValue(WindowControl.IconTemplateProperty);
			prevFloatingWindowControl.ClearValue(WindowControl.TitleProperty);
		}

		this.floatingWindowControl = floatingWindowControl;

		// Attach the new instance's event handling
		if (floatingWindowControl is { }) {
			floatingWindowControl.LocationChanged += this.FloatingWindowControl_LocationChanged;
			floatingWindowControl.SizeChanged += this.FloatingWindowControl_SizeChanged;
			floatingWindowControl.StateChanged += this.FloatingWindowControl_StateChanged;
			// When no DockHost is set at this moment, the new control gets no title or icon
			// bindings.
			if (this.DockHost is { } dockHost) {
				floatingWindowControl.BindToProperty(WindowControl.IconProperty, dockHost, DockHost.IconProperty, BindingMode.OneWay);
				floatingWindowControl.BindToProperty(WindowControl.IconTemplateProperty, dockHost, DockHost.IconTemplateProperty, BindingMode.OneWay);
				floatingWindowControl.BindToProperty(WindowControl.TitleProperty, dockHost, DockHost.TitleProperty, BindingMode.OneWay);
			}
		}
	}

	/// <summary>
	/// Applies the size requested by the floating window opening event to the floating window.
	/// </summary>
	protected override void OnDetached() {
		if (this.DockHost is not { } dockHost)
			return;

		if (this.DockSite is not { } dockSite)
			return;

		if (this.GetFloatingWindow() is not { } window)
			return;

		// Maximized or minimized windows keep their size.
		if (window.WindowState != WindowState.Normal)
			return;

		var size = dockHost.GetFloatingSize();

		// Raise an event so that the size can be adjusted
		var eventArgs = new FloatingWindowOpeningEventArgs(dockHost) {
			Size = size
		};
		dockSite.OnFloatingWindowOpening(eventArgs);

		var requestedSize = eventArgs.Size;
		// A dimension is written only when the opening handler changed it noticeably, so tiny
		// floating-point differences cause no relayout.
		if (!size.Width.IsCloseTo(requestedSize.Width))
			window.Width = requestedSize.Width;
		if (!size.Height.IsCloseTo(requestedSize.Height))
			window.Height = requestedSize.Height;
	}

	/// <inheritdoc/>
	public override void Refresh() {
		this.ReleaseDragPointer(false);
	}

	/// <summary>
	/// Gets the context of the current drag operation.
	/// </summary>
	/// <returns>The context of the current drag operation, if any.</returns>
	protected DragContext? GetDragContext() => this.dragContext;

	/// <summary>
	/// Sets the context of the current drag operation.
	/// </summary>
	/// <param name="dragContext">The context of the current drag operation.</param>
	private void SetDragContext(DragContext? dragContext) {
		this.dragContext = dragContext;
	}

	/// <summary>
	/// Gets the position of the floating window.
	/// </summary>
	/// <returns>The position of the floating window.</returns>
	public Point GetWindowPosition() {
		if (this.GetFloatingWindow() is { } window)
			return new Point(window.Left, window.Top);

		// Without a window the position is (0,0).
		return default;
	}

	/// <summary>
	/// Sets the position of the floating window.
	/// </summary>
	/// <param name="position">The new position.</param>
	public void SetWindowPosition(Point position) {
		if (this.GetFloatingWindow() is { } window) {
			window.Left = position.X;
			window.Top = position.Y;
		}
	}

	/// <inheritdoc/>
	protected override void OnSiteChanged() {
		if (this.GetFloatingWindow() is not { } window)
			return;

		var dockSite = this.DockSite;
		// Content and host are cleared before unregistering. Detaching the control comes last and
		// unhooks its events and bindings.
		window.Content = null;
		this.DockHost = null;

		if (dockSite != null) {
			dockSite.UnregisterFloatingWindow(window);
		}

		this.SetFloatingWindow(null);
	}

	/// <inheritdoc/>
	protected override void OnDragRequested(PointerDragEventArgs e) {
		if (this.GetFloatingWindow() is not { } window)
			return;

		// An inactive window is shown and activated before the drag starts.
		if (!window.IsActive)
			this.ShowFloatingWindow(false, true, false);

		if (this.DockSite is not { } dockSite)
			return;

		if (e.GetSourceArgs() is not { } pointerArgs)
			return;

		// Apply any pending drag offset of the host
		var dragOffset = this.DockHost?.GetFloatingDragOffset();
		// A pending host offset is consumed once by resetting it to zero, then subtracted. Offset
		// (10,5) moves a window at (200,100) to (190,95).
		if (dragOffset is { } offset && offset != Vector.Zero) {
			this.DockHost!.SetFloatingDragOffset(Vector.Zero);
			if (offset.X != 0d)
				window.Left -= offset.X;
			if (offset.Y != 0d)
				window.Top -= offset.Y;
		}

		// The site is prepared before the drag context is created.
		dockSite.PrepareFloatingWindowDrag();
		this.BeginDrag(pointerArgs);
	}

	/// <inheritdoc/>
	protected override void OnWindowStateChanged() {
		if (this.DockHost is { } dockHost) {
			// Sync the desired window state
			if (this.GetFloatingWindow() is { } window && window.WindowState != dockHost.GetFloatingWindowState())
				window.WindowState = dockHost.GetFloatingWindowState();
		}
	}

	/// <inheritdoc/>
	protected override void OnPanelsChanged() {
		this.ApplyBorderlessStyle();
	}

	/// <summary>
	/// Updates the minimum and maximum size of the <see cref="FloatingWindowControl"/>.
	/// </summary>
	protected override void OnGuidesChanged() {
		if (this.DockHost is not { } dockHost)
			return;

		if (this.GetFloatingWindow() is not { } window)
			return;

		var border = window.BorderThickness;
		// 28 units are reserved for a title bar unless the host uses the Floating layout.
		var titleBarHeight = dockHost.LayoutKind != DockHostLayoutKind.Floating ? 28d : 0d;
		var minSize = dockHost.GetMinimumFloatingSize();
		var maxSize = dockHost.GetMaximumFloatingSize();
		var dockHostPadding = dockHost.Padding;
		// Border 1 on each side, no padding and a minimum width of 100 give 102, raised to the
		// floor of 136. The minimum height floor is 50.
		window.MinWidth = Math.Max(136d, border.Left + dockHostPadding.Left + minSize.Width + dockHostPadding.Right + border.Right);
		window.MinHeight = Math.Max(50d, border.Top + titleBarHeight + dockHostPadding.Top + minSize.Height + dockHostPadding.Bottom + border.Bottom);
		// The maximum is never allowed below the minimum.
		window.MaxWidth = Math.Max(window.MinWidth, border.Left + dockHostPadding.Left + maxSize.Width + dockHostPadding.Right + border.Right);
		window.MaxHeight = Math.Max(window.MinHeight, border.Top + titleBarHeight + dockHostPadding.Top + maxSize.Height + dockHostPadding.Bottom + border.Bottom);
	}

	/// <summary>
	/// Updates the opacity of the floating window while dragging.
	/// </summary>
	protected virtual void UpdatePreviewOpacity() {
	}

	/// <summary>
	/// Closes the <see cref="DockHost"/> when the drag operation has ended.
	/// </summary>
	/// <param name="isReleased">Whether the pointer was released.</param>
	protected virtual void CloseDockHost(bool isReleased) {
	}

	/// <inheritdoc/>
	public override void ShowFloatingWindow(bool snapToScreen, bool isActive, bool sizeToContent) {
		if (this.DockSite is not { } dockSite)
			return;

		if (this.GetFloatingWindow() is not { } window)
			return;

		// When sizing to content, the opening-size event and screen snapping are skipped.
		if (!sizeToContent) {
			this.OnDetached();

			if (snapToScreen && dockSite.IsFloatingWindowSnapToScreenEnabled)
				this.OnReset();
		}

		dockSite.RegisterFloatingWindow(window);

		if (sizeToContent) {
			// Size the window to its content
			window.UpdateLayout();
			// NaN clears the explicit size, so an unbounded Measure reports the natural size.
			// Ceiling rounds it up to whole units, e.g. 211.3 becomes 212.
			window.Width = double.NaN;
			window.Height = double.NaN;
			window.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			window.Width = Math.Ceiling(window.DesiredSize.Width);
			window.Height = Math.Ceiling(window.DesiredSize.Height);
		}
	}

	/// <summary>
	/// Keeps the floating window within the bounds of the <see cref="DockSite"/>.
	/// </summary>
	protected override void OnReset() {
		if (this.DockSite is not { } dockSite)
			return;

		if (this.GetFloatingWindow() is not { } window)
			return;

		// Calculate the max bounds relative to the control
		var maxBounds = new Rect(default, dockSite.Bounds.Size);

		// Adjust bounds for snapping
		var bounds = KeepRectInBounds(window.LayoutBounds, maxBounds, dockSite.FloatingWindowSnapToScreenThreshold);

		// Only noticeable changes are written, to avoid needless LocationChanged events.
		if (!window.Left.IsCloseTo(bounds.Left))
			window.Left = bounds.Left;
		if (!window.Top.IsCloseTo(bounds.Top))
			window.Top = bounds.Top;
	}

	/// <summary>
	/// Gets a reference to the floating window.
	/// </summary>
	/// <returns>A reference to the floating window.</returns>
	public override FloatingWindowControl? GetFloatingWindowControl() => this.GetFloatingWindow();
}
