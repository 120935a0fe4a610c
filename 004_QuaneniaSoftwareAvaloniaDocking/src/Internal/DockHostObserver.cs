/*
 * Binds an observer to a DockHost by subscribing to the host's state, site, drag, panel,
 * window-state and guide notifications. Each notification is forwarded to a matching hook that
 * subclasses implement. Assigning DockHost moves every subscription from the old host to the new
 * one, so at most one host calls into the observer at a time. The static KeepRectInBounds helper
 * nudges a rectangle back until a minimum strip of it overlaps the given bounds.
 */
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
        public abstract void ShowFloatingWindow(bool snapToScreen, bool activate, bool sizeToContent);
        protected abstract void OnReset();
        protected DockHostObserver(DockHost dockHost) {
            // GetType() gives the runtime subclass, so log entries are tagged with the concrete
            // observer type rather than this base class.
            Logger = LoggerFactory.DefaultInstance.CreateLogger(GetType());
            // The assignment goes through the property setter, so subscriptions are attached
            // during construction. A subclass hook can therefore fire as soon as the host raises
            // an event, and a null host throws.
            DockHost = dockHost ?? throw new ArgumentNullException("dockHost");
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
                // Reassigning the current host is a no-op, which prevents each handler from being
                // added twice.
                if (dockHost != value) {
                    // The old host's handlers are removed before the field changes so that the old
                    // host stops calling into this observer. A null value only unsubscribes.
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
                // Null when there is no host.
                return DockHost?.DockSite;
            }
        }

        public static Rect KeepRectInBounds(Rect rect, Rect bounds, double minVisibleExtent) {
            // If the bounds have zero or negative width or height, the rectangle is returned
            // unchanged.
            if (bounds.Width > 0d && bounds.Height > 0d) {
                // Values below 20 are raised to 20; for example, a request of 5 still keeps 20
                // units visible.
                minVisibleExtent = Math.Max(20d, minVisibleExtent);
                if (rect.Right > bounds.Right) {
                    if (rect.Left < bounds.Right) {
                        // Worked example with bounds 0 to 100, rect X 95 and width 50, min 20:
                        // Right is 145 and Left 95 lies inside, but 95 + 20 exceeds 100, so X
                        // shifts by 100 - 95 - 20 = -15 to 80, leaving exactly 20 visible.
                        if (rect.Left + minVisibleExtent > bounds.Right) {
                            rect = rect.WithX(rect.X + (bounds.Right - rect.Left - minVisibleExtent));
                        }
                    }
                    else {
                        // The rect lies wholly past the right edge, so it is shifted until its
                        // right edge sits on bounds.Right.
                        rect = rect.WithX(rect.X + (bounds.Right - rect.Right));
                    }
                }
                // This is the mirror of the right-edge case; it runs after that check, so on a
                // rect wider than the bounds the left adjustment has the last word horizontally.
                if (rect.Left < bounds.Left) {
                    if (rect.Right > bounds.Left) {
                        if (rect.Right - minVisibleExtent < bounds.Left) {
                            rect = rect.WithX(rect.X + (bounds.Left - rect.Right + minVisibleExtent));
                        }
                    }
                    else {
                        rect = rect.WithX(rect.X + (bounds.Left - rect.Left));
                    }
                }
                // Vertical handling uses the same rules, with the bottom edge checked before the
                // top.
                if (rect.Bottom > bounds.Bottom) {
                    if (rect.Top < bounds.Bottom) {
                        if (rect.Top + minVisibleExtent > bounds.Bottom) {
                            rect = rect.WithY(rect.Y + (bounds.Bottom - rect.Top - minVisibleExtent));
                        }
                    }
                    else {
                        rect = rect.WithY(rect.Y + (bounds.Bottom - rect.Bottom));
                    }
                }
                if (rect.Top < bounds.Top) {
                    if (rect.Bottom > bounds.Top) {
                        if (rect.Bottom - minVisibleExtent < bounds.Top) {
                            rect = rect.WithY(rect.Y + (bounds.Top - rect.Bottom + minVisibleExtent));
                        }
                    }
                    else {
                        rect = rect.WithY(rect.Y + (bounds.Top - rect.Top));
                    }
                }
            }
            return rect;
        }

        /// <summary>
        /// Unlike the other hooks, a subclass does not have to override this one; the default
        /// ignores state changes.
        /// </summary>
        protected virtual void OnStateChanged() {}
        /// <summary>
        /// The base observer has no owner window or floating window control and returns null for
        /// both.
        /// </summary>
        public virtual Window GetOwnerWindow() {
            return null;
        }
        public virtual FloatingWindowControl GetFloatingWindowControl() {
            return null;
        }

        private DockHost         dockHost;
    }
}
