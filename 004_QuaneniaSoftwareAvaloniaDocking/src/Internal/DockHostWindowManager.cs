/*
 * Hosts a floating DockHost in a chromed window and keeps the window's state, chrome buttons,
 * taskbar visibility and focus in step with that host, while reporting window drags to the dock
 * site. Event handlers are moved from window to window in OnWindowChanged, so they follow
 * whichever window is current. A drag opens a context through DockSite.BeginFloatingWindowDrag,
 * each move feeds it pointer and offset data, and the stop either completes it with null on cancel
 * or asks the dock site to apply the float. The nested snapping window collects the bounds of
 * other dock host windows as snap targets and pulls moved or resized rectangles toward them.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Provides a windowing implementation used when a <see cref="DockHost"/> is floating.
/// </summary>
internal class DockHostWindowManager : DockHostWindowBase
{
	/// <summary>
	/// Last window position reported by a drag event; GetSavedPosition returns it, and it is
	/// cleared as soon as the drag stops.
	/// </summary>
	private PixelPoint? dragPauseDockHostWindowPosition;
	/// <summary>
	/// Drag context handed out by the dock site when a drag starts; it gets pointer and offset
	/// updates on each move and is completed with null and dropped when a drag is canceled.
	/// </summary>
	private DragContext? dragContext;
	/// <summary>
	/// Non-normal state the window had when ShowWindow forced it to Normal; RestoreWindowState
	/// applies it once and then clears it.
	/// </summary>
	private WindowState? savedWindowState;

	/// <summary>
	/// Initializes a new instance of the <see cref="DockHostWindowManager"/> class.
	/// </summary>
	/// <param name="dockHost">The <see cref="DockHost"/> to utilize.</param>
	[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
	public DockHostWindowManager(DockHost dockHost) : base(dockHost)
	{
		// With no window available, nothing is applied here; otherwise the window takes the host's
		// state and content before its buttons are configured.
		var w = this.GetWindow();
		if (w != null)
		{
			w.WindowState = dockHost.GetWindowState();
			w.Content = dockHost;
			this.UpdateWindowButtons();
		}
	}

	/// <summary>
	/// Moves are recorded as a position even when no drag context exists, so GetSavedPosition still
	/// follows the window.
	/// </summary>
	private void OnDragMoved(object? sender, WindowDragEventArgsBase e)
	{
		var dragContext = this.dragContext;
		if (dragContext != null)
		{
			dragContext.UpdatePointerPosition(e.GetPointerPosition());
			dragContext.UpdateOffset(e.GetOffset());
		}
		this.dragPauseDockHostWindowPosition = e.GetPosition();
	}

	/// <summary>
	/// A context is opened only when both a dock site and a dock host exist; otherwise later moves
	/// just record positions.
	/// </summary>
	private void OnDragStarted(object? sender, WindowDragEventArgsBase e)
	{
		var dockSite = this.DockSite;
		if ((dockSite != null) && (this.DockHost != null))
		{
			this.dragPauseDockHostWindowPosition = e.GetPosition();
			this.dragContext = dockSite.BeginFloatingWindowDrag(this);
		}
	}

	private void OnDragStopped(object? sender, DragCompletedEventArgs e)
	{
		// Cleared first so the saved position is null whether the drag was canceled or applied.
		this.dragPauseDockHostWindowPosition = null;

		// A canceled drag only ends the drag context
		if (e.IsCanceled() && (this.dragContext != null))
		{
			this.dragContext.Complete(null);
			this.dragContext = null;
			return;
		}

		// Handle the float request
		var dockSite = this.DockSite;
		// Reached for a finished drag and also for a canceled drag that had no context; in that
		// case the dock site is passed false.
		if (dockSite != null)
			dockSite.ApplyFloatingWindowDock(this, !e.IsCanceled(), null);
	}

	/// <summary>
	/// Acts only when the dock host has no title bar; otherwise the release is left alone. The
	/// event's Handled flag takes the result of ShowContextMenu on the first container found with a
	/// selected window.
	/// </summary>
	private void OnMouseReleased(object? sender, PointerReleasedEventArgs e)
	{
		var dockHost = this.DockHost;
		if ((dockHost == null) || dockHost.HasTitleBar())
			return;

		var toolWindowContainers = DockTreeHelper.GetDescendantNodes<ToolWindowContainer>(dockHost, null);
		if (toolWindowContainers == null)
			return;

		// Show the context menu of the first tool window container with a selected window
		foreach (var node in toolWindowContainers)
		{
			var toolWindowContainer = node.GetNode();
			var selectedWindow = (toolWindowContainer != null ? toolWindowContainer.SelectedWindow : null);
			if (selectedWindow != null)
			{
				// selectedWindow is only non-null when the container is, so the null-forgiving
				// operator holds here.
				e.Handled = toolWindowContainer!.ShowContextMenu();
				return;
			}
		}
	}

	/// <summary>
	/// Focus is moved in a later dispatcher pass at Input priority, and the window is checked again
	/// there because it may no longer be active by then.
	/// </summary>
	private void Window_Activated(object? sender, EventArgs e)
	{
		var w = this.GetWindow();
		if (w == null)
			return;

		Dispatcher.UIThread.InvokeAsync(() =>
		{
			if (!w.IsActive)
				return;

			// Move the focus into the dock host unless something inside the window already has it
			var activeElement = FocusHelper.GetFocusedElement(w);
			// Focus goes to the dock host when nothing is focused, when the window itself holds
			// focus, or when keyboard focus lies outside the window.
			var needsFocus = (activeElement == null) || (activeElement == w) || !w.IsKeyboardFocusWithin;
			if (needsFocus)
			{
				var dockHost = this.DockHost;
				if (dockHost != null)
					FocusHelper.Focus(dockHost);
			}
		}, DispatcherPriority.Input);
	}

	/// <summary>
	/// Creates the window used to present the <see cref="DockHost"/>.
	/// </summary>
	/// <returns>The newly created window.</returns>
	protected override ChromedWindow CreateChromedWindow() => new SnappingChromedWindow();

	/// <summary>
	/// Returns the window position recorded during the current drag operation.
	/// </summary>
	protected override PixelPoint? GetSavedPosition() => this.dragPauseDockHostWindowPosition;

	/// <summary>
	/// Applies the window state of the <see cref="DockHost"/> to the DockHost's window.
	/// </summary>
	protected override void SyncWindowState()
	{
		var dockHost = this.DockHost;
		if (dockHost == null)
			return;

		var window = this.GetWindow();
		if (window == null)
			return;

		// Matching states return early, so the window property is only written on a real change.
		if (window.WindowState == dockHost.GetWindowState())
			return;

		// A minimized window must remain reachable from the taskbar
		if (dockHost.GetWindowState() == WindowState.Minimized)
			window.ShowInTaskbar = true;

		window.WindowState = dockHost.GetWindowState();
	}

	/// <summary>
	/// Applies the <see cref="ChromedWindow"/>'s window chrome configuration.
	/// </summary>
	protected override void RefreshChrome()
	{
		this.UpdateWindowButtons();
	}

	/// <summary>
	/// Handlers are removed from the old window before being added to the new one, so a replaced
	/// window no longer drives this manager. Only SnappingChromedWindow exposes drag and
	/// mouse-release events; other window types get activation handling only.
	/// </summary>
	protected override void OnWindowChanged(Window oldWindow, Window newWindow)
	{
		if (oldWindow is not null)
		{
			oldWindow.Activated -= this.Window_Activated;

			if (oldWindow is SnappingChromedWindow oldChromedWindow)
			{
				oldChromedWindow.DragMoved -= this.OnDragMoved;
				oldChromedWindow.DragStarted -= this.OnDragStarted;
				oldChromedWindow.DragStopped -= this.OnDragStopped;
				oldChromedWindow.MouseReleased -= this.OnMouseReleased;
			}
		}

		if (newWindow is not null)
		{
			// Hook the window's activated event to get focus when it's clicked
			newWindow.Activated += this.Window_Activated;

			if (newWindow is SnappingChromedWindow dockHostWindow)
			{
				dockHostWindow.DragMoved += this.OnDragMoved;
				dockHostWindow.DragStarted += this.OnDragStarted;
				dockHostWindow.DragStopped += this.OnDragStopped;
				dockHostWindow.MouseReleased += this.OnMouseReleased;
			}
		}

		base.OnWindowChanged(oldWindow, newWindow);
	}

	/// <summary>
	/// The saved state is cleared before it is applied, so a second call does nothing, and it is
	/// dropped even when no window exists.
	/// </summary>
	protected override void RestoreWindowState()
	{
		if (!this.savedWindowState.HasValue)
			return;

		var windowState = this.savedWindowState.Value;
		this.savedWindowState = null;

		var dockHostWindow = this.GetWindow();
		if (dockHostWindow != null)
			dockHostWindow.WindowState = windowState;
	}

	/// <inheritdoc />
	public override void ShowWindow(bool snapToScreen, bool activate, bool sizeToContent)
	{
		var window = this.GetWindow();
		if (window == null)
			return;

		// Show in the normal state and remember any other state for restoring later
		if (window.WindowState == WindowState.Normal)
			this.savedWindowState = null;
		else
		{
			this.savedWindowState = window.WindowState;
			window.WindowState = WindowState.Normal;
		}

		// dockSite stays null when sizing to content, so snapping runs only for windows placed by
		// their floating bounds.
		DockSite? dockSite = null;
		if (sizeToContent)
			window.SizeToContent = SizeToContent.WidthAndHeight;
		else
		{
			this.ApplyFloatingBounds();
			dockSite = this.DockSite;
		}

		// Snap
		if (snapToScreen && (dockSite != null) && dockSite.IsFloatingWindowSnapToScreenEnabled)
			this.SnapToScreen();

		var dockHost = this.DockHost;
		if ((dockHost != null) && !dockHost.IsInitialized)
			dockHost.ApplyTemplate();

		// The owner is the window containing the dock site, used only when the dock host asks for
		// an owner window; otherwise the window is shown unowned.
		Window? owner = null;
		if ((dockHost != null) && dockHost.HasOwnerWindow())
		{
			var ownerDockSite = this.DockSite;
			if (ownerDockSite != null)
				owner = ownerDockSite.FindAncestorOfType<Window>(false);
		}

		window.ShowActivated = activate;
		if (owner == null)
			window.Show();
		else
			window.Show(owner);

		// After a non-activating show, ShowActivated is set back to true so only this show was
		// affected.
		if (activate)
			window.Activate();
		else
			window.ShowActivated = true;

		// Returning to Manual after the show keeps the measured size while later content changes
		// no longer resize the window.
		window.SizeToContent = SizeToContent.Manual;
	}

	/// <summary>
	/// Applies the taskbar setting of the <see cref="DockHost"/> to the wrapped <see cref="Window"/>.
	/// </summary>
	protected override void UpdateTaskbarVisibility()
	{
		var dockHostWindow = this.GetWindow();
		if (dockHostWindow == null)
			return;

		var dockHost = this.DockHost;
		if (dockHost != null)
			dockHostWindow.ShowInTaskbar = dockHost.GetShowInTaskbar();
	}

	/// <summary>
	/// Applies minimize, maximize, etc. options to the <see cref="ChromedWindow"/>.
	/// </summary>
	protected override void UpdateWindowButtons()
	{
		// Apply settings to window
		var dockHostWindow = this.GetWindow();
		// A missing window, host or site stops here, so neither the buttons, the close button nor
		// the taskbar setting are touched.
		if (dockHostWindow is null)
			return;

		var dockHost = this.DockHost;
		if (dockHost is null)
			return;

		var dockSite = this.DockSite;
		if (dockSite is null)
			return;

		dockHostWindow.IsTitleBarVisible = dockHost.HasTitleBar();

		// Only tabbed layouts take the minimize and maximize settings; other layouts keep whatever
		// the window has. Restore is allowed when either is, so minimize true and maximize false
		// give restore true.
		switch (dockHost.LayoutKind)
		{
			case DockHostLayoutKind.Tabbed:
			case DockHostLayoutKind.TrueTabbed:
				var isMinimizeButtonAllowed = dockSite.FloatingToolWindowContainersHaveMinimizeButtons;
				var isMaximizeButtonAllowed = dockSite.FloatingToolWindowContainersHaveMaximizeButtons;
				dockHostWindow.IsMinimizeButtonAllowed = isMinimizeButtonAllowed;
				dockHostWindow.IsMaximizeButtonAllowed = isMaximizeButtonAllowed;
				dockHostWindow.IsRestoreButtonAllowed = isMaximizeButtonAllowed || isMinimizeButtonAllowed;
				break;
			default:
				break;
		}

		// Just reflect the current state
		dockHostWindow.IsCloseButtonAllowed = dockHost.CanClose;

		this.UpdateTaskbarVisibility();
	}

	/// <inheritdoc />
	protected override void UpdateCloseButton()
	{
		// Just reflect the current state
		var dockHost = this.DockHost;
		if (dockHost == null)
			return;

		var dockHostWindow = this.GetWindow();
		if (dockHostWindow != null)
			dockHostWindow.IsCloseButtonAllowed = dockHost.CanClose;
	}

	/// <summary>
	/// Translates WM_SIZING arguments: lParam points at a RECT that can be read and written in
	/// place, and wParam names the edge being dragged.
	/// </summary>
	private abstract class NativeWindowHelper
	{
		public static PixelRect ReadPixelRect(nint lParam) => Marshal.PtrToStructure<NativeRect>(lParam).ToPixelRect();

		/// <summary>
		/// Any value outside the listed cases gives null, and the caller then leaves the rectangle
		/// unchanged.
		/// </summary>
		public static ResizeOperation? ToResizeOperation(nint wParam)
		{
			switch (wParam.ToInt32())
			{
				case 4: return ResizeOperation.ResizeTopLeft;
				case 3: return ResizeOperation.ResizeTop;
				case 5: return ResizeOperation.ResizeTopRight;
				case 2: return ResizeOperation.ResizeRight;
				case 8: return ResizeOperation.ResizeBottomRight;
				case 6: return ResizeOperation.ResizeBottom;
				case 7: return ResizeOperation.ResizeBottomLeft;
				case 1: return ResizeOperation.ResizeLeft;
				default: return null;
			}
		}

		/// <summary>
		/// RECT structure passed with WM_SIZING.
		/// </summary>
		internal struct NativeRect
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;

			/// <summary>
			/// Right and Bottom come from the computed edges of the PixelRect, so ToPixelRect
			/// recovers the size: X 10 and width 100 give Left 10 and Right 110, and back a width
			/// of 100.
			/// </summary>
			public static NativeRect FromPixelRect(PixelRect source)
			{
				var rect = new NativeRect();
				rect.Bottom = source.Bottom;
				rect.Left = source.X;
				rect.Right = source.Right;
				rect.Top = source.Y;
				return rect;
			}

			public readonly PixelRect ToPixelRect()
			{
				return new PixelRect(
					Left,
					Top,
					Right - Left,
					Bottom - Top
				);
			}
		}
	}

	/// <summary>
	/// Acts as its own snap target so the calculator can compare it with the other windows.
	/// </summary>
	private class SnappingChromedWindow : ChromedWindow, ISnapTarget
	{
		/// <summary>
		/// Offset from the window's top-left to the pointer, captured on the first move that has
		/// targets, so the grip point stays under the pointer while snapping.
		/// </summary>
		private PixelVector? initialDragMarkerPosition;
		/// <summary>
		/// Gap and snap distances are read from the dock site's magnetism settings each time
		/// targets are collected.
		/// </summary>
		private double gapDistance;
		private double dragSnapDistance;
		private List<ISnapTarget>? snapTargets;
		private bool workaroundMaximized;

		/// <param name="updatedDragLocation">The current drag location.</param>
		/// <param name="windowBounds">Current bounds of this floater.</param>
		/// <returns>Updated floater bounds.</returns>
		private Rect UpdateTargetBounds(PixelPoint updatedDragLocation, Rect windowBounds)
		{
			var result = windowBounds;
			if ((this.snapTargets == null) || (this.snapTargets.Count == 0))
				return result;

			if (this.initialDragMarkerPosition == null)
				this.initialDragMarkerPosition = (PixelVector)(updatedDragLocation - PixelPoint.FromPoint(windowBounds.Position, 1));

			var offset = this.initialDragMarkerPosition.Value;
			var candidateBounds = windowBounds.Translate(new Vector(
				updatedDragLocation.X - (windowBounds.X + offset.X),
				updatedDragLocation.Y - (windowBounds.Y + offset.Y)
			));

			var snappedBounds = SnapCalculator.DefaultBoundsCalculator(
				this.gapDistance, this.dragSnapDistance, this.snapTargets, this, candidateBounds
			);

			if (candidateBounds != snappedBounds)
				return candidateBounds.Translate(new Vector(snappedBounds.X - candidateBounds.X, snappedBounds.Y - candidateBounds.Y));

			return result;
		}

		/// <summary>
		/// Only the edges being dragged are passed to the snap calculator and rounded; the others
		/// keep their candidate values, so ResizeTopLeft changes left and top while right and
		/// bottom stay put.
		/// </summary>
		private Rect UpdateResizeBounds(ResizeOperation operation, Rect candidateBounds)
		{
			if ((this.snapTargets == null) || (this.snapTargets.Count == 0))
				return candidateBounds;

			double getBounds(Dock dir)
			{
				double closestTarget;
				switch (dir)
				{
					case Dock.Right:
						closestTarget = candidateBounds.Right;
						break;
					case Dock.Left:
						closestTarget = candidateBounds.Left;
						break;
					case Dock.Top:
						closestTarget = candidateBounds.Top;
						break;
					case Dock.Bottom:
						closestTarget = candidateBounds.Bottom;
						break;
					default:
						closestTarget = 0;
						break;
				}
				return Math.Round(
					SnapCalculator.GetDockDirectionBounds(
					this.gapDistance,
					this.dragSnapDistance,
					this.snapTargets,
					this,
					candidateBounds,
					closestTarget,
					dir
					)
				);
			}

			var left = candidateBounds.Left;
			var right = candidateBounds.Right;
			var top = candidateBounds.Top;
			var bottom = candidateBounds.Bottom;

			// Horizontal side first
			switch (operation)
			{
				case ResizeOperation.ResizeLeft:
				case ResizeOperation.ResizeTopLeft:
				case ResizeOperation.ResizeBottomLeft:
					left = getBounds(Dock.Left);
					break;
				case ResizeOperation.ResizeRight:
				case ResizeOperation.ResizeTopRight:
				case ResizeOperation.ResizeBottomRight:
					right = getBounds(Dock.Right);
					break;
			}

			// Vertical side next
			switch (operation)
			{
				case ResizeOperation.ResizeTop:
				case ResizeOperation.ResizeTopLeft:
				case ResizeOperation.ResizeTopRight:
					top = getBounds(Dock.Top);
					break;
				case ResizeOperation.ResizeBottom:
				case ResizeOperation.ResizeBottomLeft:
				case ResizeOperation.ResizeBottomRight:
					bottom = getBounds(Dock.Bottom);
					break;
			}

			return new Rect(left, top, right - left, bottom - top);
		}

		/// <summary>
		/// Resets first, so a missing host or site, or a snap distance that is not positive (NaN
		/// included), leaves snapTargets null and turns snapping off.
		/// </summary>
		private void RetrieveSnapTargets()
		{
			this.ResetDocking();

			var dockHost = this.Content as DockHost;
			if (dockHost == null)
				return;

			var dockSite = dockHost.DockSite;
			if (dockSite == null)
				return;

			this.gapDistance = dockSite.MagnetismGapDistance;
			this.dragSnapDistance = dockSite.MagnetismSnapDistance;
			if (!(this.dragSnapDistance > 0))
				return;

			// Snap against the windows of all other dock hosts
			this.snapTargets = new List<ISnapTarget>();
			// Each target copies its window's bounds now, so targets reflect positions at the
			// moment they are collected.
			foreach (var otherDockHost in dockSite.GetDockHosts())
			{
				if ((otherDockHost == null) || (otherDockHost == dockHost))
					continue;

				var window = otherDockHost.FindAncestorOfType<Window>(false);
				if (window != null)
					this.snapTargets.Add(new WindowSnapTarget(window));
			}
		}

		private void OnWindowWindowStateChanged(AvaloniaPropertyChangedEventArgs obj)
		{
			var windowState = this.WindowState;
			if (this.workaroundMaximized && (windowState != WindowState.Minimized))
			{
				this.workaroundMaximized = false;
				if (windowState == WindowState.Normal)
					this.SetCurrentValue(WindowStateProperty, WindowState.Maximized);
			}
		}

		private void ResetDocking()
		{
			this.snapTargets = null;
			this.initialDragMarkerPosition = null;
		}

		internal override void OnDragStarted(WindowDragEventArgs e)
		{
			this.RetrieveSnapTargets();
			base.OnDragStarted(e);
		}

		/// <summary>
		/// Missing pointer or window positions hand the move to the base class untouched.
		/// </summary>
		internal override void OnDragMove(WindowDragEventArgs e)
		{
			// Get the updated location
			var dragLocation = e.GetPosition();
			if (!dragLocation.HasValue)
			{
				base.OnDragMove(e);
				return;
			}
			var updatedDragLocation = dragLocation.Value;

			var windowLocation = e.GetWindowPosition();
			if (!windowLocation.HasValue)
			{
				base.OnDragMove(e);
				return;
			}
			var position = windowLocation.Value;

			// Get the current bounds
			var windowBounds = new Rect(
				new Point(position.X, position.Y),
				Bounds.Size
			);

			// Make snap calculations
			var candidateBounds = this.UpdateTargetBounds(updatedDragLocation, windowBounds);
			// A new position is set only when snapping changed the bounds.
			if (windowBounds != candidateBounds)
				e.SetNewPosition(PixelPoint.FromPoint(candidateBounds.Position, 1));

			base.OnDragMove(e);
		}

		internal override void OnDragStopped(WindowDragCompletedEventArgs e)
		{
			this.ResetDocking();
			base.OnDragStopped(e);
		}

		protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == WindowStateProperty)
				this.OnWindowWindowStateChanged(e);
		}

		/// <inheritdoc />
		protected override Type StyleKeyOverride => typeof(ChromedWindow);

		/// <inheritdoc />
		protected override nint WndProc(nint hWnd, uint msg, nint wParam, nint lParam, ref bool handled)
		{
			handled = false;
			if (msg != 0x0214)  // WM_SIZING
				return base.WndProc(hWnd, msg, wParam, lParam, ref handled);

			// Targets are loaded on the first WM_SIZING when none exist; nothing in the sizing
			// path clears them again.
			if (this.snapTargets == null)
				this.RetrieveSnapTargets();

			var sizingOperation = NativeWindowHelper.ToResizeOperation(wParam);
			if (sizingOperation.HasValue)
			{
				// The rectangle is read at scale 1 and written back into lParam only when snapping
				// changed it.
				var candidateSize = NativeWindowHelper.ReadPixelRect(lParam).ToRect(1);
				var updatedWindowSize = this.UpdateResizeBounds(sizingOperation.Value, candidateSize);
				if (candidateSize != updatedWindowSize)
					Marshal.StructureToPtr(NativeWindowHelper.NativeRect.FromPixelRect(PixelRect.FromRect(updatedWindowSize, 1)), lParam, false);
			}
			// Every WM_SIZING returns zero with handled left false, whether or not the rectangle
			// was changed.
			return IntPtr.Zero;
		}

		Rect ISnapTarget.Bounds => base.Bounds;
	}

	/// <summary>
	/// Bounds are fixed at construction from the window's screen position and its size converted
	/// with SizeToScreen; later moves of that window are not seen.
	/// </summary>
	private class WindowSnapTarget : ISnapTarget
	{
		public WindowSnapTarget(Window window)
		{
			this.Bounds = new Rect(
				window.Position.ToPoint(1),
				QuaneniaSoftware.UI.Avalonia.Controls.VisualExtensions.SizeToScreen(window, window.Bounds.Size).ToSize(1)
			);
		}

		public Rect Bounds { get; private set; }
	}
}
