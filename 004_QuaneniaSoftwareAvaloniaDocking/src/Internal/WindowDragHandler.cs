/*
 * Moves a window with the pointer, starting from a pointer-press event. The constructor
 * un-maximizes the window and starts the drag at once. Starting captures the pointer and records
 * where the pointer and window began. Each pointer move then sets the window position to the start
 * position plus the pointer's screen offset. Release ends the drag and keeps the new position,
 * while capture loss, Escape or Dispose cancel it and put the window back. Left and right Ctrl and
 * Shift are tracked separately, and the moved callback is also raised when the combined modifier
 * state flips.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

namespace QuaneniaSoftware.Internal {
    internal class WindowDragHandler : WindowDragBase {
        private InputElement captureTarget;
        private IPointer     pointer;
        /// <summary>
        /// Latest screen position sampled from a pointer move.
        /// </summary>
        private PixelPoint?  currentPointerPosition;

        private IDisposable keyDownSubscription;
        private IDisposable keyUpSubscription;
        private bool        isDragging;
        private bool        isLeftCtrlDown;
        private bool        isLeftShiftDown;
        private bool        isRightCtrlDown;
        private bool        isRightShiftDown;
        /// <summary>
        /// Screen point the pointer offset is measured from; the constructor may supply it,
        /// otherwise it comes from the press event or the first move.
        /// </summary>
        private PixelPoint? startPointerPosition;
        /// <summary>
        /// Window position at drag start, used as the base for every move and restored on cancel.
        /// </summary>
        private PixelPoint? startWindowPosition;

        internal WindowDragHandler(Window window, PointerPressedEventArgs pressedEventArgs, PixelPoint? startScreenPoint) : base(window, pressedEventArgs) {

            // The window is returned to normal first because StartDrag records its Position as the
            // starting point.
            if (window.WindowState == WindowState.Maximized) {
                window.WindowState = WindowState.Normal;
            }

            // A null startScreenPoint is filled in by StartDrag from the press event.
            startPointerPosition = startScreenPoint;
            StartDrag();
        }

        private void AttachHandlers() {
            pointer = GetPressedEventArgs().Pointer;
            // An element that already holds the capture keeps it; otherwise the window captures
            // the pointer so that move and release events keep arriving at it.
            captureTarget = pointer.Captured as InputElement;
            if (captureTarget == null) {
                Window window = DraggedWindow;
                if (window != null) {
                    captureTarget = window;
                    pointer.Capture(window);
                }
            }

            if (captureTarget != null) {
                captureTarget.PointerMoved           += OnPointerMoved;
                captureTarget.PointerReleased        += OnPointerReleased;
                captureTarget.PointerCaptureLost     += OnPointerCaptureLost;
            }
            // These are class handlers on every InputElement, on the tunnel route and including
            // handled events, so modifier and Escape keys are seen wherever focus is. The returned
            // subscriptions are disposed in DetachHandlers.
            keyDownSubscription = InputElement.KeyDownEvent.AddClassHandler<InputElement>(OnKeyDown, Avalonia.Interactivity.RoutingStrategies.Tunnel, true);
            keyUpSubscription = InputElement.KeyUpEvent.AddClassHandler<InputElement>(OnKeyUp, Avalonia.Interactivity.RoutingStrategies.Tunnel, true);
        }

        private void UpdateDrag(PointerEventArgs e) {
            // The position is stored even when no drag is active, so CurrentPointerScreenPosition
            // stays current.
            PixelPoint? pointerPosition = UpdatePointerPosition(e);
            if (!pointerPosition.HasValue) {
                return;
            }
            PixelPoint currentPointer = pointerPosition.GetValueOrDefault();

            // If no start point is known, the first move becomes the start and yields a zero
            // offset.
            if (!startPointerPosition.HasValue) {
                startPointerPosition = currentPointer;
            }
            if (!isDragging) {
                return;
            }

            PixelPoint  startPointer   = startPointerPosition.GetValueOrDefault();
            PixelPoint? windowPosition = startWindowPosition;
            if (!windowPosition.HasValue) {
                return;
            }
            PixelPoint startWindow = windowPosition.GetValueOrDefault();

            Window window = DraggedWindow;
            if (window == null) {
                return;
            }

            // Worked example: with the pointer starting at (100,100) and the window at (50,40), a
            // pointer at (130,90) gives a delta of (30,-10) and a new position of (80,30).
            int  deltaX = currentPointer.X - startPointer.X;
            int  deltaY = currentPointer.Y - startPointer.Y;
            PixelPoint newPosition = startWindow.WithX(startWindow.X + deltaX);
            newPosition = newPosition.WithY(startWindow.Y + deltaY);

            PixelPoint currentPosition = window.Position;
            // No callback is raised and no move is made when the window already sits at the
            // target.
            if (currentPosition.Equals(newPosition)) {
                return;
            }

            // The window is moved to whatever CurrentWindowScreenPosition holds after the callback
            // returns, falling back to the computed point if it is null.
            CurrentWindowScreenPosition = new PixelPoint?(newPosition);
            dragMovedCallback?.Invoke(this);
            window.Position = CurrentWindowScreenPosition.GetValueOrDefault(newPosition);
        }

        private void OnPointerCaptureLost(object sender, Avalonia.Input.PointerCaptureLostEventArgs e) {
            StopDrag(true);
        }

        private void OnPointerMoved(object sender, Avalonia.Input.PointerEventArgs e) {
            UpdateDrag(e);
        }

        private void OnPointerReleased(object sender, Avalonia.Input.PointerReleasedEventArgs e) {
            StopDrag(false);
        }

        private void OnKeyDown(InputElement sender, KeyEventArgs e) {
            bool wasCtrlKeyDown  = IsCtrlKeyDown;
            bool wasShiftKeyDown = IsShiftKeyDown;
            // Escape is marked handled and cancels the drag, which restores the start position.
            if (e.Key == Key.Escape) {
                e.Handled = true;
                StopDrag(true);
            }
            else if (e.Key == Key.LeftCtrl) {
                isLeftCtrlDown = true;
            }
            else if (e.Key == Key.RightCtrl) {
                isRightCtrlDown = true;
            }
            else if (e.Key == Key.LeftShift) {
                isLeftShiftDown = true;
            }
            else if (e.Key == Key.RightShift) {
                isRightShiftDown = true;
            }
            // The callback fires only when the combined state changes; for example, pressing
            // RightCtrl while LeftCtrl is already down does not fire it.
            if (wasCtrlKeyDown != IsCtrlKeyDown || wasShiftKeyDown != IsShiftKeyDown) {
                dragMovedCallback?.Invoke(this);
            }
        }

        private void OnKeyUp(InputElement sender, KeyEventArgs e) {
            bool wasCtrlKeyDown  = IsCtrlKeyDown;
            bool wasShiftKeyDown = IsShiftKeyDown;
            if (e.Key == Key.LeftCtrl) {
                isLeftCtrlDown = false;
            }
            else if (e.Key == Key.RightCtrl) {
                isRightCtrlDown = false;
            }
            else if (e.Key == Key.LeftShift) {
                isLeftShiftDown = false;
            }
            else if (e.Key == Key.RightShift) {
                isRightShiftDown = false;
            }
            // Same rule on release: letting go of one Ctrl key while the other is still held
            // raises nothing.
            if (wasCtrlKeyDown != IsCtrlKeyDown || wasShiftKeyDown != IsShiftKeyDown) {
                dragMovedCallback?.Invoke(this);
            }
        }

        private void DetachHandlers() {
            // Handlers come off before capture is released, and isDragging is already false at
            // that point, so any capture-lost notification caused by releasing cannot start a
            // second stop.
            if (captureTarget != null) {
                captureTarget.PointerMoved       -= OnPointerMoved;
                captureTarget.PointerReleased    -= OnPointerReleased;
                captureTarget.PointerCaptureLost -= OnPointerCaptureLost;
            }
            if (pointer != null) {
                pointer.Capture(null);
                pointer = null;
            }
            keyDownSubscription?.Dispose();
            keyUpSubscription?.Dispose();
        }

        private void StartDrag() {
            // The guard makes repeated starts no-ops.
            if (!isDragging) {
                isDragging = true;
                if (!startPointerPosition.HasValue) {
                    startPointerPosition       = GetScreenPointerPosition(GetPressedEventArgs());
                }
                Canceled  = false;
                AttachHandlers();
                // If the window is gone, the start position is null and UpdateDrag never moves
                // anything.
                startWindowPosition = (DraggedWindow != null ? new PixelPoint? (DraggedWindow.Position) : null);
            }
        }

        private void StopDrag(bool cancel) {
            // The guard makes StopDrag run once per drag, so Escape followed by capture loss
            // completes only once; the completed callback fires after handlers are detached and
            // any cancel restore is done.
            if (isDragging) {
                isDragging      = false;
                Canceled = cancel;
                DetachHandlers();
                if (DraggedWindow != null && startWindowPosition.HasValue && cancel) {
                    PixelPoint value = startWindowPosition.GetValueOrDefault();
                    DraggedWindow.Position = value;
                }
                dragCompletedCallback?.Invoke(this);
            }
        }

        private PixelPoint? UpdatePointerPosition(PointerEventArgs e) {
            currentPointerPosition = GetScreenPointerPosition(e);
            return currentPointerPosition;
        }

        public override PixelPoint? CurrentPointerScreenPosition {
            get {
                return currentPointerPosition;
            }
        }

        /// <summary>
        /// Disposing an active drag cancels it and restores the window's starting position; after a
        /// drag has ended this step does nothing.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                StopDrag(true);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// True while either Ctrl key is down, as tracked by the key handlers during the drag.
        /// </summary>
        public override bool IsCtrlKeyDown {
            get {
                return isLeftCtrlDown || isRightCtrlDown;
            }
        }

        public override bool IsShiftKeyDown {
            get {
                return isLeftShiftDown || isRightShiftDown;
            }
        }
    }
}
