using System;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.Internal {
    internal class DockGuideKey {
        private readonly DockGuideBase guide;
        private readonly Dock?         dockSide;
        private readonly DockGuide     target;

        public DockGuideKey(DockGuideBase dockGuide, DockGuide e, Dock? l) {
            guide = dockGuide;
            target = e ?? throw new ArgumentNullException("target");
            dockSide = l;
        }

        public DockGuideBase DockGuide {
            get {
                return guide;
            }
        }

        public override bool Equals(object e) {
            DockGuideKey l = e as DockGuideKey;
            if (l == null) {
                return false;
            }
            Dock dock = GetDock().GetValueOrDefault();
            Dock nullable = l.GetDock().GetValueOrDefault();
            if (dock == nullable & GetDock().HasValue == l.GetDock().HasValue && DockGuide == l.DockGuide && GetTarget() == l.GetTarget()) {
                return true;
            }
            return false;
        }

        public override int GetHashCode() {
            int hashCode = GetTarget().GetHashCode();
            Dock? nullable = GetDock();
            if (nullable.HasValue) {
                int hash  = hashCode;
                nullable = GetDock();
                hashCode = HashCode.Combine(hash, nullable.GetHashCode());
            }
            return hashCode;
        }

        public Dock? GetDock() {
            return dockSide;
        }

        public DockGuide GetTarget() {
            return target;
        }
    }
}
