/*
 * Gives an Avalonia window its own chrome: border template parts resize the window from its edges,
 * and a title bar part moves it and reports the drag through internal events. A left press on the
 * title bar opens a WindowDragManager session. The session's move callback raises DragMoved and
 * writes the handlers' chosen window position back into the session, and its completion ends the
 * drag. Separately, OnPositionChanged counts distinct position changes while no drag is active,
 * and on the fifth it raises DragStarted; a later pointer move without the left button, or session
 * completion, raises DragStopped. MoveTo hides its own moves from this detection, and border sizes
 * follow DragBorderThickness except when maximized.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Platform;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// A window with custom chrome.
/// </summary>
[TemplatePart("PART_DragBorderBottomLeftCorner", typeof(Border))]
[TemplatePart("PART_TitleBar", typeof(WindowTitleBar))]
[TemplatePart("PART_DragBorderTopRightCorner", typeof(Border))]
[TemplatePart("PART_DragBorderBottomRightCorner", typeof(Border))]
[TemplatePart("PART_DragBorderTopLeftCorner", typeof(Border))]
[TemplatePart("PART_DragBorderBottomSide", typeof(Border))]
[TemplatePart("PART_DragBorderLeftSide", typeof(Border))]
[TemplatePart("PART_DragBorderRightSide", typeof(Border))]
[TemplatePart("PART_DragBorderTopSide", typeof(Border))]
public class ChromedWindow : Window
{
    /// <summary>
    /// Gets the logger.
    /// </summary>
    protected internal readonly Logger _logger;

    /// <summary>
    /// Guards the position tracker in OnPositionChanged and ResetWindowTracking; StopDragging and
    /// OnSizeChanged reset the tracker without taking this lock.
    /// </summary>
    private readonly object _dragSourceLock = new object();
    /// <summary>
    /// Counts distinct position changes to decide that the window is being dragged; reset on size
    /// change, after MoveTo and when a drag stops.
    /// </summary>
    private readonly DragPointerTracker _windowPositionTracker = new DragPointerTracker();

    /// <summary>
    /// Set by StartDragging and cleared by StopDragging; while set, position changes are not
    /// sampled and each pointer move checks whether the left button is still down.
    /// </summary>
    private bool _isDragging;
    /// <summary>
    /// True only while MoveTo assigns Position, so that OnPositionChanged ignores the resulting
    /// change.
    /// </summary>
    private bool _isProgrammaticallyMoving;
    /// <summary>
    /// Created by StartDragSession; StopDragging reads its Canceled flag, then disposes it and
    /// clears it.
    /// </summary>
    private WindowDragSession? _dragSession;
    private WindowTitleBar? _titleBar;
    private Border? _dragBorderTopLeftCorner;
    private Border? _dragBorderTopRightCorner;
    private Border? _dragBorderBottomLeftCorner;
    private Border? _dragBorderBottomRightCorner;
    private Border? _dragBorderLeftSide;
    private Border? _dragBorderRightSide;
    private Border? _dragBorderTopSide;
    private Border? _dragBorderBottomSide;
    /// <summary>
    /// Subscribers added through AddStateChanged; invoked after the borders are resized on every
    /// WindowState change.
    /// </summary>
    private EventHandler? _stateChanged;
    /// <summary>
    /// Static, so it is shared by all instances: the window whose drag is in progress, set in
    /// StartDragging and cleared in StopDragging.
    /// </summary>
    private static ChromedWindow? _windowUnderDrag;

    /// <summary>Identifies the <see cref="DragBorderThickness"/> property.</summary>
    public static readonly StyledProperty<Thickness> DragBorderThicknessProperty =
        AvaloniaProperty.Register<ChromedWindow, Thickness>(
            nameof(DragBorderThickness),
            defaultValue: OperatingSystem.IsLinux() ? new Thickness(8) : new Thickness(0));

    /// <summary>Identifies the <see cref="IsCloseButtonAllowed"/> property.</summary>
    public static readonly StyledProperty<bool> IsCloseButtonAllowedProperty =
        AvaloniaProperty.Register<ChromedWindow, bool>(
            nameof(IsCloseButtonAllowed),
            defaultValue: true);

    /// <summary>Identifies the <see cref="IsMaximizeButtonAllowed"/> property.</summary>
    public static readonly StyledProperty<bool> IsMaximizeButtonAllowedProperty =
        AvaloniaProperty.Register<ChromedWindow, bool>(
            nameof(IsMaximizeButtonAllowed),
            defaultValue: true);

    /// <summary>Identifies the <see cref="IsMinimizeButtonAllowed"/> property.</summary>
    public static readonly StyledProperty<bool> IsMinimizeButtonAllowedProperty =
        AvaloniaProperty.Register<ChromedWindow, bool>(
            nameof(IsMinimizeButtonAllowed),
            defaultValue: true);

    /// <summary>Identifies the <see cref="IsRestoreButtonAllowed"/> property.</summary>
    public static readonly StyledProperty<bool> IsRestoreButtonAllowedProperty =
        AvaloniaProperty.Register<ChromedWindow, bool>(
            nameof(IsRestoreButtonAllowed),
            defaultValue: true);

    /// <summary>Identifies the <see cref="IsTitleBarVisible"/> property.</summary>
    public static readonly StyledProperty<bool> IsTitleBarVisibleProperty =
        AvaloniaProperty.Register<ChromedWindow, bool>(
            nameof(IsTitleBarVisible),
            defaultValue: true);

    /// <summary>Identifies the <see cref="TitleBarContentHorizontalAlignment"/> property.</summary>
    public static readonly StyledProperty<HorizontalAlignment> TitleBarContentHorizontalAlignmentProperty =
        AvaloniaProperty.Register<ChromedWindow, HorizontalAlignment>(
            nameof(TitleBarContentHorizontalAlignment),
            defaultValue: HorizontalAlignment.Left);

    /// <summary>Identifies the <see cref="TitleBarContentVerticalAlignment"/> property.</summary>
    public static readonly StyledProperty<VerticalAlignment> TitleBarContentVerticalAlignmentProperty =
        AvaloniaProperty.Register<ChromedWindow, VerticalAlignment>(
            nameof(TitleBarContentVerticalAlignment),
            defaultValue: VerticalAlignment.Center);

    /// <summary>Identifies the <see cref="TitleBarMinHeight"/> property.</summary>
    public static readonly StyledProperty<double> TitleBarMinHeightProperty =
        AvaloniaProperty.Register<ChromedWindow, double>(
            nameof(TitleBarMinHeight),
            defaultValue: 28d,
            validate: DoubleExtensions.IsNonnegative);

    /// <summary>
    /// Handlers may change WindowScreenPosition on the arguments; OnDragSessionMoved copies that
    /// value back into the session.
    /// </summary>
    internal event EventHandler<WindowDragEventArgs>? DragMoved;

    internal event EventHandler<WindowDragEventArgs>? DragStarted;

    internal event EventHandler<WindowDragCompletedEventArgs>? DragStopped;

    /// <summary>
    /// Raised only for right-button releases on the title bar that no other handler has already
    /// handled.
    /// </summary>
    internal event EventHandler<PointerReleasedEventArgs>? MouseReleased;

    /// <summary>
    /// Gets or sets the size of the resizing border around the window
    /// </summary>
    /// <value>
    /// <para>The <see cref="Thickness"/>.</para>
    /// <para>The default value is <c>0</c> on Windows and macOS, but <c>8</c> on Linux.</para>
    /// </value>
    public Thickness DragBorderThickness
    {
        get => GetValue(DragBorderThicknessProperty);
        set => SetValue(DragBorderThicknessProperty, value);
    }

    /// <summary>
    /// Gets or sets a value that determines whether the close button is allowed.
    /// </summary>
    /// <value>
    /// <para>The <see cref="bool"/>.</para>
    /// <para>The default value is <c>true</c>.</para>
    /// </value>
    public bool IsCloseButtonAllowed
    {
        get => GetValue(IsCloseButtonAllowedProperty);
        set => SetValue(IsCloseButtonAllowedProperty, value);
    }

    /// <summary>
    /// Gets or sets a value that determines whether the maximize button is allowed.
    /// </summary>
    /// <value>
    /// <para>The <see cref="bool"/>.</para>
    /// <para>The default value is <c>true</c>.</para>
    /// </value>
    public bool IsMaximizeButtonAllowed
    {
        get => GetValue(IsMaximizeButtonAllowedProperty);
        set => SetValue(IsMaximizeButtonAllowedProperty, value);
    }

    /// <summary>
    /// Gets or sets a value that determines whether the minimize button is allowed.
    /// </summary>
    /// <value>
    /// <para>The <see cref="bool"/>.</para>
    /// <para>The default value is <c>true</c>.</para>
    /// </value>
    public bool IsMinimizeButtonAllowed
    {
        get => GetValue(IsMinimizeButtonAllowedProperty);
        set => SetValue(IsMinimizeButtonAllowedProperty, value);
    }

    /// <summary>
    /// Gets or sets a value that determines whether the restore button is allowed.
    /// </summary>
    /// <value>
    /// <para>The <see cref="bool"/>.</para>
    /// <para>The default value is <c>true</c>.</para>
    /// </value>
    public bool IsRestoreButtonAllowed
    {
        get => GetValue(IsRestoreButtonAllowedProperty);
        set => SetValue(IsRestoreButtonAllowedProperty, value);
    }

    /// <summary>
    /// Gets or sets a value that determines whether the title bar is visible.
    /// </summary>
    /// <value>
    /// <para>The <see cref="bool"/>.</para>
    /// <para>The default value is <c>true</c>.</para>
    /// </value>
    public bool IsTitleBarVisible
    {
        get => GetValue(IsTitleBarVisibleProperty);
        set => SetValue(IsTitleBarVisibleProperty, value);
    }

    /// <summary>
    /// Gets or sets the horizontal alignment of the title bar content.
    /// </summary>
    /// <value>
    /// <para>The <see cref="HorizontalAlignment"/>.</para>
    /// <para>The default value is <c>Left</c>.</para>
    /// </value>
    public HorizontalAlignment TitleBarContentHorizontalAlignment
    {
        get => GetValue(TitleBarContentHorizontalAlignmentProperty);
        set => SetValue(TitleBarContentHorizontalAlignmentProperty, value);
    }

    /// <summary>
    /// Gets or sets the vertical alignment of the title bar content.
    /// </summary>
    /// <value>
    /// <para>The <see cref="VerticalAlignment"/>.</para>
    /// <para>The default value is <c>Center</c>.</para>
    /// </value>
    public VerticalAlignment TitleBarContentVerticalAlignment
    {
        get => GetValue(TitleBarContentVerticalAlignmentProperty);
        set => SetValue(TitleBarContentVerticalAlignmentProperty, value);
    }

    /// <summary>
    /// Gets or sets the minimum height of the title bar.
    /// </summary>
    /// <value>
    /// <para>The <see cref="double"/>.</para>
    /// <para>The default value is 28. The value must be greater than or equal to 0.0.</para>
    /// </value>
    public double TitleBarMinHeight
    {
        get => GetValue(TitleBarMinHeightProperty);
        set => SetValue(TitleBarMinHeightProperty, value);
    }

    /// <summary>
    /// Class handlers run for every instance: a thickness change resizes the drag borders, and a
    /// state change resizes them and notifies the StateChanged subscribers.
    /// </summary>
    static ChromedWindow()
    {
        DragBorderThicknessProperty.Changed.AddClassHandler<ChromedWindow>((x, _) => x.UpdateBorders());

        WindowStateProperty.Changed.AddClassHandler<ChromedWindow>((x, _) => x.HandleWindowStateChanged());
    }

    /// <inheritdoc/>
    public ChromedWindow()
    {
        // The logger is created for the runtime type, so a subclass logs under its own type.
        _logger = LoggerFactory.DefaultInstance.CreateLogger(GetType());

        // Every position change is fed into the drag detection in OnPositionChanged.
        PositionChanged += OnPositionChanged;

        // Windows only: registers WndProc as a message hook and removes it on Unloaded. The base
        // WndProc handles nothing, so subclasses override it to intercept messages.
        if (OperatingSystem.IsWindows())
        {
            Win32Properties.AddWndProcHookCallback(this, WndProc);

            Unloaded += OnSelfUnloaded;
        }
    }

    /// <summary>
    /// Internal add and remove pair for the private StateChanged delegate that
    /// HandleWindowStateChanged invokes.
    /// </summary>
    internal void AddStateChanged(EventHandler value)
    {
        _stateChanged += value;
    }

    internal void RemoveStateChanged(EventHandler value)
    {
        _stateChanged -= value;
    }

    /// <inheritdoc />
    protected override void ArrangeCore(Rect finalRect)
    {
        base.ArrangeCore(finalRect);

        // On Linux, in Normal state, the current Position is assigned to itself after every
        // arrange; when X is 0 this step is skipped.
        if (OperatingSystem.IsLinux() && WindowState == WindowState.Normal && Position.X != 0)
            Position = Position;
    }

    /// <summary>
    /// Moves the window to the specified position.
    /// </summary>
    /// <param name="position">The position.</param>
    public void MoveTo(PixelPoint position)
    {
        // Moving to the current position returns early, so the tracker is not reset.
        if (Position == position)
            return;

        // Set before the assignment, so a PositionChanged raised during it returns early in
        // OnPositionChanged.
        _isProgrammaticallyMoving = true;

        try
        {
            Position = position;
        }
        finally
        {
            // Cleared in finally even if the assignment throws. The tracker is then reset so that
            // samples from before the move do not count toward the five that start a drag.
            _isProgrammaticallyMoving = false;
            ResetWindowTracking();
        }
    }

    /// <inheritdoc/>
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);

        // The TitleBar setter unhooks the previous template's bar and hooks the new one. A missing
        // part yields null, which every setter accepts.
        TitleBar = e.NameScope.Find<WindowTitleBar>("PART_TitleBar");

        // Each border setter detaches the press handler from the old border, then sets up the new
        // one with its cursor and edge tag.
        DragBorderTopLeftCorner = e.NameScope.Find<Border>("PART_DragBorderTopLeftCorner");
        DragBorderTopRightCorner = e.NameScope.Find<Border>("PART_DragBorderTopRightCorner");
        DragBorderBottomLeftCorner = e.NameScope.Find<Border>("PART_DragBorderBottomLeftCorner");
        DragBorderBottomRightCorner = e.NameScope.Find<Border>("PART_DragBorderBottomRightCorner");
        DragBorderLeftSide = e.NameScope.Find<Border>("PART_DragBorderLeftSide");
        DragBorderRightSide = e.NameScope.Find<Border>("PART_DragBorderRightSide");
        DragBorderTopSide = e.NameScope.Find<Border>("PART_DragBorderTopSide");
        DragBorderBottomSide = e.NameScope.Find<Border>("PART_DragBorderBottomSide");

        // Runs after all parts are found, because UpdateBorders reads the properties just
        // assigned.
        UpdateBorders();
    }

    /// <summary>
    /// Raises the <see cref="DragMoved"/> event.
    /// </summary>
    /// <param name="eventArgs">The event arguments.</param>
    internal virtual void OnDragMove(WindowDragEventArgs eventArgs)
    {
        DragMoved?.Invoke(this, eventArgs);
    }

    /// <summary>
    /// Raises the <see cref="DragStarted"/> event.
    /// </summary>
    /// <param name="eventArgs">The event arguments.</param>
    internal virtual void OnDragStarted(WindowDragEventArgs eventArgs)
    {
        DragStarted?.Invoke(this, eventArgs);
    }

    /// <summary>
    /// Raises the <see cref="DragStopped"/> event.
    /// </summary>
    /// <param name="eventArgs">The event arguments.</param>
    internal virtual void OnDragStopped(WindowDragCompletedEventArgs eventArgs)
    {
        DragStopped?.Invoke(this, eventArgs);
    }

    /// <inheritdoc/>
    protected override void OnPointerMoved(PointerEventArgs e)
    {
        if (_isDragging)
        {
            // During a drag, any pointer move without the left button pressed ends the drag, so a
            // release this window never saw still stops it.
            var point = e.GetCurrentPoint(this);
            var props = point.Properties;

            if (!props.IsLeftButtonPressed)
                StopDragging();
        }

        base.OnPointerMoved(e);
    }

    /// <inheritdoc />
    protected override void OnSizeChanged(SizeChangedEventArgs e)
    {
        // A resize from a top or left edge also moves the position. Resetting here restarts the
        // count so that those moves do not add up to a drag.
        _windowPositionTracker.Reset();

        base.OnSizeChanged(e);
    }

    /// <inheritdoc />
    protected virtual IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        // The default hook leaves every message unhandled and returns zero.
        handled = false;
        return IntPtr.Zero;
    }

    /// <summary>
    /// Raises the <see cref="MouseReleased"/> event.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    internal virtual void RaiseMouseReleased(PointerReleasedEventArgs e)
    {
        MouseReleased?.Invoke(this, e);
    }

    /// <summary>
    /// Starts a drag session for moving the window.
    /// </summary>
    /// <param name="e">The pointer event arguments.</param>
    /// <param name="startPosition">The optional start position.</param>
    internal void StartDragSession(PointerPressedEventArgs e, PixelPoint? startPosition)
    {
        // Registers this window's move and completion callbacks on the new session and keeps the
        // session in _dragSession.
        _dragSession = WindowDragManager.BeginDrag(this, e, startPosition)
            .OnDragMove(OnDragSessionMoved)
            .OnDragComplete(OnDragSessionCompleted);
    }

    /// <summary>
    /// Sets the size of a drag border and shows it only when it has a positive size.
    /// </summary>
    /// <param name="border">The border.</param>
    /// <param name="width">The optional width.</param>
    /// <param name="height">The optional height.</param>
    internal static void ApplyBorderSize(Border? border, double? width, double? height)
    {
        // A null border is ignored. For example, width null and height 8 sets only Height and
        // shows the border; width 0 and height 0 hides it and leaves its previous size unchanged.
        if (border != null)
        {
            var visible = false;

            if (width is > 0d)
            {
                visible = true;
                border.Width = width.Value;
            }

            if (height is > 0d)
            {
                visible = true;
                border.Height = height.Value;
            }

            // Visible only if at least one dimension is positive, so a zero or negative thickness
            // hides the border instead of sizing it to zero.
            border.IsVisible = visible;
        }
    }

    private void OnSelfUnloaded(object? sender, RoutedEventArgs e)
    {
        // Removes the hook that the constructor added on Windows.
        Win32Properties.RemoveWndProcHookCallback(this, WndProc);
    }

    private void OnDragSessionMoved(WindowDragSession session)
    {
        // Copies the session's key states and its pointer and window positions into arguments that
        // handlers can modify.
        WindowDragEventArgs eventArgs = new()
        {
            IsCtrlKeyDown = session.IsCtrlKeyDown,
            IsShiftKeyDown = session.IsShiftKeyDown,
            PointerScreenPosition = session.CurrentPointerScreenPosition,
            WindowScreenPosition = session.CurrentWindowScreenPosition,
        };

        OnDragMove(eventArgs);

        // Writes back the possibly changed window position, so a DragMoved handler can redirect
        // where the session places the window.
        session.CurrentWindowScreenPosition = eventArgs.WindowScreenPosition;
    }

    private void OnDragSessionCompleted(WindowDragSession session)
    {
        // Ends the drag through StopDragging, which does nothing unless _isDragging is set.
        StopDragging();
    }

    private void OnDragBarPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // Only unhandled right-button releases are passed on as MouseReleased.
        if (!e.Handled && e.InitialPressMouseButton == MouseButton.Right)
        {
            RaiseMouseReleased(e);
        }
    }

    private void StartDragging()
    {
        // The guard means DragStarted is raised once per drag, however many position samples
        // follow.
        if (_isDragging)
            return;

        _isDragging = true;
        SetCurrentDragSource(this);

        // The pointer position comes from the current session, and is null when no session exists.
        WindowDragEventArgs eventArgs = new()
        {
            PointerScreenPosition = _dragSession?.CurrentPointerScreenPosition,
        };

        OnDragStarted(eventArgs);
    }

    private void StopDragging()
    {
        if (!_isDragging)
            return;

        // The state is cleared before DragStopped is raised, so handlers already see the drag as
        // ended.
        _isDragging = false;
        SetCurrentDragSource(null);
        _windowPositionTracker.Reset();

        var canceled = false;

        if (_dragSession != null)
        {
            // Canceled is read before Dispose, and the session is dropped so that the next drag
            // starts a fresh one.
            canceled = _dragSession.Canceled;
            _dragSession.Dispose();
            _dragSession = null;
        }

        WindowDragCompletedEventArgs eventArgs = new()
        {
            Canceled = canceled,
        };

        OnDragStopped(eventArgs);
    }

    private void OnPositionChanged(object? sender, PixelPointEventArgs e)
    {
        // Changes before the window is loaded and changes made by MoveTo are not counted.
        if (!IsLoaded || _isProgrammaticallyMoving)
            return;

        var isWindowMoving = false;
        PixelPoint? firstPosition;

        lock (_dragSourceLock)
        {
            // Sampling stops once a drag is active, so isWindowMoving stays false and
            // StartDragging is not called again.
            if (!_isDragging)
                _windowPositionTracker.TrackPosition(e, out isWindowMoving);

            firstPosition = _windowPositionTracker.GetFirstPosition();
        }

        // Example: distinct positions (100,100), (102,100), (104,101), (106,101) and (108,102)
        // arrive. The fifth sets isWindowMoving, the first position is present, and the drag
        // starts.
        if (firstPosition.HasValue && isWindowMoving)
        {
            StartDragging();
        }
    }

    /// <summary>
    /// Resets the tracker under the same lock that OnPositionChanged uses.
    /// </summary>
    private void ResetWindowTracking()
    {
        lock (_dragSourceLock)
        {
            _windowPositionTracker.Reset();
        }
    }

    /// <summary>
    /// Attaches or detaches the shared resize press handler; a null border is ignored.
    /// </summary>
    private void UpdateBorder(Border? border, bool isAttached)
    {
        if (border == null)
            return;

        if (isAttached)
            border.PointerPressed += OnAnyDragBorderPointerPressed;
        else
            border.PointerPressed -= OnAnyDragBorderPointerPressed;
    }

    private void SetupDragBorder(Border? border, WindowEdge edge)
    {
        if (border == null)
            return;

        // Maps the edge to a standard cursor. Any edge not listed gets no cursor, which leaves the
        // border's Cursor null.
        var cursorType = edge switch
        {
            WindowEdge.NorthWest => StandardCursorType.TopLeftCorner,
            WindowEdge.North => StandardCursorType.TopSide,
            WindowEdge.NorthEast => StandardCursorType.TopRightCorner,
            WindowEdge.West => StandardCursorType.RightSide,
            WindowEdge.East => StandardCursorType.LeftSide,
            WindowEdge.SouthWest => StandardCursorType.BottomLeftCorner,
            WindowEdge.South => StandardCursorType.BottomSide,
            WindowEdge.SouthEast => StandardCursorType.BottomRightCorner,
            _ => StandardCursorType.None,
        };

        border.Cursor = cursorType == StandardCursorType.None ? null : new Cursor(cursorType);
        // The edge is stored in Tag so that the single shared press handler knows which edge to
        // resize from.
        border.Tag = edge;

        UpdateBorder(border, true);
    }

    private void OnAnyDragBorderPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Presses on anything not tagged with a WindowEdge are ignored; otherwise the window's
        // resize drag begins from that edge.
        if (sender is Control control && control.Tag is WindowEdge edge)
        {
            BeginResizeDrag(edge, e);
        }
    }

    private WindowTitleBar? TitleBar
    {
        get => _titleBar;
        // Unhooks the press and release handlers from the previous bar before hooking the new one,
        // so a replaced template leaves no handlers behind.
        set
        {
            if (_titleBar != null)
            {
                _titleBar.PointerPressed -= OnDragBarPointerPressed;
                _titleBar.PointerReleased -= OnDragBarPointerReleased;
            }

            _titleBar = value;

            if (_titleBar != null)
            {
                _titleBar.PointerPressed += OnDragBarPointerPressed;
                _titleBar.PointerReleased += OnDragBarPointerReleased;
            }
        }
    }

    private Border? DragBorderTopLeftCorner
    {
        get => _dragBorderTopLeftCorner;
        // Same pattern for all eight border setters: detach the old border, store the new one,
        // then give it its edge, cursor and press handler.
        set
        {
            UpdateBorder(_dragBorderTopLeftCorner, false);
            _dragBorderTopLeftCorner = value;
            SetupDragBorder(_dragBorderTopLeftCorner, WindowEdge.NorthWest);
        }
    }

    private Border? DragBorderTopRightCorner
    {
        get => _dragBorderTopRightCorner;
        set
        {
            UpdateBorder(_dragBorderTopRightCorner, false);
            _dragBorderTopRightCorner = value;
            SetupDragBorder(_dragBorderTopRightCorner, WindowEdge.NorthEast);
        }
    }

    private Border? DragBorderBottomLeftCorner
    {
        get => _dragBorderBottomLeftCorner;
        set
        {
            UpdateBorder(_dragBorderBottomLeftCorner, false);
            _dragBorderBottomLeftCorner = value;
            SetupDragBorder(_dragBorderBottomLeftCorner, WindowEdge.SouthWest);
        }
    }

    private Border? DragBorderBottomRightCorner
    {
        get => _dragBorderBottomRightCorner;
        set
        {
            UpdateBorder(_dragBorderBottomRightCorner, false);
            _dragBorderBottomRightCorner = value;
            SetupDragBorder(_dragBorderBottomRightCorner, WindowEdge.SouthEast);
        }
    }

    private Border? DragBorderLeftSide
    {
        get => _dragBorderLeftSide;
        set
        {
            UpdateBorder(_dragBorderLeftSide, false);
            _dragBorderLeftSide = value;
            SetupDragBorder(_dragBorderLeftSide, WindowEdge.West);
        }
    }

    private Border? DragBorderRightSide
    {
        get => _dragBorderRightSide;
        set
        {
            UpdateBorder(_dragBorderRightSide, false);
            _dragBorderRightSide = value;
            SetupDragBorder(_dragBorderRightSide, WindowEdge.East);
        }
    }

    private Border? DragBorderTopSide
    {
        get => _dragBorderTopSide;
        set
        {
            UpdateBorder(_dragBorderTopSide, false);
            _dragBorderTopSide = value;
            SetupDragBorder(_dragBorderTopSide, WindowEdge.North);
        }
    }

    private Border? DragBorderBottomSide
    {
        get => _dragBorderBottomSide;
        set
        {
            UpdateBorder(_dragBorderBottomSide, false);
            _dragBorderBottomSide = value;
            SetupDragBorder(_dragBorderBottomSide, WindowEdge.South);
        }
    }

    private void OnDragBarPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Presses already handled by a child of the bar are ignored, so only left presses that
        // reach the bar itself start a session.
        if (!e.Handled)
        {
            PointerPoint point = e.GetCurrentPoint(this);
            PointerPointProperties props = point.Properties;

            if (props.IsLeftButtonPressed)
            {
                StartDragSession(e, null);
            }
        }
    }

    private void UpdateBorders()
    {
        Thickness dragBorderThickness;

        // A maximized window uses zero thickness, which hides all eight borders through
        // ApplyBorderSize.
        if (WindowState == WindowState.Maximized)
            dragBorderThickness = new Thickness(0);
        else
            dragBorderThickness = this.DragBorderThickness;

        var left = dragBorderThickness.Left;
        var top = dragBorderThickness.Top;
        var right = dragBorderThickness.Right;
        var bottom = dragBorderThickness.Bottom;

        // Corners take both dimensions and sides take one. With a thickness of 8, the top-left
        // corner becomes 8×8, while the top side gets Height 8 and keeps its template width.
        ApplyBorderSize(DragBorderTopLeftCorner, left, top);
        ApplyBorderSize(DragBorderTopSide, null, top);
        ApplyBorderSize(DragBorderTopRightCorner, right, top);
        ApplyBorderSize(DragBorderRightSide, right, null);
        ApplyBorderSize(DragBorderBottomRightCorner, right, bottom);
        ApplyBorderSize(DragBorderBottomSide, null, bottom);
        ApplyBorderSize(DragBorderBottomLeftCorner, left, bottom);
        ApplyBorderSize(DragBorderLeftSide, left, null);
    }

    private void HandleWindowStateChanged()
    {
        UpdateBorders();

        // Subscribers are notified only after the borders match the new state.
        _stateChanged?.Invoke(this, EventArgs.Empty);
    }

    private static ChromedWindow? GetCurrentDragSource()
    {
        return _windowUnderDrag;
    }

    private static void SetCurrentDragSource(ChromedWindow? value)
    {
        // Assigning the window that is already stored does nothing.
        if (_windowUnderDrag == value)
            return;

        _windowUnderDrag = value;
    }

    /// <summary>
    /// Counts consecutive distinct positions reported by PositionChanged and keeps the first one
    /// seen since the last reset.
    /// </summary>
    private class DragPointerTracker
    {
        private PixelPointEventArgs? _firstPosition;
        private PixelPointEventArgs? _lastPosition;
        private int _sampleCount;

        public int GetSampleCount()
        {
            return _sampleCount;
        }

        public PixelPoint? GetFirstPosition()
        {
            return _firstPosition?.Point;
        }

        public void TrackPosition(PixelPointEventArgs e, out bool isMoving)
        {
            isMoving = false;

            // A repeat of the immediately preceding point is ignored. A point seen earlier but not
            // just before it counts again.
            if (_lastPosition != null && _lastPosition.Point == e.Point)
                return;

            // The first sample is kept until Reset, so GetFirstPosition is non-null as soon as one
            // distinct sample has been recorded.
            if (_firstPosition == null)
                _firstPosition = e;

            _lastPosition = e;
            _sampleCount = GetSampleCount() + 1;

            // From the fifth distinct sample on, every further distinct sample reports moving
            // until Reset clears the count.
            if (_sampleCount >= 5)
                isMoving = true;
        }

        public void Reset()
        {
            // Clears both stored samples and the count, so detection starts again from zero.
            _firstPosition = null;
            _lastPosition = null;
            _sampleCount = 0;
        }
    }
}
