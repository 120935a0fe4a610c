using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

namespace QuaneniaSoftware.Internal {
    internal class WindowDragHandler : WindowDragBase {
        private InputElement captureTarget;
        private IPointer     pointer;
        private PixelPoint?  currentPointerPosition;

        private IDisposable keyDownSubscription;
        private IDisposable keyUpSubscription;
        private bool        isDragging;
        private bool        isLeftCtrlDown;
        private bool        isLeftShiftDown;
        private bool        isRightCtrlDown;
        private bool        isRightShiftDown;
        private PixelPoint? startPointerPosition;
        private PixelPoint? startWindowPosition;

        internal WindowDragHandler(Window e, PointerPressedEventArgs l, PixelPoint? r) : base(e, l) {

            if (e.WindowState == WindowState.Maximized) {
                e.WindowState = WindowState.Normal;
            }

            startPointerPosition = r;
            StartDrag();
        }

        private void AttachHandlers() {
            pointer = GetPressedEventArgs().Pointer;
            captureTarget = pointer.Captured as InputElement;
            if (captureTarget == null) {
                Window e = DraggedWindow;
                if (e != null) {
                    captureTarget = e;
                    pointer.Capture(e);
                }
            }

            if (captureTarget != null) {
                captureTarget.PointerMoved           += OnPointerMoved;
                captureTarget.PointerReleased        += OnPointerReleased;
                captureTarget.PointerCaptureLost     += OnPointerCaptureLost;
            }
            keyDownSubscription = InputElement.KeyDownEvent.AddClassHandler<InputElement>(OnKeyDown, Avalonia.Interactivity.RoutingStrategies.Tunnel, true);
            keyUpSubscription = InputElement.KeyUpEvent.AddClassHandler<InputElement>(OnKeyUp, Avalonia.Interactivity.RoutingStrategies.Tunnel, true);
        }

        private void UpdateDrag(PointerEventArgs e) {
            PixelPoint? pointerPosition = UpdatePointerPosition(e);
            if (!pointerPosition.HasValue) {
                return;
            }
            PixelPoint currentPointer = pointerPosition.GetValueOrDefault();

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

            int  af = currentPointer.X - startPointer.X;
            int  ak = currentPointer.Y - startPointer.Y;
            PixelPoint @as = startWindow.WithX(startWindow.X + af);
            @as = @as.WithY(startWindow.Y + ak);

            PixelPoint y = window.Position;
            if (y.Equals(@as)) {
                return;
            }

            CurrentWindowScreenPosition = new PixelPoint?(@as);
            dragMovedCallback?.Invoke(this);
            window.Position = CurrentWindowScreenPosition.GetValueOrDefault(@as);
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

        private void OnKeyDown(InputElement e, KeyEventArgs l) {
            bool flag  = IsCtrlKeyDown;
            bool flag1 = IsShiftKeyDown;
            if (l.Key == Key.Escape) {
                l.Handled = true;
                StopDrag(true);
            }
            else if (l.Key == Key.LeftCtrl) {
                isLeftCtrlDown = true;
            }
            else if (l.Key == Key.RightCtrl) {
                isRightCtrlDown = true;
            }
            else if (l.Key == Key.LeftShift) {
                isLeftShiftDown = true;
            }
            else if (l.Key == Key.RightShift) {
                isRightShiftDown = true;
            }
            if (flag != IsCtrlKeyDown || flag1 != IsShiftKeyDown) {
                dragMovedCallback?.Invoke(this);
            }
        }

        private void OnKeyUp(InputElement e, KeyEventArgs l) {
            bool flag  = IsCtrlKeyDown;
            bool flag1 = IsShiftKeyDown;
            if (l.Key == Key.LeftCtrl) {
                isLeftCtrlDown = false;
            }
            else if (l.Key == Key.RightCtrl) {
                isRightCtrlDown = false;
            }
            else if (l.Key == Key.LeftShift) {
                isLeftShiftDown = false;
            }
            else if (l.Key == Key.RightShift) {
                isRightShiftDown = false;
            }
            if (flag != IsCtrlKeyDown || flag1 != IsShiftKeyDown) {
                dragMovedCallback?.Invoke(this);
            }
        }

        private void DetachHandlers() {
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
            if (!isDragging) {
                isDragging = true;
                if (!startPointerPosition.HasValue) {
                    startPointerPosition       = GetScreenPointerPosition(GetPressedEventArgs());
                }
                Canceled  = false;
                AttachHandlers();
                startWindowPosition = (DraggedWindow != null ? new PixelPoint? (DraggedWindow.Position) : null);
            }
        }

        private void StopDrag(bool e) {
            if (isDragging) {
                isDragging      = false;
                Canceled = e;
                DetachHandlers();
                if (DraggedWindow != null && startWindowPosition.HasValue && e) {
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

        protected override void Dispose(bool e) {
            if (e) {
                StopDrag(true);
            }
            base.Dispose(e);
        }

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
