/*
 * Identifies a dock guide by the combination of guide, target and optional dock side. It overrides
 * Equals and GetHashCode so that equal combinations behave as one key in hash-based collections.
 */
using System;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.Internal {
    internal class DockGuideKey {
        private readonly DockGuideBase guide;
        private readonly Dock?         dockSide;
        private readonly DockGuide     target;

        public DockGuideKey(DockGuideBase dockGuide, DockGuide guideTarget, Dock? side) {
            guide = dockGuide;
            // Only the target is required; a null guideTarget throws, but dockGuide and side may
            // be null.
            target = guideTarget ?? throw new ArgumentNullException("target");
            dockSide = side;
        }

        public DockGuideBase DockGuide {
            get {
                return guide;
            }
        }

        public override bool Equals(object obj) {
            DockGuideKey other = obj as DockGuideKey;
            if (other == null) {
                return false;
            }
            Dock dock = GetDock().GetValueOrDefault();
            Dock otherDock = other.GetDock().GetValueOrDefault();
            // GetValueOrDefault turns a null side into Dock's default value, so HasValue is also
            // compared to keep "no side" apart from that default side.
            if (dock == otherDock & GetDock().HasValue == other.GetDock().HasValue && DockGuide == other.DockGuide && GetTarget() == other.GetTarget()) {
                return true;
            }
            return false;
        }

        public override int GetHashCode() {
            // The hash covers only the target and side, which are part of what Equals compares, so
            // equal keys still hash alike; keys that differ only in guide share a hash.
            int hashCode = GetTarget().GetHashCode();
            Dock? dock = GetDock();
            if (dock.HasValue) {
                int hash  = hashCode;
                dock = GetDock();
                hashCode = HashCode.Combine(hash, dock.GetHashCode());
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
