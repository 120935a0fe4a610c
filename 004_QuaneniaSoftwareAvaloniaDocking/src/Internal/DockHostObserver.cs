using System;
using Avalonia;
using Avalonia.Controls;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.Internal {
    internal abstract class DockHostObserver : IDockHostOwner {
        protected internal readonly Logger Logger;

        protected abstract void OnDetached();
        public abstract void Refresh();
        protected abstract void OnSiteChanged();
        protected abstract void OnDragRequested(PointerDragEventArgs e);
        protected abstract void OnWindowStateChanged();
        protected abstract void OnPanelsChanged();
        protected abstract void OnGuidesChanged();
        public abstract void SetDragState(bool e, bool l, bool r);
        protected abstract void OnReset();
        protected DockHostObserver(DockHost e) {
            Logger = LoggerFactory.DefaultInstance.CreateLogger(GetType());
            DockHost = e ?? throw new ArgumentNullException("dockHost");
        }

        private void HandleStateChanged(object sender, EventArgs e) {
            OnStateChanged();
        }

        private void HandleSiteChanged(object sender, EventArgs e) {
            OnSiteChanged();
        }

        private void HandleDragRequested(object sender, PointerDragEventArgs e) {
            OnDragRequested(e);
        }

        private void HandlePanelsChanged(object sender, EventArgs e) {
            OnPanelsChanged();
        }

        private void HandleWindowStateChanged(object sender, EventArgs e) {
            OnWindowStateChanged();
        }

        private void HandleGuidesChanged(object sender, EventArgs e) {
            OnGuidesChanged();
        }

        public DockHost DockHost {
            get {
                return dockHost;
            }
            protected set {
                if (dockHost != value) {
                    if (dockHost != null) {
                        dockHost.RemoveStateChangedHandler(HandleStateChanged);
                        dockHost.RemoveSiteChangedHandler(HandleSiteChanged);
                        dockHost.DragRequested -= HandleDragRequested;
                        dockHost.RemovePanelsChangedHandler(HandlePanelsChanged);
                        dockHost.RemoveWindowStateChangedHandler(HandleWindowStateChanged);
                        dockHost.RemoveGuidesChangedHandler(HandleGuidesChanged);
                    }
                    dockHost = value;
                    if (dockHost != null) {
                        dockHost.AddStateChangedHandler(HandleStateChanged);
                        dockHost.AddSiteChangedHandler(HandleSiteChanged);
                        dockHost.DragRequested += HandleDragRequested;
                        dockHost.AddPanelsChangedHandler(HandlePanelsChanged);
                        dockHost.AddWindowStateChangedHandler(HandleWindowStateChanged);
                        dockHost.AddGuidesChangedHandler(HandleGuidesChanged);
                    }
                }
            }
        }

        public DockSite DockSite {
            get {
                return DockHost?.DockSite;
            }
        }

        public static Rect KeepRectInBounds(Rect e, Rect l, double r) {
            if (l.Width > 0d && l.Height > 0d) {
                r = Math.Max(20d, r);
                if (e.Right > l.Right) {
                    if (e.Left < l.Right) {
                        if (e.Left + r > l.Right) {
                            e = e.WithX(e.X + (l.Right - e.Left - r));
                        }
                    }
                    else {
                        e = e.WithX(e.X + (l.Right - e.Right));
                    }
                }
                if (e.Left < l.Left) {
                    if (e.Right > l.Left) {
                        if (e.Right - r < l.Left) {
                            e = e.WithX(e.X + (l.Left - e.Right + r));
                        }
                    }
                    else {
                        e = e.WithX(e.X + (l.Left - e.Left));
                    }
                }
                if (e.Bottom > l.Bottom) {
                    if (e.Top < l.Bottom) {
                        if (e.Top + r > l.Bottom) {
                            e = e.WithY(e.Y + (l.Bottom - e.Top - r));
                        }
                    }
                    else {
                        e = e.WithY(e.Y + (l.Bottom - e.Bottom));
                    }
                }
                if (e.Top < l.Top) {
                    if (e.Bottom > l.Top) {
                        if (e.Bottom - r < l.Top) {
                            e = e.WithY(e.Y + (l.Top - e.Bottom + r));
                        }
                    }
                    else {
                        e = e.WithY(e.Y + (l.Top - e.Top));
                    }
                }
            }
            return e;
        }

        protected virtual void OnStateChanged() {}
        public virtual Window GetOwnerWindow() {
            return null;
        }
        public virtual FloatingWindowControl GetFloatingWindowControl() {
            return null;
        }

        private DockHost         dockHost;
    }
}
