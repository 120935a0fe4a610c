namespace QuaneniaSoftware.Internal {
    using QuaneniaSoftware.Extensions;
    using QuaneniaSoftware.UI.Avalonia.Animation;
    using QuaneniaSoftware.UI.Avalonia.Controls;
    using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
    using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
    using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
    using Avalonia;
    using Avalonia.Automation.Peers;
    using Avalonia.Controls;
    using Avalonia.Interactivity;
    using Avalonia.Layout;
    using Avalonia.Media;
    using Avalonia.Styling;
    using Avalonia.VisualTree;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// Draws dock guides and dock previews for the specified <see cref="DockHost"/>.
    /// </summary>
    internal class DockGuidePanel : Grid {
        private enum AnimationFlags {
            None = 0,
            Opacity = 1 << 0,
            Scale = 1 << 1
        }

        private readonly AnimationRunner FadeAnimator = new AnimationRunner();
        /// <summary>
        /// Loaded can fire again; this keeps the outer guides from animating in twice.
        /// </summary>
        private Boolean AreOuterGuidesInitialized;
        private readonly Boolean IsTargetingWindow;
        private readonly Boolean IsDirectlyDocking;
        private readonly Boolean IsFullDockingAllowed;
        private readonly Size UndockedWindowSize;
        private readonly DockHost DraggedDockHost;
        private readonly DockGuide? DraggedTarget;
        private DockGuide? focusedTarget;
        private DockGuideKey? guideContext;
        private readonly DockGuideCross DockGuideCross;
        private readonly DockGuideOuterBottom DockGuideOuterBottom;
        private readonly DockGuideOuterLeft DockGuideOuterLeft;
        private readonly DockGuideOuterRight DockGuideOuterRight;
        private readonly DockGuideOuterTop DockGuideOuterTop;
        private DockPreview PreviewCurrent;
        private DockPreview PreviewOld;
        private readonly DockHost TargetDockHost;
        private readonly Canvas Canvas;

        /// <summary>
        /// Initializes a new instance of the <see cref="DockGuidePanel"/> class.
        /// </summary>
        public DockGuidePanel(DockHost draggedDockHost, DockHost targetDockHost, Size undockedWindowSize, Boolean isTargetingWindow, Boolean supportsDocking, Boolean supportsFullDocking) {
            this.DraggedDockHost = draggedDockHost ?? throw new ArgumentNullException(nameof(draggedDockHost));
            this.TargetDockHost = targetDockHost ?? throw new ArgumentNullException(nameof(targetDockHost));
            this.UndockedWindowSize = undockedWindowSize;
            this.IsTargetingWindow = isTargetingWindow;
            this.IsDirectlyDocking = supportsDocking;
            this.IsFullDockingAllowed = supportsFullDocking;

            // Used to keep the dragged item, and a container holding only it, from becoming the
            // target.
            this.DraggedTarget = draggedDockHost.GetDeferredContent() as DockGuide;

            // The first element of the Children collection should be a Canvas that should hold
            // the dock guide cross, and allows adding geometry that shows the final target area
            this.Canvas = new Canvas();
            this.Children.Add(this.Canvas);
            // Previews start invisible and take no pointer input; the centered origin makes the
            // scale animation shrink toward the middle.
            this.PreviewCurrent = new DockPreview() { IsHitTestVisible = false, Opacity = 0, RenderTransform = new ScaleTransform(), RenderTransformOrigin = new RelativePoint(new Point(0.5, 0.5), RelativeUnit.Relative) };
            this.PreviewOld = new DockPreview() { IsHitTestVisible = false, Opacity = 0, RenderTransform = new ScaleTransform(), RenderTransformOrigin = new RelativePoint(new Point(0.5, 0.5), RelativeUnit.Relative) };
            this.Canvas.Children.Add(this.PreviewCurrent);
            // PreviewOld is added after PreviewCurrent and the cross after both; later children
            // draw on top.
            this.Canvas.Children.Add(this.PreviewOld);

            // Crosses
            this.DockGuideCross = new DockGuideCross() { Opacity = 0, RenderTransform = new ScaleTransform(), RenderTransformOrigin = new RelativePoint(new Point(0.5, 0.5), RelativeUnit.Relative) };
            this.Canvas.Children.Add(this.DockGuideCross);

            // Outer sides
            this.DockGuideOuterLeft = new DockGuideOuterLeft() { Target = targetDockHost, Opacity = 0, IsVisible = false, RenderTransform = new ScaleTransform(), RenderTransformOrigin = new RelativePoint(new Point(0.5, 0.5), RelativeUnit.Relative) };
            // Outer guides start hidden and are shown only by the Loaded handler below.
            this.Children.Add(this.DockGuideOuterLeft);
            this.DockGuideOuterTop = new DockGuideOuterTop() { Target = targetDockHost, Opacity = 0, IsVisible = false, RenderTransform = new ScaleTransform(), RenderTransformOrigin = new RelativePoint(new Point(0.5, 0.5), RelativeUnit.Relative) };
            this.Children.Add(this.DockGuideOuterTop);
            this.DockGuideOuterRight = new DockGuideOuterRight() { Target = targetDockHost, Opacity = 0, IsVisible = false, RenderTransform = new ScaleTransform(), RenderTransformOrigin = new RelativePoint(new Point(0.5, 0.5), RelativeUnit.Relative) };
            this.Children.Add(this.DockGuideOuterRight);
            this.DockGuideOuterBottom = new DockGuideOuterBottom() { Target = targetDockHost, Opacity = 0, IsVisible = false, RenderTransform = new ScaleTransform(), RenderTransformOrigin = new RelativePoint(new Point(0.5, 0.5), RelativeUnit.Relative) };
            this.Children.Add(this.DockGuideOuterBottom);

            // Other layout kinds attach no handler, so their outer guides stay hidden.
            switch (targetDockHost.LayoutKind) {
                case DockHostLayoutKind.Empty:
                case DockHostLayoutKind.CellPanel:
                case DockHostLayoutKind.TabGroup:
                case DockHostLayoutKind.Workspace:
                    // Show the outer guides once the panel is loaded
                    this.Loaded += (sender, e) => {
                        if (this.AreOuterGuidesInitialized) {
                            return;
                        }

                        DockGuide target = targetDockHost;
                        if (isTargetingWindow && target.HasDockGuides && target.SupportsOuterSideDock(draggedDockHost)) {
                            var kinds = DockGuideKinds.Outer;
                            var dockSite = target.DockSite;
                            if ((draggedDockHost is not null) && (dockSite is not null)) {
                                // The site filter may drop individual sides; only the sides that
                                // remain are shown.
                                kinds = dockSite.FilterDockGuideKinds(draggedDockHost, target, kinds);
                            }

                            if (kinds.HasFlag(DockGuideKinds.OuterLeft)) {
                                this.DockGuideOuterLeft.IsVisible = true;
                                this.AnimateControl(this.DockGuideOuterLeft, false, AnimationFlags.Opacity, 0.0, 1.0);
                            }
                            if (kinds.HasFlag(DockGuideKinds.OuterTop)) {
                                this.DockGuideOuterTop.IsVisible = true;
                                this.AnimateControl(this.DockGuideOuterTop, false, AnimationFlags.Opacity, 0.0, 1.0);
                            }
                            if (kinds.HasFlag(DockGuideKinds.OuterRight)) {
                                this.DockGuideOuterRight.IsVisible = true;
                                this.AnimateControl(this.DockGuideOuterRight, false, AnimationFlags.Opacity, 0.0, 1.0);
                            }
                            if (kinds.HasFlag(DockGuideKinds.OuterBottom)) {
                                this.DockGuideOuterBottom.IsVisible = true;
                                this.AnimateControl(this.DockGuideOuterBottom, false, AnimationFlags.Opacity, 0.0, 1.0);
                            }
                        }

                        // Set even when nothing was shown, so a later Loaded does not evaluate
                        // again.
                        this.AreOuterGuidesInitialized = true;
                    };
                    break;
            }
        }

        /// <summary>
        /// Animates the opacity of this panel.
        /// </summary>
        /// <param name="fade">Whether to fade in; otherwise, fade out.</param>
        internal void AnimateOpacity(Boolean fade) {
            // Starts from the current opacity, so reversing mid-fade continues without a jump.
            this.FadeAnimator.AnimateSetters(this,
                new SingleItemList<Setter>(new Setter(Visual.OpacityProperty, base.Opacity)),
                new SingleItemList<Setter>(new Setter(Visual.OpacityProperty, (fade ? 1.0 : 0.0))),
                (fade ? AnimationSettings.Instance.StandardEnterDuration : AnimationSettings.Instance.StandardExitDuration),
                (fade ? AnimationSettings.Instance.StandardEnterEasing : AnimationSettings.Instance.StandardExitEasing),
                null);
        }

        /// <summary>
        /// Animates a control.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="fadeOut"><see langword="true"/> to fade out; otherwise, <see langword="false"/> to fade in.</param>
        /// <param name="animationFlags">The animation flags.</param>
        /// <param name="fromOpacity">The starting opacity.</param>
        /// <param name="toOpacity">The ending opacity.</param>
        /// <param name="useInstantDuration"><see langword="true"/> to animate with an instant duration; otherwise, <see langword="false"/> to use a standard duration.</param>
        private void AnimateControl(Control control, Boolean fadeOut, AnimationFlags animationFlags, Double fromOpacity, Double toOpacity, Boolean useInstantDuration = false) {
            if (control == null) {
                throw new ArgumentNullException(nameof(control));
            }

            // Fading in grows from 92% to full size; fading out shrinks back to 92%.
            var fromScale = fadeOut ? 1.0 : 0.92;
            var toScale = fadeOut ? 0.92 : 1.0;
            var isAnimatingOpacity = animationFlags.HasFlag(AnimationFlags.Opacity);
            var isAnimatingScale = animationFlags.HasFlag(AnimationFlags.Scale);
            var site = this.GetTargetDockHost()?.DockSite;

            // Should be instant animation?
            var duration = useInstantDuration || (site is null) || !site.IsDockGuideAnimationEnabled || (animationFlags == AnimationFlags.None) ? AnimationSettings.Instance.InstantDuration : (fadeOut ? AnimationSettings.Instance.StandardExitDuration : AnimationSettings.Instance.StandardEnterDuration);

            // Do the animation
            ViewTransitions.RunTransition(control, duration, isAnimatingOpacity, isAnimatingScale, fromOpacity, toOpacity, fromScale, toScale);
        }

        /// <summary>
        /// Gets a <see cref="Geometry"/> that outlines a tabbed preview.
        /// </summary>
        /// <param name="rectangle">A <see cref="Rect"/> representing the target bounds for the geometry.</param>
        /// <param name="dock">The side on which the tab strip is placed.</param>
        /// <param name="tabStripSize">The tab strip size.</param>
        /// <returns>The <see cref="Geometry"/> with a tab outline.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static Geometry GetGeometryFor(Rect rectangle, Dock dock, Double tabStripSize) {
            // The tab is at most 30 long for left or right strips and 70 for top or bottom ones,
            // and never more than half the side. Example: Top with width 100 gives 50.
            Boolean isLargeEnough;
            Double tabLength;
            if ((dock == Dock.Left) || (dock == Dock.Right)) {
                // The rectangle must exceed the tab strip by more than 5, or a plain rectangle is
                // drawn.
                isLargeEnough = (rectangle.Width - tabStripSize) > 5.0;
                tabLength = Math.Min(30.0, rectangle.Height / 2.0);
            }
            else {
                isLargeEnough = (rectangle.Height - tabStripSize) > 5.0;
                tabLength = Math.Min(70.0, rectangle.Width / 2.0);
            }

            // Too small to show a tab
            if (!isLargeEnough) {
                return new RectangleGeometry() { Rect = rectangle };
            }

            switch (dock) {

                // For Left, the tab sticks out at the top of the left side
                case Dock.Left: return new PathGeometry() {
                    Figures = new PathFigures() { new PathFigure() { IsClosed=true, StartPoint = new Avalonia.Point(rectangle.Left, rectangle.Top),
                    Segments = new PathSegments() {
                        new LineSegment() { Point = new Avalonia.Point(rectangle.Right, rectangle.Top) },
                        new LineSegment() { Point = new Avalonia.Point(rectangle.Right, rectangle.Bottom) },
                        new LineSegment() { Point = new Avalonia.Point(rectangle.Left  + tabStripSize, rectangle.Bottom) },
                        new LineSegment() { Point = new Avalonia.Point(rectangle.Left  + tabStripSize, rectangle.Top + tabLength) },
                        new LineSegment() { Point = new Avalonia.Point(rectangle.Left,  rectangle.Top + tabLength) }
                } } } };

                // For Top, the tab sticks out at the left of the top side
                case Dock.Top: return new PathGeometry() {
                    Figures = new PathFigures() { new PathFigure() { IsClosed=true, StartPoint = new Avalonia.Point(rectangle.Left, rectangle.Top),
                        Segments = new PathSegments() {
                            new LineSegment() { Point = new Avalonia.Point(rectangle.Left + tabLength, rectangle.Top) },
                            new LineSegment() { Point = new Avalonia.Point(rectangle.Left + tabLength, rectangle.Top + tabStripSize) },
                            new LineSegment() { Point = new Avalonia.Point(rectangle.Right, rectangle.Top + tabStripSize) },
                            new LineSegment() { Point = new Avalonia.Point(rectangle.Right, rectangle.Bottom) },
                            new LineSegment() { Point = new Avalonia.Point(rectangle.Left, rectangle.Bottom) }
                        } } } };

                // For Right, the tab sticks out at the top of the right side
                case Dock.Right: return new PathGeometry() {
                    Figures = new PathFigures() { new PathFigure() { IsClosed=true, StartPoint = new Avalonia.Point(rectangle.Left, rectangle.Top),
                        Segments = new PathSegments() {
                            new LineSegment() { Point = new Avalonia.Point(rectangle.Right, rectangle.Top) },
                            new LineSegment() { Point = new Avalonia.Point(rectangle.Right, rectangle.Top + tabLength) },
                            new LineSegment() { Point = new Avalonia.Point(rectangle.Right - tabStripSize, rectangle.Top + tabLength) },
                            new LineSegment() { Point = new Avalonia.Point(rectangle.Right - tabStripSize, rectangle.Bottom) },
                            new LineSegment() { Point = new Avalonia.Point(rectangle.Left, rectangle.Bottom) }
                        } } } };

                // For Bottom, the tab sticks out at the left of the bottom side
                case Dock.Bottom:
                // Bottom and any unexpected value share the bottom outline.
                default: return new PathGeometry() {
                    Figures = new PathFigures() { new PathFigure() { IsClosed=true, StartPoint = new Avalonia.Point(rectangle.Left, rectangle.Top),
                        Segments = new PathSegments() {
                            new LineSegment() { Point = new Avalonia.Point(rectangle.Right, rectangle.Top) },
                            new LineSegment() { Point = new Avalonia.Point(rectangle.Right, rectangle.Bottom - tabStripSize) },
                            new LineSegment() { Point = new Avalonia.Point(rectangle.Left + tabLength, rectangle.Bottom - tabStripSize) },
                            new LineSegment() { Point = new Avalonia.Point(rectangle.Left + tabLength, rectangle.Bottom) },
                            new LineSegment() { Point = new Avalonia.Point(rectangle.Left, rectangle.Bottom) }
                        } } } };
            }
        }

        /// <summary>
        /// Gets the preview bounds inset by the preview's border thickness.
        /// </summary>
        /// <returns>The preview bounds.</returns>
        private Rect GetPreviewMargin(Rect previewRect) {
            // Insets by half the left border thickness. Example: thickness 2 on 100x50 gives (1,
            // 1, 98, 48). The size never goes below 0.
            var thickness = (this.PreviewCurrent is null) ? 0.0 : this.PreviewCurrent.BorderThickness.Left;

            return new Rect(
                previewRect.X + (thickness / 2.0),
                previewRect.Y + (thickness / 2.0),
                Math.Max(0, previewRect.Width - thickness),
                Math.Max(0, previewRect.Height - thickness));
        }

        /// <summary>
        /// Closes the current preview.
        /// </summary>
        private void ClosePreview() {
            // A null geometry fades out the shown preview without showing another.
            this.PlacePreview(0, 0, null);
        }

        /// <summary>
        /// Fades out the preview in progress, if any, and shows the new preview geometry.
        /// </summary>
        /// <param name="left">Location of the new preview, relative to the <see cref="Canvas"/> control.</param>
        /// <param name="top">Location of the new preview, relative to the <see cref="Canvas"/> control.</param>
        /// <param name="geometry">The new geometry to fade in, or <see langword="null"/> to show none.</param>
        private void PlacePreview(Double left, Double top, Geometry? geometry) {
            if ((this.PreviewCurrent is null) || (this.PreviewOld is null)) {
                return;
            }

            // Two previews take turns: the visible one fades out while the other one takes the new
            // geometry.
            if (this.PreviewCurrent.Opacity > 0) {
                // Fade out the visible preview and swap in the other one
                this.AnimateControl(this.PreviewCurrent, true, AnimationFlags.Opacity | AnimationFlags.Scale, (geometry is not null) ? 0.0 : 0.4, 0.0);

                var oldPreview = this.PreviewCurrent;
                this.PreviewCurrent = this.PreviewOld;
                this.PreviewOld = oldPreview;
            }

            // Place the preview on the Canvas
            Canvas.SetLeft(this.PreviewCurrent, left);
            Canvas.SetTop(this.PreviewCurrent, top);
            this.PreviewCurrent.Geometry = geometry;

            if (geometry is not null) {
                // Fade in new preview
                this.AnimateControl(this.PreviewCurrent, false, AnimationFlags.Opacity | AnimationFlags.Scale, 0.0, 0.4);
            }
        }

        /// <summary>
        /// Attempts to open a preview for the current guide context.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if a preview is open; otherwise, <see langword="false"/>.
        /// </returns>
        private Boolean AttemptOpenPreview() {
            // With a side: the host itself gets an edge preview, while tab groups, tab strip
            // targets and workspaces get a split preview. Without a side, the target gets an
            // attach preview.
            var target = this.GuideContext?.GetTarget();
            if (target is null) {
                return false;
            }

            var dock = this.GuideContext!.GetDock();
            if (dock.HasValue) {
                if (ReferenceEquals(target, this.GetTargetDockHost())) {
                    return this.OpenHostEdgePreview(dock.Value);
                }

                if ((target is DockTabGroup) || (target is IDockTabStripTarget)) {
                    return this.OpenSplitPreview(target as Control, dock.Value);
                }

                if (target is Workspace workspace) {
                    return this.OpenSplitPreview(workspace, dock.Value);
                }

                // Other targets with a side get no preview, and the caller then closes it.
                return false;
            }

            var control = target as Control;
            if (control is null) {
                return false;
            }

            return this.OpenAttachPreview(control);
        }

        /// <summary>
        /// Opens a preview for docking at an outer edge of the target <see cref="DockHost"/>.
        /// </summary>
        /// <param name="dock">The side to dock at.</param>
        /// <returns><see langword="true"/> if the preview has been placed; otherwise, <see langword="false"/>.</returns>
        private Boolean OpenHostEdgePreview(Dock dock) {
            // Check if the dock is there at all
            if (this.GetTargetDockHost()?.GetLayoutArea() is null) {
                return false;
            }

            var rect = GetHostEdgeRect(this.GetTargetDockHost(), dock, this.UndockedWindowSize);
            // The geometry is local to the preview; rect.X and rect.Y place it on the canvas.
            var previewRect = GetPreviewMargin(new Rect(0, 0, rect.Width, rect.Height));

            this.PlacePreview(rect.X, rect.Y, new RectangleGeometry() { Rect = previewRect });
            return true;
        }

        /// <summary>
        /// Opens a preview for docking beside the specified control.
        /// </summary>
        /// <param name="control">The target control.</param>
        /// <param name="dock">The side to dock at.</param>
        /// <returns><see langword="true"/> if the preview has been placed; otherwise, <see langword="false"/>.</returns>
        private Boolean OpenSplitPreview(Control? control, Dock dock) {
            var dockHost = this.GetTargetDockHost();
            if ((dockHost is null) || (control is null)) {
                return false;
            }

            var rect = GetSplitDropRect(dockHost, control, dock, this.UndockedWindowSize);
            var previewRect = GetPreviewMargin(new Rect(0, 0, rect.Width, rect.Height));

            this.PlacePreview(rect.X, rect.Y, new RectangleGeometry() { Rect = previewRect });
            return true;
        }

        /// <summary>
        /// Opens a preview for attaching into the specified control.
        /// </summary>
        /// <param name="control">The target control.</param>
        /// <returns><see langword="true"/> if the preview has been placed; otherwise, <see langword="false"/>.</returns>
        private Boolean OpenAttachPreview(Control control) {
            if (control is null) {
                return false;
            }

            // Without a transform the control is placed at the host's origin.
            var transform = control.TransformToVisual(this.GetTargetDockHost());
            var location = transform.HasValue ? transform.Value.Transform(default(Point)) : default(Point);
            var bounds = new Rect(location, control.Bounds.Size);
            var previewRect = GetPreviewMargin(new Rect(default(Point), bounds.Size));

            Geometry? geometry = null;
            if (control is IDockTabStripTarget tabStripTarget) {
                var tabStripSize = OrientedElementExtensions.GetSizeAscent((IOrientedElement)tabStripTarget, tabStripTarget.TabPanelSize);
                // A tab strip size that rounds to 0, as before it is measured, falls back to 20.
                if (tabStripSize.Round(2, RoundMode.Normal) == 0.0) {
                    // Use a default tab strip size
                    tabStripSize = 20.0;
                }

                geometry = GetGeometryFor(previewRect, tabStripTarget.TabStripPlacement, tabStripSize);
            }

            if (geometry is null) {
                geometry = new RectangleGeometry() { Rect = previewRect };
            }

            this.PlacePreview(bounds.X, bounds.Y, geometry);
            return true;
        }

        /// <summary>
        /// Gets or sets the target over which the dock guide cross is shown.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private DockGuide? FocusedTarget {
            get {
                return this.focusedTarget;
            }
            set {
                // The same target does nothing, so the cross animation is not restarted.
                if (ReferenceEquals(this.focusedTarget, value)) {
                    return;
                }

                // Hide the cross over the previous target
                if (this.focusedTarget is not null) {
                    // Switching straight to another target hides the cross instantly so it jumps;
                    // clearing the target fades it out.
                    this.AnimateControl(this.DockGuideCross, true, AnimationFlags.Opacity, 1.0, 0.0, value is not null);
                }

                this.focusedTarget = value;

                // When no guide kind is available, the cross stays hidden.
                if ((this.focusedTarget is Control targetControl) && this.UpdateDockGuideCross()) {
                    // Center the cross over the target
                    var center = new Point(Math.Round(targetControl.Bounds.Width / 2.0), Math.Round(targetControl.Bounds.Height / 2.0));
                    var transform = targetControl.TransformToVisual(this.GetTargetDockHost());
                    if (transform.HasValue) {
                        center = transform.Value.Transform(center);
                    }

                    // Measuring here yields DesiredSize before the next layout pass; the 1000 by
                    // 1000 bound caps the size it can report.
                    this.DockGuideCross.Measure(new Size(1000, 1000));
                    var left = center.X - Math.Round(this.DockGuideCross.DesiredSize.Width / 2.0);
                    var top = center.Y - Math.Round(this.DockGuideCross.DesiredSize.Height / 2.0);
                    Canvas.SetLeft(this.DockGuideCross, left);
                    Canvas.SetTop(this.DockGuideCross, top);

                    this.AnimateControl(this.DockGuideCross, false, AnimationFlags.Opacity, 0.0, 1.0);
                }
            }
        }

        /// <summary>
        /// Updates the guides of the dock guide cross for the focused target.
        /// </summary>
        /// <returns><see langword="true"/> if any guide is available; otherwise, <see langword="false"/>.</returns>
        private Boolean UpdateDockGuideCross() {
            var kinds = DockGuideKinds.None;
            var target = this.focusedTarget;
            if ((target is not null) && target.HasDockGuides) {
                var isContainerOrTabGroup = (target is DockGroupContainer) || (target is DockTabGroup);

                if (this.IsTargetingWindow && target.SupportsOuterSideDock(this.DraggedDockHost)) {
                    kinds |= DockGuideKinds.Outer;
                }

                // Inner guides are withheld from containers and tab groups unless full docking is
                // allowed.
                if ((!isContainerOrTabGroup || this.IsFullDockingAllowed) && this.IsTargetingWindow && target.SupportsInnerSideDock(this.DraggedDockHost)) {
                    kinds |= DockGuideKinds.Inner;
                }

                if (this.IsDirectlyDocking && target.SupportsAttach(this.DraggedDockHost)) {
                    kinds |= DockGuideKinds.Center;
                }

                var dockSite = target.DockSite;
                if ((this.DraggedDockHost is not null) && (dockSite is not null)) {
                    // The site filter runs last and may change any of the kinds chosen above.
                    kinds = dockSite.FilterDockGuideKinds(this.DraggedDockHost, target, kinds);
                }
            }

            // HasFlag with Outer needs all four side bits, so if the filter removes any one side,
            // outerTarget becomes null.
            var hasOuter = kinds.HasFlag(DockGuideKinds.Outer);
            var hasInner = kinds.HasFlag(DockGuideKinds.Inner);
            var hasCenter = kinds.HasFlag(DockGuideKinds.Center);
            var outerTarget = hasOuter ? this.focusedTarget : null;
            var innerTarget = hasInner ? this.focusedTarget : null;
            var centerTarget = hasCenter ? this.focusedTarget : null;

            // Outer guides of a container apply to its MDI host
            if (outerTarget is DockGroupContainer container) {
                // If the MDI host is not a DockGuide, the outer target becomes null.
                outerTarget = container.MdiHost as DockGuide;
            }

            this.DockGuideCross.ConfigureGuides(outerTarget, innerTarget, centerTarget, kinds);
            return hasOuter || hasInner || hasCenter;
        }

        /// <summary>
        /// Gets the preview rect for docking at an outer edge of a <see cref="DockHost"/>.
        /// </summary>
        /// <param name="dockHost">The target <see cref="DockHost"/>.</param>
        /// <param name="dock">The <see cref="Dock"/> into which we should attempt to open a guide.</param>
        /// <param name="undockedWindowSize">The size of the undocked floating host.</param>
        /// <returns>A <see cref="Rect"/> containing the target's X, Y, Width, and Height.</returns>
        public static Rect GetHostEdgeRect(DockHost? dockHost, Dock dock, Size undockedWindowSize) {
            var x = 0.0;
            var y = 0.0;
            var width = 200.0;
            var height = 200.0;

            if (dockHost?.GetLayoutArea() is not null) {
                var transform = dockHost.GetLayoutArea().TransformToVisual(dockHost);
                var relativePoint = transform.HasValue ? transform.Value.Transform(default(Point)) : default(Point);
                var bounds = new Rect(relativePoint, dockHost.GetLayoutArea().Bounds.Size);
                // Side docks take at most half the layout area, capped by the undocked size.
                // Example: area 800x600, undocked 300 wide, Right gives a width of 300 at x 500.
                // With no layout area the result is 200x200 at the origin.
                if ((dock is Dock.Left) || (dock is Dock.Right)) {
                    width = Math.Max(0, Math.Min(bounds.Width / 2, undockedWindowSize.Width));
                    height = bounds.Height;
                }
                else {
                    width = bounds.Width;
                    height = Math.Max(0, Math.Min(bounds.Height / 2, undockedWindowSize.Height));
                }

                switch (dock) {
                    case Dock.Bottom:
                        x = bounds.X;
                        y = bounds.Bottom - height;
                        break;
                    case Dock.Right:
                        x = bounds.Right - width;
                        y = bounds.Y;
                        break;
                    // Left, Top and any other value anchor at the layout area's origin.
                    default:
                        x = bounds.X;
                        y = bounds.Y;
                        break;
                }
            }
            return new Rect(x, y, width, height);
        }

        /// <summary>
        /// Gets the preview rect for docking beside a child of a <see cref="SplitContainer"/>.
        /// </summary>
        /// <param name="dockHost">The target <see cref="DockHost"/>.</param>
        /// <param name="targetSplitContainerChild">The control beside which we should attempt to open a guide.</param>
        /// <param name="dock">The <see cref="Dock"/> into which we should attempt to open a guide.</param>
        /// <param name="draggedTabGroupSize">The size of the dragged tab group.</param>
        /// <returns>A <see cref="Rect"/> containing the target's X, Y, Width, and Height.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static Rect GetSplitDropRect(DockHost? dockHost, Control? targetSplitContainerChild, Dock dock, Size draggedTabGroupSize) {
            var x = 0.0;
            var y = 0.0;
            var width = 200.0;
            var height = 200.0;

            if (dockHost is not null && targetSplitContainerChild is not null) {
                var isVerticalGuide = dock switch {
                    Dock.Left or Dock.Right => true,
                    _ => false
                };

                var orientation = isVerticalGuide ? Orientation.Horizontal : Orientation.Vertical;
                var splitContainer = SplitContainer.FindSplitContainerAndChild(targetSplitContainerChild)?.Item1;
                // Left/Right drops pair with a horizontal split container and Top/Bottom with a
                // vertical one. Only then is the preview placed between siblings.
                var isDropTargetSplitContainer = (splitContainer is not null) && splitContainer.Orientation == orientation;
                // Holds the child index (-1 when the container doesn't match), the column count,
                // and the previous and next nodes.
                var info = (isDropTargetSplitContainer) ? splitContainer!.GetDockedChildPosition(targetSplitContainerChild) : new Tuple<Int32, Int32, ContainerDockNode, ContainerDockNode>(-1, 0, null, null);
                var dropTargetSplitContainerChildIndex = info.Item1;
                var dropTargetSplitContainerColumnCount = info.Item2;
                var previousNode = info.Item3;
                var isPreviousWorkspace = previousNode?.ContainsWorkspace ?? false;
                var isNextWorkspace = info.Item4?.ContainsWorkspace ?? false;

                // Half the target child's size, floored.
                var draggedTabGroupActualSize = new Size(Math.Floor(targetSplitContainerChild.Bounds.Width / 2), Math.Floor(targetSplitContainerChild.Bounds.Height / 2));
                var splitContainerActualSize = (isDropTargetSplitContainer ? new Size(Math.Floor(splitContainer!.Bounds.Width / 2), Math.Floor(splitContainer.Bounds.Height / 2)) : draggedTabGroupActualSize);
                var workspace = dockHost.Workspace;
                // The workspace adds to the size only inside a matching split container; otherwise
                // it contributes 0.
                var workspaceActualSize = (isDropTargetSplitContainer && workspace is not null ? new Size(Math.Floor(workspace.Bounds.Width / 2), Math.Floor(workspace.Bounds.Height / 2)) : new Size(0, 0));
                var childTransform = targetSplitContainerChild.TransformToVisual(dockHost);
                var relativePoint = childTransform.HasValue ? childTransform.Value.Transform(new Point()) : new Point();
                var relativeBounds = new Rect(relativePoint, targetSplitContainerChild.Bounds.Size);
                var splitContainerRelativeBounds = relativeBounds;
                if (splitContainer is not null) {
                    var splitContainerTransform = splitContainer.TransformToVisual(dockHost);
                    splitContainerRelativeBounds = new Rect(splitContainerTransform.HasValue ? splitContainerTransform.Value.Transform(new Point()) : new Point(), splitContainer.Bounds.Size);
                }

                if ((dock is Dock.Left) || (dock is Dock.Right)) {
                    // Width is the smallest of half the container, half the child plus half the
                    // workspace, and the dragged size. Example: container 1000, child 400,
                    // workspace 600, dragged 350 give 350.
                    width = Math.Max(0, Math.Min(splitContainerActualSize.Width, Math.Min(draggedTabGroupActualSize.Width + workspaceActualSize.Width, draggedTabGroupSize.Width)));
                    height = relativeBounds.Height;
                }
                else {
                    width = relativeBounds.Width;
                    height = Math.Max(0, Math.Min(splitContainerActualSize.Height, Math.Min(draggedTabGroupActualSize.Height + workspaceActualSize.Height, draggedTabGroupSize.Height)));
                }

                // Position between siblings if the target is a child within a split container of the same orientation
                if (isDropTargetSplitContainer && dropTargetSplitContainerChildIndex != -1) {
                    switch (dock) {
                        case Dock.Bottom:
                            x = relativeBounds.X;
                            // For Bottom: past the last child the preview sits at the child's
                            // bottom edge. Otherwise it straddles the splitter by half its height,
                            // or moves fully past the splitter when the next node holds the
                            // workspace. The result is clamped inside the split container.
                            y = Math.Max(splitContainerRelativeBounds.Y, Math.Min(splitContainerRelativeBounds.Bottom - height, relativeBounds.Bottom - height + (dropTargetSplitContainerChildIndex >= dropTargetSplitContainerColumnCount - 1 ? 0.0 : isNextWorkspace ? dockHost.SplitterSize + height : Math.Round(height / 2))));
                            break;
                        case Dock.Left:
                            // For Left: on the first child the preview sits at the child's left
                            // edge. Otherwise it straddles the splitter by half its width, or lies
                            // wholly before the splitter when the previous node holds the
                            // workspace. Example: child X 300, width 100 gives x 250.
                            x = Math.Max(splitContainerRelativeBounds.X, Math.Min(splitContainerRelativeBounds.Right - width, relativeBounds.X - (dropTargetSplitContainerChildIndex == 0 ? 0.0 : isPreviousWorkspace ? width + dockHost.SplitterSize : Math.Round(width / 2))));
                            y = relativeBounds.Y;
                            break;
                        case Dock.Right:
                            x = Math.Max(splitContainerRelativeBounds.X, Math.Min(splitContainerRelativeBounds.Right - width, relativeBounds.Right - width + (dropTargetSplitContainerChildIndex >= dropTargetSplitContainerColumnCount - 1 ? 0.0 : isNextWorkspace ? dockHost.SplitterSize + width : Math.Round(width / 2))));
                            y = relativeBounds.Y;
                            break;
                        default:
                            x = relativeBounds.X;
                            y = Math.Max(splitContainerRelativeBounds.Y, Math.Min(splitContainerRelativeBounds.Bottom - height, relativeBounds.Y - (dropTargetSplitContainerChildIndex == 0 ? 0.0 : isPreviousWorkspace ? height + dockHost.SplitterSize : Math.Round(height / 2))));
                            break;
                    }
                }
                else {
                    switch (dock) {
                        case Dock.Bottom:
                            x = relativeBounds.X;
                            y = relativeBounds.Bottom - height;
                            break;
                        case Dock.Right:
                            x = relativeBounds.Right - width;
                            y = relativeBounds.Y;
                            break;
                        default:
                            x = relativeBounds.X;
                            y = relativeBounds.Y;
                            break;
                    }
                }
            }
            return new Rect(x, y, width, height);
        }

        /// <summary>
        /// Updates the dock guides and the preview for the specified location.
        /// </summary>
        /// <param name="point">The location, relative to this panel.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        public void UpdateGuides(Point point) {
            DockGuideBase? hitDockGuide = null;

            // Look for a visible dock guide under the point
            if (TopLevel.GetTopLevel(this) is not null) {
                // Only guides that are visible with opacity above 0 count, and for guides in the
                // cross, the cross must also be visible and opaque. The test uses bounds, so
                // IsHitTestVisible is not involved, and the first match wins.
                foreach (var dockGuide in this.GetVisualDescendants().OfType<DockGuideBase>().Where(x => x.IsVisible && (x.Opacity > 0) && ((x.FindAncestorOfType<DockGuideCross>() is not DockGuideCross dockGuideCross) || (dockGuideCross.IsVisible && (dockGuideCross.Opacity > 0))))) {
                    var location = dockGuide.TranslatePoint(default(Point), this);
                    if (location.HasValue) {
                        var guideBounds = new Rect(location.Value, dockGuide.Bounds.Size);
                        if (guideBounds.Contains(point)) {
                            hitDockGuide = dockGuide;
                            break;
                        }
                    }
                }
            }

            DockGuideKey? newGuideContext = null;
            if (hitDockGuide is not null) {
                var transform = this.TransformToVisual(hitDockGuide);
                var guidePoint = transform.HasValue ? transform.Value.Transform(point) : point;
                // The point is moved into the guide's coordinates so the guide can decide which
                // side it means.
                newGuideContext = hitDockGuide.GetGuideKey(guidePoint);
            }
            else {
                // The focused target changes only when no guide is hit, so the cross stays put
                // while the pointer moves onto its own guides.
                var target = DockTreeHelper.FindDockGuide(this.GetTargetDockHost(), point);
                if ((target is not null) && (this.DraggedTarget is not null)) {
                    if (ReferenceEquals(target, this.DraggedTarget)) {
                        // Can't target the dragged item itself
                        target = null;
                    }
                    else if ((this.DraggedTarget is DockingWindow draggedWindow) && ReferenceEquals(target, draggedWindow.ParentContainer) && (draggedWindow.ParentContainer.WindowsCore.Count == 1)) {
                        // Can't target the container that only holds the dragged window
                        target = null;
                    }
                }

                this.FocusedTarget = target;

                // Check for attaching over a tab strip or title bar
                if (this.IsDirectlyDocking && (newGuideContext is null) && (target is IDockTabStripTarget tabStripTarget)
                        && ((DockGuide)tabStripTarget).HasDockGuides && ((DockGuide)tabStripTarget).SupportsAttach(this.DraggedDockHost)) {
                    var kinds = DockGuideKinds.Center;
                    if (this.DraggedDockHost is not null) {
                        var dockSite = ((IDockTarget)tabStripTarget).DockSite;
                        if (dockSite is not null) {
                            kinds = dockSite.FilterDockGuideKinds(this.DraggedDockHost, tabStripTarget, kinds);
                        }
                    }

                    if (kinds.HasFlag(DockGuideKinds.Center) && (tabStripTarget is Control targetControl)) {
                        var transform = this.GetTargetDockHost().TransformToVisual(targetControl);
                        var targetPoint = transform.HasValue ? transform.Value.Transform(point) : point;
                        if (tabStripTarget.IsOverTitleBar(targetPoint) || tabStripTarget.IsOverTabStrip(targetPoint)) {
                            // A key with neither guide nor side opens the attach preview.
                            newGuideContext = new DockGuideKey(null, tabStripTarget, null);
                        }
                    }
                }
            }

            this.GuideContext = newGuideContext;
        }

        /// <summary>
        /// Creates the <see cref="AutomationPeer"/> for this control.
        /// </summary>
        /// <returns>A new <see cref="DockGuidePanelAutomationPeer"/> for this control.</returns>
        protected override AutomationPeer OnCreateAutomationPeer() {
            return new DockGuidePanelAutomationPeer(this);
        }

        /// <summary>
        /// Gets the target <see cref="DockHost"/>.
        /// </summary>
        /// <returns>The target <see cref="DockHost"/>.</returns>
        public DockHost GetTargetDockHost() {
            return this.TargetDockHost;
        }

        /// <summary>
        /// Gets the current guide context.
        /// </summary>
        public DockGuideKey? GuideContext {
            get {
                return this.guideContext;
            }
            private set {
                // No change when both are null or the keys are equal, so the preview is not
                // restarted on every pointer move.
                var isSame = (this.guideContext is null) && (value is null);
                if (!isSame && (this.guideContext is not null) && (value is not null)) {
                    isSame = this.guideContext.Equals(value);
                }

                if (!isSame) {
                    // The selection moves from the old guide to the new one.
                    if (this.guideContext?.DockGuide is not null) {
                        this.guideContext.DockGuide.IsSelected = false;
                    }

                    this.guideContext = value;
                    if (this.guideContext is not null) {
                        if (this.guideContext.DockGuide is not null) {
                            this.guideContext.DockGuide.IsSelected = true;
                        }

                        if (this.AttemptOpenPreview()) {
                            return;
                        }
                    }

                    // Reached when the context is cleared or no preview could be opened.
                    this.ClosePreview();
                }
            }
        }
    }
}
