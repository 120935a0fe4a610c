using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Metadata;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.VisualTree;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Panel = Avalonia.Controls.Panel;
using Thickness = Avalonia.Thickness;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Implementes a window.
/// </summary>
[TemplatePart(Name = "PART_TitleBar", Type = typeof(ChromedTitleBar))]
[PseudoClasses(PC_Active)]
[PseudoClasses(PC_Maximized, PC_Minimized, PC_Normal)]
public class WindowControl : ContentControl
{
	private const string PC_Active = ":active";
	private const string PC_Maximized = ":maximized";
	private const string PC_Minimized = ":minimized";
	private const string PC_Normal = ":normal";

	private Popup? parentPopup;
	private IPointer? resizeDragMovePointer;
	private Point resizeDragMoveStartLocation;
	private Point startLocation;
	private Size startSize;

	/// <summary>
	/// Identifies the <see cref="CanCloseProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> CanCloseProperty =
		AvaloniaProperty.Register<WindowControl, bool>(nameof(CanClose), defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="CanResizeProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> CanResizeProperty =
		AvaloniaProperty.Register<WindowControl, bool>(nameof(CanResize), defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="CloseCommandProperty"/> direct property.
	/// </summary>
	public static readonly DirectProperty<WindowControl, ICommand?> CloseCommandProperty =
		AvaloniaProperty.RegisterDirect<WindowControl, ICommand?>(
			nameof(CloseCommand),
			owner => owner.CloseCommand);

	/// <summary>
	/// Identifies the <see cref="ElevationProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<int> ElevationProperty =
		ShadowChrome.ElevationProperty.AddOwner<WindowControl>(
			new StyledPropertyMetadata<int>(defaultValue: 8));

	/// <summary>
	/// Identifies the <see cref="HasTitleBarProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> HasTitleBarProperty =
		AvaloniaProperty.Register<WindowControl, bool>(
			nameof(HasTitleBar),
			defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="IconProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<object?> IconProperty =
		AvaloniaProperty.Register<WindowControl, object?>(nameof(Icon));

	/// <summary>
	/// Identifies the <see cref="IconTemplateProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> IconTemplateProperty =
		AvaloniaProperty.Register<WindowControl, IDataTemplate?>(
			nameof(IconTemplate));

	/// <summary>
	/// Identifies the <see cref="InnerBorderBrushProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> InnerBorderBrushProperty =
		AvaloniaProperty.Register<WindowControl, IBrush?>(
			nameof(InnerBorderBrush));

	/// <summary>
	/// Identifies the <see cref="IsActiveProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> IsActiveProperty =
		ThemeProperties.IsActiveProperty.AddOwner<WindowControl>();

	/// <summary>
	/// Identifies the <see cref="IsCloseButtonAllowedProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> IsCloseButtonAllowedProperty =
		AvaloniaProperty.Register<WindowControl, bool>(
			nameof(IsCloseButtonAllowed),
			defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="IsIconVisibleProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsIconVisibleProperty =
		AvaloniaProperty.Register<WindowControl, bool?>(
			nameof(IsIconVisible));

	/// <summary>
	/// Identifies the <see cref="IsMaximizeButtonAllowedProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMaximizeButtonAllowedProperty =
		AvaloniaProperty.Register<WindowControl, bool>(
			nameof(IsMaximizeButtonAllowed),
			defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="IsMaximizedFrameVisibleProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMaximizedFrameVisibleProperty =
		AvaloniaProperty.Register<WindowControl, bool>(
			nameof(IsMaximizedFrameVisible),
			defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="IsMinimizeButtonAllowedProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMinimizeButtonAllowedProperty =
		AvaloniaProperty.Register<WindowControl, bool>(
			nameof(IsMinimizeButtonAllowed),
			defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="IsRestoreButtonAllowedProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> IsRestoreButtonAllowedProperty =
		AvaloniaProperty.Register<WindowControl, bool>(
			nameof(IsRestoreButtonAllowed),
			defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="IsShadowEnabledProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> IsShadowEnabledProperty =
		ShadowChrome.IsShadowEnabledProperty.AddOwner<WindowControl>();

	/// <summary>
	/// Identifies the <see cref="LeftProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<double> LeftProperty =
		AvaloniaProperty.Register<WindowControl, double>(
			nameof(Left),
			defaultValue: 0D);

	/// <summary>
	/// Identifies the <see cref="MaximizeCommandProperty"/> direct property.
	/// </summary>
	public static readonly DirectProperty<WindowControl, ICommand?> MaximizeCommandProperty =
		AvaloniaProperty.RegisterDirect<WindowControl, ICommand?>(
			nameof(MaximizeCommand),
			owner => owner.MaximizeCommand);

	/// <summary>
	/// Identifies the <see cref="MinimizeCommandProperty"/> direct property.
	/// </summary>
	public static readonly DirectProperty<WindowControl, ICommand?> MinimizeCommandProperty =
		AvaloniaProperty.RegisterDirect<WindowControl, ICommand?>(
			nameof(MinimizeCommand),
			owner => owner.MinimizeCommand);

	/// <summary>
	/// Identifies the <see cref="RestoreCommandProperty"/> direct property.
	/// </summary>
	public static readonly DirectProperty<WindowControl, ICommand?> RestoreCommandProperty =
		AvaloniaProperty.RegisterDirect<WindowControl, ICommand?>(
			nameof(RestoreCommand),
			owner => owner.RestoreCommand);

	/// <summary>
	/// Identifies the <see cref="RestoredBoundsProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<Rect> RestoredBoundsProperty =
		AvaloniaProperty.Register<WindowControl, Rect>(
			nameof(RestoredBounds),
			new Rect(0d, 0d, 300d, 200d));

	/// <summary>
	/// Identifies the <see cref="ShadowColorProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<Color> ShadowColorProperty =
		ShadowChrome.ShadowColorProperty.AddOwner<WindowControl>();

	/// <summary>
	/// Identifies the <see cref="ShadowOpacityProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<double> ShadowOpacityProperty =
		ShadowChrome.ShadowOpacityProperty.AddOwner<WindowControl>();

	/// <summary>
	/// Identifies the <see cref="TitleBarThemeProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme?> TitleBarThemeProperty =
		AvaloniaProperty.Register<WindowControl, ControlTheme?>(
			nameof(TitleBarTheme));

	/// <summary>
	/// Identifies the <see cref="TitleProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<string?> TitleProperty =
		AvaloniaProperty.Register<WindowControl, string?>(
			nameof(Title));

	/// <summary>
	/// Identifies the <see cref="TopProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<double> TopProperty =
		AvaloniaProperty.Register<WindowControl, double>(
			nameof(Top),
			defaultValue: 0D);

	/// <summary>
	/// Identifies the <see cref="WindowStateProperty"/> styled property.
	/// </summary>
	public static readonly StyledProperty<WindowState> WindowStateProperty =
		AvaloniaProperty.Register<WindowControl, WindowState>(
			nameof(WindowState));

	private bool isDragMove;
	private bool isDragResize;

	private ResizeOperation resizeOperation = ResizeOperation.None;
	private readonly WindowControlTemplateSettings templateSettings = new();
	private static double minimizedWidth = 200d;

	/// <summary>
	/// Identifies the <see cref="ActivatedEvent"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<RoutedEventArgs> ActivatedEvent =
		RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(Activated), RoutingStrategies.Bubble);

	/// <summary>
	/// Identifies the <see cref="ClosedEvent"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<RoutedEventArgs> ClosedEvent =
		RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(Closed), RoutingStrategies.Bubble);

	/// <summary>
	/// Identifies the <see cref="ClosingEvent"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<CancelRoutedEventArgs> ClosingEvent =
		RoutedEvent.Register<WindowControl, CancelRoutedEventArgs>(nameof(Closing), RoutingStrategies.Bubble);

	/// <summary>
	/// Identifies the <see cref="DeactivatedEvent"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<RoutedEventArgs> DeactivatedEvent =
		RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(Deactivated), RoutingStrategies.Bubble);

	/// <summary>
	/// Identifies the <see cref="DragMovedEvent"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<RoutedEventArgs> DragMovedEvent =
		RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(DragMoved), RoutingStrategies.Bubble);

	/// <summary>
	/// Identifies the <see cref="DragMovingEvent"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<CancelRoutedEventArgs> DragMovingEvent =
		RoutedEvent.Register<WindowControl, CancelRoutedEventArgs>(nameof(DragMoving), RoutingStrategies.Bubble);

	/// <summary>
	/// Identifies the <see cref="DragResizedEvent"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<RoutedEventArgs> DragResizedEvent =
		RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(DragResized), RoutingStrategies.Bubble);

	/// <summary>
	/// Identifies the <see cref="DragResizingEvent"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<CancelRoutedEventArgs> DragResizingEvent =
		RoutedEvent.Register<WindowControl, CancelRoutedEventArgs>(nameof(DragResizing), RoutingStrategies.Bubble);

	/// <summary>
	/// Identifies the <see cref="LocationChangedEvent"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<RoutedEventArgs> LocationChangedEvent =
		RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(LocationChanged), RoutingStrategies.Bubble);

	/// <summary>
	/// Identifies the <see cref="OpenedEvent"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<RoutedEventArgs> OpenedEvent =
		RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(Opened), RoutingStrategies.Bubble);

	/// <summary>
	/// Identifies the <see cref="StateChangedEvent"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<RoutedEventArgs> StateChangedEvent =
		RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(StateChanged), RoutingStrategies.Bubble);

	/// <summary>
	/// Identifies the <see cref="TitleBarDoubleTappedEvent"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<RoutedEventArgs> TitleBarDoubleTappedEvent =
		RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(TitleBarDoubleTapped), RoutingStrategies.Bubble);

	/// <summary>
	/// Identifies the <see cref="TitleBarMenuOpeningEvent"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<MenuEventArgs> TitleBarMenuOpeningEvent =
		RoutedEvent.Register<WindowControl, MenuEventArgs>(nameof(TitleBarMenuOpening), RoutingStrategies.Bubble);

	private ChromedTitleBar? titleBar;
	private DelegateCommand<object?>? closeCommand;

	/// <summary>
	/// Initializes static members of the <see cref="WindowControl"/> class.
	/// </summary>
	static WindowControl()
	{
		// Border thickness and corner radius both feed the inner corner radius, so either change
		// recomputes it.
		BorderThicknessProperty.Changed.AddClassHandler<WindowControl>((x, _) => x.ApplyBorderCornerRadiusAndThicknessFix());
		CanCloseProperty.Changed.AddClassHandler<WindowControl>((x, _) => x.OnCanCloseChanged());
		CornerRadiusProperty.Changed.AddClassHandler<WindowControl>((x, _) => x.ApplyBorderCornerRadiusAndThicknessFix());
		IsActiveProperty.Changed.AddClassHandler<WindowControl>((x, _) => x.OnActiveChanged());
		// Left and Top raise LocationChanged separately, so moving both raises it twice.
		LeftProperty.Changed.AddClassHandler<WindowControl>((x, _) => x.OnLocationChanged());
		RestoredBoundsProperty.Changed.AddClassHandler<WindowControl>((x, _) => x.RestoredBounds_Changed());
		TopProperty.Changed.AddClassHandler<WindowControl>((x, _) => x.OnLocationChanged());
		WindowStateProperty.Changed.AddClassHandler<WindowControl>((x, e) => x.WindowState_Changed(e));
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="WindowControl"/> class.
	/// </summary>
	public WindowControl()
	{
		AssemblyInfo.Instance.ValidateLicense(this);
	}

	/// <summary>
	/// Asynchronously checks whether the focused element is within an open popup hosted by the window.
	/// </summary>
	/// <returns>
	/// <see langword="true"/> if the focused element is within an open popup hosted by the window; otherwise, <see langword="false"/>.
	/// </returns>
	private async Task<bool> CheckIfActiveOrInputElementWithin()
	{
		try
		{
			var topLevel = TopLevel.GetTopLevel(this);
			var focusedElement = await topLevel!.GetFocusedElementAsync();
			if (focusedElement is ILogical focusedElementAsLogical)
			{
				// Find the parent popup for the focused element
				var popup = focusedElementAsLogical.FindLogicalAncestorOfType<Popup>();
				if ((popup != null) && popup.IsOpen && this.IsLogicalAncestorOf(popup))
				{
					// The popup is remembered and its Closed event watched, so activation is
					// re-evaluated when that popup goes away.
					this.parentPopup = popup;
					this.parentPopup.Closed += this.Popup_Closed;
					return true;
				}
			}
		}
		catch (TaskCanceledException)
		{
		}

		return false;
	}

	/// <summary>
	/// Returns the pointer location relative to the parent element, constrained to the parent's visible area.
	/// </summary>
	/// <param name="sourceEventArgs">The pointer event arguments.</param>
	/// <param name="isResizing">Whether the location is used for a resize operation.</param>
	/// <returns>The constrained pointer location.</returns>
	private Point GetRelativePointerLocation(PointerEventArgs sourceEventArgs, bool isResizing)
	{
		if (sourceEventArgs == null)
			throw new ArgumentNullException(nameof(sourceEventArgs));

		var parent = this.GetParentElementForRelativePointerLocation();
		if (parent == null)
			return default;

		var location = sourceEventArgs.GetPosition(parent);
		var bounds = new Rect(default(Point), parent.Bounds.Size);

		if (parent is ScrollViewer scrollViewer)
		{
			// Inside a ScrollViewer, the space a scroll bar can occupy is excluded unless that bar
			// is disabled. Resizing subtracts a fixed 3. Moving subtracts the theme's scroll bar
			// thickness, or 0 when that resource is missing or not a double.
			if (isResizing)
			{
				if (scrollViewer.HorizontalScrollBarVisibility != ScrollBarVisibility.Disabled)
					bounds = bounds.WithWidth(bounds.Width - 3d);
				if (scrollViewer.VerticalScrollBarVisibility != ScrollBarVisibility.Disabled)
					bounds = bounds.WithHeight(bounds.Height - 3d);
			}
			else
			{
				var scrollBarSize = 0d;
				if (this.TryFindResource(ThemeResourceKind.ScrollBarThickness.ToResourceKey(), out var resource) && (resource is double size))
					scrollBarSize = size;

				if (scrollViewer.HorizontalScrollBarVisibility != ScrollBarVisibility.Disabled)
					bounds = bounds.WithWidth(bounds.Width - scrollBarSize);
				if (scrollViewer.VerticalScrollBarVisibility != ScrollBarVisibility.Disabled)
					bounds = bounds.WithHeight(bounds.Height - scrollBarSize);
			}
		}

		if (location.X >= bounds.Right)
			location = location.WithX(bounds.Right - 1d);
		if (location.X < bounds.Left)
			location = location.WithX(bounds.Left);
		if (location.Y >= bounds.Bottom)
			location = location.WithY(bounds.Bottom - 1d);
		if (location.Y < bounds.Top)
			location = location.WithY(bounds.Top);

		return location;
	}

	/// <summary>
	/// Occurs when the parent popup is closed.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event arguments.</param>
	private async void Popup_Closed(object? sender, EventArgs e)
	{
		// The handler is detached before awaiting so it runs once per Close. Activation is then
		// re-checked, because focus may have moved into another hosted popup.
		if (sender is Popup popup)
			popup.Closed -= this.Popup_Closed;

		this.parentPopup = null;

		if (!await this.CheckIfActiveOrInputElementWithin())
			this.IsActive = this.IsKeyboardFocusWithin;
	}

	/// <summary>
	/// Occurs when the <see cref="CanClose"/> property has changed.
	/// </summary>
	private void OnCanCloseChanged() => this.closeCommand?.RaiseCanExecuteChanged();

	/// <summary>
	/// Occurs when the <see cref="IsActive"/> property has changed.
	/// </summary>
	private void OnActiveChanged()
	{
		this.UpdatePseudoClasses();

		if (this.IsActive)
			this.OnActivated();
		else
			this.OnDeactivated();
	}

	/// <summary>
	/// Occurs when the <see cref="RestoredBounds"/> property has changed.
	/// </summary>
	private void RestoredBounds_Changed()
	{
		// A new RestoredBounds is applied immediately only in the Normal state. In other states it
		// is kept for the next restore. An all-zero Rect is treated as "no bounds" and never
		// applied.
		if (this.WindowState != WindowState.Normal)
			return;

		var restoredBounds = this.RestoredBounds;
		if (restoredBounds != default(Rect))
			this.LayoutBounds = restoredBounds;
	}

	/// <summary>
	/// Occurs when the title bar is double tapped.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event arguments.</param>
	private void TitleBar_DoubleTapped(object? sender, TappedEventArgs e)
	{
		// The first press of a double tap has already started a drag move and captured the
		// pointer. It is ended here before the double-tap event is raised so capture and drag
		// state do not linger.
		this.StopDragMoveAndResize();
		this.OnTitleBarDoubleTapped();
	}

	/// <summary>
	/// Occurs when the title bar menu is opening.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event arguments.</param>
	private void TitleBar_MenuOpening(object? sender, MenuEventArgs e)
	{
		this.Activate();

		// The title bar's arguments are copied into new arguments raised from this window. Menu
		// and Handled are then copied back, so window-level handlers can replace or suppress the
		// title bar menu.
		var menuEventArgs = new MenuEventArgs() { Menu = e.Menu, Handled = e.Handled };
		this.RaiseTitleBarMenuOpening(menuEventArgs);

		e.Menu = menuEventArgs.Menu;
		e.Handled = menuEventArgs.Handled;
	}

	/// <summary>
	/// Occurs when the pointer is pressed on the title bar.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event arguments.</param>
	private void TitleBar_PointerPressed(object? sender, PointerPressedEventArgs e)
	{
		if (e.Handled)
			return;
		// Only a single left-button press starts a drag. Later clicks of a double click are left
		// to the DoubleTapped handler. A maximized window is activated but never dragged.
		if (e.ClickCount != 1)
			return;

		var point = e.GetCurrentPoint(sender as Visual);
		if (!point.Properties.IsLeftButtonPressed)
			return;

		e.Handled = true;
		this.Activate();

		if ((this.WindowState == WindowState.Normal) || (this.WindowState == WindowState.Minimized))
			this.StartDragMove(e);
	}

	/// <summary>
	/// Occurs when the window state has changed.
	/// </summary>
	/// <param name="e">The event arguments.</param>
	private void WindowState_Changed(AvaloniaPropertyChangedEventArgs e)
	{
		var (oldState, newState) = e.GetOldAndNewValue<WindowState>();

		// Derived types that size non-normal states themselves return true from
		// AreWindowStateBoundsChangedWithExternalLogic to skip this block. Otherwise the base
		// class applies RestoredBounds for both Normal and Maximized.
		if (!this.AreWindowStateBoundsChangedWithExternalLogic)
		{
			// Remember the bounds of the normal state
			if ((oldState == WindowState.Normal) && this.IsInitialized)
				this.RestoredBounds = this.LayoutBounds.WithWidth(this.Width).WithHeight(this.Height);

			if (newState == WindowState.Minimized)
			{
				// MinimizedWidth is static and shared by every window. Height is cleared rather
				// than set, so the minimized window takes its height from its content.
				this.Width = MinimizedWidth;
				this.ClearValue(HeightProperty);
			}
			else if (this.RestoredBounds != default(Rect))
				this.LayoutBounds = this.RestoredBounds;
		}

		this.UpdatePseudoClasses();
		this.OnStateChanged();

		// Only Normal and Maximized activate the window. Minimizing leaves activation as it is.
		if ((newState == WindowState.Normal) || (newState == WindowState.Maximized))
			this.Activate();
	}

	/// <summary>
	/// Moves the window while a drag move operation is in progress.
	/// </summary>
	/// <param name="e">The pointer event arguments.</param>
	private void UpdateDragMove(PointerEventArgs e)
	{
		// Example: the window started at Left 100, and the press was at X 50 in the parent panel.
		// A pointer now at X 80 gives a delta of 30, so the proposed Left is 130. The pointer is
		// clamped to the panel first, so the window cannot be dragged by a point outside it.
		var location = this.GetRelativePointerLocation(e, false);
		location = location.WithX(location.X - this.resizeDragMoveStartLocation.X);
		location = location.WithY(location.Y - this.resizeDragMoveStartLocation.Y);

		var bounds = new Rect(new Point(this.startLocation.X + location.X, this.startLocation.Y + location.Y), this.startSize);
		var adjustedBounds = this.GetAdjustedBounds(bounds, ResizeOperation.None);

		// When GetAdjustedBounds keeps the size, only Left and Top are written. Going through
		// LayoutBounds would also set Width and Height from the measured Bounds, which turns an
		// auto (NaN) size into a fixed one. When an override changes the size, all four values
		// have to be applied.
		if (!this.startSize.Equals(adjustedBounds.Size))
			this.LayoutBounds = adjustedBounds;
		else
		{
			if (this.Left != adjustedBounds.Left)
				this.Left = adjustedBounds.Left;
			if (this.Top != adjustedBounds.Top)
				this.Top = adjustedBounds.Top;
		}
	}

	/// <summary>
	/// Resizes the window while a drag resize operation is in progress.
	/// </summary>
	/// <param name="e">The pointer event arguments.</param>
	private void DragResize(PointerEventArgs e)
	{
		var location = this.GetRelativePointerLocation(e, true);
		var deltaX = location.X - this.resizeDragMoveStartLocation.X;
		var deltaY = location.Y - this.resizeDragMoveStartLocation.Y;

		var width = this.startSize.Width;
		var height = this.startSize.Height;

		switch (this.resizeOperation)
		{
			case ResizeOperation.Left:
				width -= deltaX;
				break;
			case ResizeOperation.Right:
				width += deltaX;
				break;
			case ResizeOperation.Top:
				height -= deltaY;
				break;
			case ResizeOperation.TopLeft:
				width -= deltaX;
				height -= deltaY;
				break;
			case ResizeOperation.TopRight:
				width += deltaX;
				height -= deltaY;
				break;
			case ResizeOperation.Bottom:
				height += deltaY;
				break;
			case ResizeOperation.BottomLeft:
				width -= deltaX;
				height += deltaY;
				break;
			case ResizeOperation.BottomRight:
				width += deltaX;
				height += deltaY;
				break;
		}

		// The rectangle starts at the current Left and Top, not at the drag start. Width and
		// height are clamped to MinWidth..MaxWidth and MinHeight..MaxHeight before the edge shift
		// is worked out, so the shift already reflects the clamp.
		var bounds = new Rect(this.Left, this.Top, width.ClampToRange(this.MinWidth, this.MaxWidth), height.ClampToRange(this.MinHeight, this.MaxHeight));
		var layoutBounds = this.LayoutBounds;
		var widthChange = bounds.Width - layoutBounds.Width;
		var heightChange = bounds.Height - layoutBounds.Height;

		// Keep the opposite edges in place when resizing from the left or top
		switch (this.resizeOperation)
		{
			case ResizeOperation.Left:
			case ResizeOperation.BottomLeft:
				bounds = bounds.WithX(bounds.X - widthChange);
				break;
			case ResizeOperation.Top:
			case ResizeOperation.TopRight:
				bounds = bounds.WithY(bounds.Y - heightChange);
				break;
			case ResizeOperation.TopLeft:
				bounds = bounds.WithX(bounds.X - widthChange).WithY(bounds.Y - heightChange);
				break;
		}

		// Deltas are measured from the press point, but the left and top shifts below use the
		// change from the current LayoutBounds. This method runs on every pointer move, and Left
		// and Top have already moved on earlier moves. Example: the current width is 300 at Left
		// 100, and the clamped new width is 320. Then widthChange is 20, Left becomes 80, and the
		// right edge stays at 400. Once the width hits MinWidth or MaxWidth, widthChange is 0, so
		// the left edge stops moving instead of pushing the window sideways.
		this.LayoutBounds = this.GetAdjustedBounds(bounds, this.resizeOperation);
	}

	/// <summary>
	/// Starts a drag move operation.
	/// </summary>
	/// <param name="sourceEventArgs">The pointer pressed event arguments.</param>
	internal void StartDragMove(PointerPressedEventArgs sourceEventArgs)
	{
		if (sourceEventArgs == null)
			throw new ArgumentNullException(nameof(sourceEventArgs));

		// When an override handles the drag itself, no DragMoving event is raised and the pointer
		// is not captured.
		if (this.ShouldDragMoveWithExternalLogic(sourceEventArgs))
			return;

		this.OnDragMoving(out var cancel);
		if (cancel)
			return;

		// The pointer is captured so moves keep arriving after it leaves the window. Sizes fall
		// back to the measured Bounds when Width or Height is unset (NaN).
		sourceEventArgs.Handled = true;
		this.resizeDragMovePointer = sourceEventArgs.Pointer;
		this.resizeDragMovePointer.Capture(this);

		this.startLocation = new Point(this.Left, this.Top);
		this.resizeDragMoveStartLocation = this.GetRelativePointerLocation(sourceEventArgs, false);
		this.startSize = new Size(double.IsNaN(this.Width) ? this.Bounds.Width : this.Width, double.IsNaN(this.Height) ? this.Bounds.Height : this.Height);
		this.isDragMove = true;
	}

	/// <summary>
	/// Starts a drag resize operation.
	/// </summary>
	/// <param name="sourceEventArgs">The pointer pressed event arguments.</param>
	/// <param name="operation">The resize operation.</param>
	internal void StartDragResize(PointerPressedEventArgs sourceEventArgs, ResizeOperation operation)
	{
		if (sourceEventArgs == null)
			throw new ArgumentNullException(nameof(sourceEventArgs));

		this.OnDragResizing(out var cancel);
		if (cancel)
			return;

		sourceEventArgs.Handled = true;
		this.resizeDragMovePointer = sourceEventArgs.Pointer;
		this.resizeDragMovePointer.Capture(this);

		this.resizeDragMoveStartLocation = this.GetRelativePointerLocation(sourceEventArgs, true);
		this.startSize = new Size(double.IsNaN(this.Width) ? this.Bounds.Width : this.Width, double.IsNaN(this.Height) ? this.Bounds.Height : this.Height);
		this.isDragResize = true;
		// resizeOperation is set last. OnPointerMoved starts resizing as soon as it is not None.
		this.resizeOperation = operation;
	}

	/// <summary>
	/// Ends any drag move or drag resize operation that is in progress.
	/// </summary>
	private void StopDragMoveAndResize()
	{
		// A resize is detected by resizeOperation rather than isDragResize, matching the check in
		// OnPointerMoved.
		if (!this.isDragMove && (this.resizeOperation == ResizeOperation.None))
			return;

		// In the Normal state, the bounds reached by the drag become RestoredBounds, so a later
		// maximize and restore returns here.
		if (this.WindowState == WindowState.Normal)
			this.RestoredBounds = this.LayoutBounds.WithWidth(this.Width).WithHeight(this.Height);

		if (this.isDragMove)
			this.OnDragMoved();
		if (this.isDragResize)
			this.OnDragResized();

		this.isDragMove = false;
		this.isDragResize = false;
		this.resizeOperation = ResizeOperation.None;

		// Capture is released after the Moved and Resized events are raised. The pointer reference
		// is cleared so a second call does nothing.
		this.resizeDragMovePointer?.Capture(null);
		this.resizeDragMovePointer = null;
	}

	/// <summary>
	/// Gets or sets the title bar part of the template.
	/// </summary>
	private ChromedTitleBar? TitleBar
	{
		get => this.titleBar;
		set
		{
			// Handlers and the CloseCommand binding move from the old title bar part to the new
			// one when the template is reapplied. This keeps an old part from still driving this
			// window.
			if (this.titleBar == value)
				return;

			if (this.titleBar != null)
			{
				this.titleBar.DoubleTapped -= this.TitleBar_DoubleTapped;
				this.titleBar.MenuOpening -= this.TitleBar_MenuOpening;
				this.titleBar.PointerPressed -= this.TitleBar_PointerPressed;
				this.titleBar.ClearValue(ChromedTitleBar.CloseCommandProperty);
			}

			this.titleBar = value;

			if (this.titleBar != null)
			{
				this.titleBar.DoubleTapped += this.TitleBar_DoubleTapped;
				this.titleBar.MenuOpening += this.TitleBar_MenuOpening;
				this.titleBar.PointerPressed += this.TitleBar_PointerPressed;
				this.titleBar.BindToProperty(ChromedTitleBar.CloseCommandProperty, this, CloseCommandProperty, BindingMode.OneWay);
			}
		}
	}

	/// <summary>
	/// Updates the inner corner radius based on the corner radius and border thickness.
	/// </summary>
	private void ApplyBorderCornerRadiusAndThicknessFix()
	{
		var cornerRadius = this.CornerRadius;
		var thickness = this.BorderThickness;

		// When either the radius or the border is all zero, the inner corners are square.
		if (cornerRadius.IsZero() || thickness.IsZero())
		{
			this.TemplateSettings.InnerCornerRadius = new CornerRadius(0d);
			return;
		}

		// Each inner corner radius is the outer radius minus the thicker of its two adjoining
		// borders, never below 0. Example: radius 8 with a border of 3 on top and 1 on the left
		// gives a top-left of 5. Radius 2 with a border of 4 gives 0.
		var topLeft = (cornerRadius.TopLeft - Math.Max(thickness.Top, thickness.Left)).ClampToNonnegative();
		var topRight = (cornerRadius.TopRight - Math.Max(thickness.Top, thickness.Right)).ClampToNonnegative();
		var bottomRight = (cornerRadius.BottomRight - Math.Max(thickness.Bottom, thickness.Right)).ClampToNonnegative();
		var bottomLeft = (cornerRadius.BottomLeft - Math.Max(thickness.Bottom, thickness.Left)).ClampToNonnegative();
		this.TemplateSettings.InnerCornerRadius = new CornerRadius(topLeft, topRight, bottomRight, bottomLeft);
	}

	/// <summary>
	/// Updates the pseudo-classes of the window.
	/// </summary>
	private void UpdatePseudoClasses()
	{
		// Exactly one of the state pseudo-classes is set at a time. :active is set independently
		// of them.
		var state = this.WindowState;
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, PC_Minimized, state == WindowState.Minimized);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, PC_Maximized, state == WindowState.Maximized);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, PC_Normal, state == WindowState.Normal);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, PC_Active, this.IsActive);
	}

	/// <summary>
	/// Activates the window by focusing its first focusable descendant, or the window itself.
	/// </summary>
	/// <returns><see langword="true"/> if the window contains the keyboard focus; otherwise, <see langword="false"/>.</returns>
	public virtual bool Activate()
	{
		// The first focusable descendant gets focus, or the window itself when there is none. If
		// Focus reports failure, the window still counts as activated when keyboard focus is
		// already within it.
		var element = this.GetFirstFocusableVisualDescendant() ?? this;
		if (element.Focus())
			return true;

		return element.IsKeyboardFocusWithin;
	}

	/// <summary>
	/// Gets a value indicating whether the window has changed bounds that can't be handled by the base window control.
	/// </summary>
	protected virtual bool AreWindowStateBoundsChangedWithExternalLogic => false;

	/// <summary>
	/// Gets or sets a value indicating whether the window can be closed.
	/// </summary>
	/// <value>
	/// <see langword="true" /> if the window can be closed; otherwise, <see langword="false" />.
	/// </value>
	public bool CanClose
	{
		get => this.GetValue(CanCloseProperty);
		set => this.SetValue(CanCloseProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the window can be resized.
	/// </summary>
	/// <value>
	/// <see langword="true" /> if the window can be resized; otherwise, <see langword="false" />.
	/// </value>
	public bool CanResize
	{
		get => this.GetValue(CanResizeProperty);
		set => this.SetValue(CanResizeProperty, value);
	}

	/// <summary>
	/// Closes the window.
	/// </summary>
	public void Close()
	{
		// A hidden window does nothing. Otherwise Closing is raised first, and Closed follows only
		// when no handler sets Cancel.
		if (!this.IsVisible)
			return;

		this.OnClosing(out var cancel);
		if (cancel)
			return;

		this.OnClosed();
	}

	/// <summary>
	/// Gets the <see cref="ICommand"/> to execute the close window operation.
	/// </summary>
	/// <value>The <see cref="ICommand"/> to execute the close window operation.</value>
	public ICommand? CloseCommand => this.closeCommand ??= new DelegateCommand<object?>(_ => { if (this.CanClose) this.Close(); }, _ => this.CanClose);

	/// <summary>
	/// Moves the window when the specified event arguments are received.
	/// </summary>
	/// <param name="e">The <see cref="PointerPressedEventArgs"/> to use for the drag move operation.</param>
	/// <exception cref="ArgumentNullException">sourceEventArgs must not be null.</exception>
	public void DragMove(PointerPressedEventArgs e) => this.StartDragMove(e);

	/// <summary>
	/// Gets or sets the window elevation.
	/// </summary>
	/// <value>The window elevation.</value>
	public int Elevation
	{
		get => this.GetValue(ElevationProperty);
		set => this.SetValue(ElevationProperty, value);
	}

	/// <summary>
	/// Given proposed bounds, returns the adjusted bounds that provide correct bounds to use as part of the resize operation.
	/// </summary>
	/// <param name="bounds">The proposed bounds.</param>
	/// <param name="resizeOperation">An identifier indicating the nature of the resize operation.</param>
	/// <returns>The adjusted window bounds.</returns>
	public virtual Rect GetAdjustedBounds(Rect bounds, ResizeOperation resizeOperation) => bounds;

	/// <summary>
	/// Gets the parent logical element used to determine relative pointer locations.
	/// </summary>
	/// <returns>The parent element, if any.</returns>
	protected virtual Visual? GetParentElementForRelativePointerLocation() => (this.TemplatedParent as Visual ?? this).FindAncestorOfType<Panel>();

	/// <summary>
	/// Gets or sets a value indicating whether the window has a title bar.
	/// </summary>
	/// <value>
	/// <see langword="true" /> if the window has a title bar; otherwise, <see langword="false" />.
	/// </value>
	public bool HasTitleBar
	{
		get => this.GetValue(HasTitleBarProperty);
		set => this.SetValue(HasTitleBarProperty, value);
	}

	/// <summary>
	/// Executes hit testing of the current window and determines which <see cref="ResizeOperation"/> identifier applies to the specified location.
	/// </summary>
	/// <param name="point">The point to hit test.</param>
	/// <returns>The resize operation that applies to the location.</returns>
	public ResizeOperation HitTestResizeOperation(Point point)
	{
		// Resizing is offered only when CanResize is set and the state is Normal. Maximized and
		// minimized windows always report None, so no resize cursor or drag starts.
		if (!this.CanResize)
			return ResizeOperation.None;
		if (this.WindowState != WindowState.Normal)
			return ResizeOperation.None;

		var windowBounds = this.Bounds;
		var result = new Rect(0d, 0d, windowBounds.Width, windowBounds.Height);
		if (!result.ContainsExclusive(point))
			return ResizeOperation.None;

		// Each resize edge is at least 5 wide even when the border is thinner. Corners reach 4
		// further along the adjacent edge. Example: a 300x200 window with a 1 pixel border has 5
		// pixel edges. (2,7) is TopLeft because Y < 5+4, (2,100) is Left, and (7,2) is TopLeft
		// because X < 5+4.
		var (left, top, right, bottom) = this.BorderThickness;
		var edge = new Thickness(Math.Max(5d, left), Math.Max(5d, top), Math.Max(5d, right), Math.Max(5d, bottom));

		// Only locations on the resize edges are considered
		if ((point.X >= result.Left + edge.Left) && (point.X < result.Right - edge.Right)
			&& (point.Y >= result.Top + edge.Top) && (point.Y < result.Bottom - edge.Bottom))
			return ResizeOperation.None;

		var cornerHeight = 4d;
		var cornerWidth = 4d;

		// The left and right strips are tested before the top and bottom strips. A point in both
		// is classified by the side strip, with the corner extension deciding between edge and
		// corner.
		if ((point.X >= result.Left) && (point.X < result.Left + edge.Left))
		{
			if ((point.Y >= result.Top) && (point.Y < result.Top + edge.Top + cornerHeight))
				return ResizeOperation.TopLeft;
			if ((point.Y >= result.Bottom - edge.Bottom - cornerHeight) && (point.Y < result.Bottom))
				return ResizeOperation.BottomLeft;
			return ResizeOperation.Left;
		}

		if ((point.X >= result.Right - edge.Right) && (point.X < result.Right))
		{
			if ((point.Y >= result.Top) && (point.Y < result.Top + edge.Top + cornerHeight))
				return ResizeOperation.TopRight;
			if ((point.Y >= result.Bottom - edge.Bottom - cornerHeight) && (point.Y < result.Bottom))
				return ResizeOperation.BottomRight;
			return ResizeOperation.Right;
		}

		if ((point.Y >= result.Top) && (point.Y < result.Top + edge.Top))
		{
			if ((point.X >= result.Left) && (point.X < result.Left + edge.Left + cornerWidth))
				return ResizeOperation.TopLeft;
			if ((point.X >= result.Right - edge.Right - cornerWidth) && (point.X < result.Right))
				return ResizeOperation.TopRight;
			return ResizeOperation.Top;
		}

		if ((point.Y >= result.Bottom - edge.Bottom) && (point.Y < result.Bottom))
		{
			if ((point.X >= result.Left) && (point.X < result.Left + edge.Left + cornerWidth))
				return ResizeOperation.BottomLeft;
			if ((point.X >= result.Right - edge.Right - cornerWidth) && (point.X < result.Right))
				return ResizeOperation.BottomRight;
			return ResizeOperation.Bottom;
		}

		return ResizeOperation.None;
	}

	/// <summary>
	/// Gets or sets the icon displayed at the left of the title bar.
	/// </summary>
	/// <value>The icon displayed at the left of the title bar.</value>
	[DependsOn(nameof(IconTemplate))]
	public object? Icon
	{
		get => this.GetValue(IconProperty);
		set => this.SetValue(IconProperty, value);
	}

	/// <summary>
	/// Gets or sets the data template for the <see cref="Icon"/>.
	/// </summary>
	/// <value>The data template for the <see cref="Icon"/>.</value>
	public IDataTemplate? IconTemplate
	{
		get => this.GetValue(IconTemplateProperty);
		set => this.SetValue(IconTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the inner <see cref="IBrush"/> which draws the border around the window client area when the window is in its maximized state.
	/// </summary>
	/// <value>The inner <see cref="IBrush"/> which draws the border around the window client area when the window is in its maximized state.</value>
	public IBrush? InnerBorderBrush
	{
		get => this.GetValue(InnerBorderBrushProperty);
		set => this.SetValue(InnerBorderBrushProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether the window is active.
	/// </summary>
	/// <value><see langword="true"/> if the window is active; otherwise, <see langword="false"/>.</value>
	public bool IsActive
	{
		get => this.GetValue(IsActiveProperty);
		protected set => this.SetValue(IsActiveProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the close button is allowed and visible.
	/// </summary>
	/// <value>
	/// <see langword="true" /> if the close button is allowed and visible; otherwise, <see langword="false" />.
	/// </value>
	public bool IsCloseButtonAllowed
	{
		get => this.GetValue(IsCloseButtonAllowedProperty);
		set => this.SetValue(IsCloseButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the icon is visible.
	/// </summary>
	/// <value>
	/// <see langword="true" /> if the icon is visible; <see langword="false" /> if it is not visible; <see langword="null" /> if the icon's visibility is controlled by a default template binding.
	/// </value>
	public bool? IsIconVisible
	{
		get => this.GetValue(IsIconVisibleProperty);
		set => this.SetValue(IsIconVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the maximize button is allowed and visible.
	/// </summary>
	/// <value>
	/// <see langword="true" /> if the maximize button is allowed and visible; otherwise, <see langword="false" />.
	/// </value>
	public bool IsMaximizeButtonAllowed
	{
		get => this.GetValue(IsMaximizeButtonAllowedProperty);
		set => this.SetValue(IsMaximizeButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether an inner border is drawn around the window client area when the window is in its maximized state.
	/// </summary>
	/// <value>
	/// <see langword="true" /> if an inner border is drawn around the window client area when the window is in its maximized state; otherwise, <see langword="false" />.
	/// </value>
	public bool IsMaximizedFrameVisible
	{
		get => this.GetValue(IsMaximizedFrameVisibleProperty);
		set => this.SetValue(IsMaximizedFrameVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the minimize button is allowed and visible.
	/// </summary>
	/// <value>
	/// <see langword="true" /> if the minimize button is allowed and visible; otherwise, <see langword="false" />.
	/// </value>
	public bool IsMinimizeButtonAllowed
	{
		get => this.GetValue(IsMinimizeButtonAllowedProperty);
		set => this.SetValue(IsMinimizeButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the restore button is allowed and visible.
	/// </summary>
	/// <value>
	/// <see langword="true" /> if the restore button is allowed and visible; otherwise, <see langword="false" />.
	/// </value>
	public bool IsRestoreButtonAllowed
	{
		get => this.GetValue(IsRestoreButtonAllowedProperty);
		set => this.SetValue(IsRestoreButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the shadow is enabled.
	/// </summary>
	/// <value>
	/// <see langword="true" /> if the shadow is enabled; otherwise, <see langword="false" />.
	/// </value>
	public bool IsShadowEnabled
	{
		get => this.GetValue(IsShadowEnabledProperty);
		set => this.SetValue(IsShadowEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets a structure that defines the window's left, top, width and height bounds.
	/// </summary>
	/// <value>A structure that defines the window's left, top, width and height bounds.</value>
	public Rect LayoutBounds
	{
		// An unset (NaN) Width or Height is reported as the measured size. The setter writes only
		// the components that differ.
		get => new Rect(this.Left, this.Top, double.IsNaN(this.Width) ? this.Bounds.Width : this.Width, double.IsNaN(this.Height) ? this.Bounds.Height : this.Height);
		set
		{
			if (this.Left != value.X) this.Left = value.X;
			if (this.Top != value.Y) this.Top = value.Y;
			if (this.Width != value.Width) this.Width = value.Width;
			if (this.Height != value.Height) this.Height = value.Height;
		}
	}

	/// <summary>
	/// Gets or sets the left position of window.
	/// </summary>
	/// <value>The left position of window.</value>
	public double Left
	{
		get => this.GetValue(LeftProperty);
		set => this.SetValue(LeftProperty, value);
	}

	/// <summary>
	/// Gets the <see cref="ICommand"/> to execute the maximize window operation (only usable if the window has a title bar).
	/// </summary>
	/// <value>The <see cref="ICommand"/> to execute the maximize window operation.</value>
	public ICommand? MaximizeCommand => this.TitleBar?.MaximizeCommand;

	/// <summary>
	/// Gets the <see cref="ICommand"/> to execute the minimize window operation (only usable if the window has a title bar).
	/// </summary>
	/// <value>The <see cref="ICommand"/> to execute the minimize window operation.</value>
	public ICommand? MinimizeCommand => this.TitleBar?.MinimizeCommand;

	/// <summary>
	/// Gets or sets the minimum width used when the window is minimized.
	/// </summary>
	/// <value>
	/// The minimum width used when the window is minimized.
	/// </value>
	public static double MinimizedWidth
	{
		get => minimizedWidth;
		set => minimizedWidth = value;
	}

	/// <summary>
	/// Called when the template's name scope is initialized after the template has been applied.
	/// </summary>
	/// <param name="e">The event args.</param>
	/// <remarks>
	/// The <see cref="OnApplyTemplate"/> method is called when a new template is applied. In
	/// the case that a new template is applied, it is necessary to undo bindings and event
	/// handler connections that were set up in any previous call to the
	/// <see cref="OnApplyTemplate"/> method for a previously applied template, and then on any new
	/// template that may exist re-create bindings, gather new control part references (via
	/// <see cref="Control.GetTemplateChild"/> calls) and set up event handler connections on those new
	/// part template child objects.
	/// </remarks>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		// A template without PART_TitleBar leaves TitleBar null. MaximizeCommand, MinimizeCommand
		// and RestoreCommand are then null as well.
		this.TitleBar = e.NameScope.Find<ChromedTitleBar>("PART_TitleBar");
	}

	/// <summary>
	/// Creates the automation peer for the window.
	/// </summary>
	/// <returns>The automation peer for the window.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() => new WindowControlAutomationPeer(this);

	/// <summary>
	/// Handles the got focus event.
	/// </summary>
	/// <param name="e">The focus event arguments.</param>
	protected override void OnGotFocus(GotFocusEventArgs e)
	{
		// IsActive is derived from keyboard focus, so focus moving between descendants keeps it
		// true. OnActiveChanged raises Activated or Deactivated only when the value actually
		// changes.
		base.OnGotFocus(e);

		this.IsActive = this.IsKeyboardFocusWithin;
	}

	/// <summary>
	/// Handles the lost focus event.
	/// </summary>
	/// <param name="e">The focus event arguments.</param>
	protected override async void OnLostFocus(RoutedEventArgs e)
	{
		base.OnLostFocus(e);

		if (!this.IsKeyboardFocusWithin)
		{
			// A lost focus that moved into a popup hosted by this window keeps the window active.
			// In every other case, IsActive follows IsKeyboardFocusWithin as it stands after the
			// await.
			try
			{
				// Remain active while focus is within an open popup hosted by the window
				if (await this.CheckIfActiveOrInputElementWithin())
					return;
			}
			catch (TaskCanceledException)
			{
			}
		}

		this.IsActive = this.IsKeyboardFocusWithin;
	}

	/// <summary>
	/// Called when the pointer moved event is received.
	/// </summary>
	/// <param name="e">The <see cref="PointerEventArgs" /> that contains the event data.</param>
	protected override void OnPointerMoved(PointerEventArgs e)
	{
		var pt = e.GetPosition(this);
		var op = this.HitTestResizeOperation(pt);
		StandardCursorType cursor;
		switch (op)
		{
			case ResizeOperation.Top:
			case ResizeOperation.Bottom:
				cursor = StandardCursorType.SizeNorthSouth;
				break;
			case ResizeOperation.Left:
			case ResizeOperation.Right:
				cursor = StandardCursorType.SizeWestEast;
				break;
			case ResizeOperation.BottomLeft:
				cursor = StandardCursorType.BottomLeftCorner;
				break;
			case ResizeOperation.TopLeft:
				cursor = StandardCursorType.TopLeftCorner;
				break;
			case ResizeOperation.TopRight:
				cursor = StandardCursorType.TopRightCorner;
				break;
			case ResizeOperation.BottomRight:
				cursor = StandardCursorType.BottomRightCorner;
				break;
			default:
				cursor = StandardCursorType.Arrow;
				break;
		}
		this.Cursor = new Cursor(cursor);

		// The cursor reflects the hit test on every move, even during a drag. A drag move takes
		// precedence over a resize.
		if (this.isDragMove)
			this.UpdateDragMove(e);
		else if (this.resizeOperation != ResizeOperation.None)
			this.DragResize(e);

		base.OnPointerMoved(e);
	}

	/// <summary>
	/// Called when the pointer pressed event is received.
	/// </summary>
	/// <param name="e">The <see cref="PointerPressedEventArgs" /> that contains the event data.</param>
	protected override void OnPointerPressed(PointerPressedEventArgs e)
	{
		var pt = e.GetPosition(this);
		var op = this.HitTestResizeOperation(pt);
		// A press on a resize edge starts a resize. Any other press activates the window if it is
		// not already active.
		if (op != ResizeOperation.None)
			this.StartDragResize(e, op);
		else if (!this.IsActive)
			this.Activate();

		// Presses are always marked handled here, so they do not reach ancestors of the window.
		e.Handled = true;
		base.OnPointerPressed(e);
	}

	/// <summary>
	/// Called when the pointer released event is received.
	/// </summary>
	/// <param name="e">The <see cref="PointerReleasedEventArgs" /> that contains the event data.</param>
	protected override void OnPointerReleased(PointerReleasedEventArgs e)
	{
		this.StopDragMoveAndResize();

		base.OnPointerReleased(e);
	}

	/// <summary>
	/// Gets the <see cref="ICommand"/> to execute the restore window operation (only usable if the window has a title bar).
	/// </summary>
	/// <value>The <see cref="ICommand"/> to execute the restore window operation.</value>
	public ICommand? RestoreCommand => this.TitleBar?.RestoreCommand;

	/// <summary>
	/// Gets or sets the bounds of the restored window state.
	/// </summary>
	/// <value>The bounds of the restored window state.</value>
	public Rect RestoredBounds
	{
		get => this.GetValue(RestoredBoundsProperty);
		set => this.SetValue(RestoredBoundsProperty, value);
	}

	/// <summary>
	/// Gets or sets the shadow color.
	/// </summary>
	/// <value>The shadow color.</value>
	public Color ShadowColor
	{
		get => this.GetValue(ShadowColorProperty);
		set => this.SetValue(ShadowColorProperty, value);
	}

	/// <summary>
	/// Gets or sets the shadow opacity.
	/// </summary>
	/// <value>The shadow opacity, a value between 0 and 1.</value>
	public double ShadowOpacity
	{
		get => this.GetValue(ShadowOpacityProperty);
		set => this.SetValue(ShadowOpacityProperty, value);
	}

	/// <summary>
	/// Called when <see cref="StartDragMove(PointerPressedEventArgs)"/> is called to optionally handle behavior and return an indication of whether drag move is allowed.
	/// </summary>
	/// <param name="e">The original pressed event arguments.</param>
	/// <returns>Whether drag move is allowed.</returns>
	protected virtual bool ShouldDragMoveWithExternalLogic(PointerPressedEventArgs e) => false;

	/// <summary>
	/// Shows the window.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Nothing happens if the window is already visible.
	/// </para>
	/// </remarks>
	public void Show()
	{
		// Opened is raised only while the window is not visible.
		if (this.IsVisible)
			return;

		this.OnOpened();
	}

	/// <summary>
	/// Gets the template settings for this control.
	/// </summary>
	/// <value>The template settings for this control.</value>
	public WindowControlTemplateSettings TemplateSettings => this.templateSettings;

	/// <summary>
	/// Gets or sets the title of the window.
	/// </summary>
	/// <value>The title of the window.</value>
	public string? Title
	{
		get => this.GetValue(TitleProperty);
		set => this.SetValue(TitleProperty, value);
	}

	/// <summary>
	/// Gets or sets the title bar theme.
	/// </summary>
	/// <value>The title bar theme.</value>
	public ControlTheme? TitleBarTheme
	{
		get => this.GetValue(TitleBarThemeProperty);
		set => this.SetValue(TitleBarThemeProperty, value);
	}

	/// <summary>
	/// Toggles the window state between <see cref="WindowState.Normal"/> and <see cref="WindowState.Maximized"/>.
	/// </summary>
	public void ToggleWindowState()
	{
		// Any state other than Normal counts as Maximized, so a minimized window toggles to
		// Normal. The title bar's commands are preferred so its own state logic runs. Without a
		// title bar, SetCurrentValue changes the state without replacing an existing binding.
		var currentState = (this.WindowState == WindowState.Normal) ? WindowState.Normal : WindowState.Maximized;
		var newState = currentState switch
		{
			WindowState.Normal => WindowState.Maximized,
			WindowState.Maximized => WindowState.Normal,
			_ => throw new InvalidOperationException()
		};

		if (newState == WindowState.Maximized && this.MaximizeCommand != null)
			this.MaximizeCommand.Execute(null);
		else if (newState == WindowState.Normal && this.RestoreCommand != null)
			this.RestoreCommand.Execute(null);
		else
			this.SetCurrentValue(WindowStateProperty, newState);
	}

	/// <summary>
	/// Gets or sets the top position of window.
	/// </summary>
	/// <value>The top position of window.</value>
	public double Top
	{
		get => this.GetValue(TopProperty);
		set => this.SetValue(TopProperty, value);
	}

	/// <summary>
	/// Gets or sets the window state.
	/// </summary>
	/// <value>The window state.</value>
	public WindowState WindowState
	{
		get => this.GetValue(WindowStateProperty);
		set => this.SetValue(WindowStateProperty, value);
	}

	/// <summary>
	/// Occurs when the <see cref="WindowControl"/> is activated.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? Activated
	{
		add => this.AddHandler(ActivatedEvent, value);
		remove => this.RemoveHandler(ActivatedEvent, value);
	}

	/// <summary>
	/// Occurs when the <see cref="WindowControl"/> closes.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? Closed
	{
		add => this.AddHandler(ClosedEvent, value);
		remove => this.RemoveHandler(ClosedEvent, value);
	}

	/// <summary>
	/// Occurs before the <see cref="WindowControl"/> closes.
	/// </summary>
	public event EventHandler<CancelRoutedEventArgs>? Closing
	{
		add => this.AddHandler(ClosingEvent, value);
		remove => this.RemoveHandler(ClosingEvent, value);
	}

	/// <summary>
	/// Occurs when the <see cref="WindowControl"/> is deactivated.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? Deactivated
	{
		add => this.AddHandler(DeactivatedEvent, value);
		remove => this.RemoveHandler(DeactivatedEvent, value);
	}

	/// <summary>
	/// Occurs after the <see cref="WindowControl"/> is moved with the drag move operation.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? DragMoved
	{
		add => this.AddHandler(DragMovedEvent, value);
		remove => this.RemoveHandler(DragMovedEvent, value);
	}

	/// <summary>
	/// Occurs before the <see cref="WindowControl"/> is moved with the drag move operation.
	/// </summary>
	public event EventHandler<CancelRoutedEventArgs>? DragMoving
	{
		add => this.AddHandler(DragMovingEvent, value);
		remove => this.RemoveHandler(DragMovingEvent, value);
	}

	/// <summary>
	/// Occurs after the <see cref="WindowControl"/> is resized with the drag resize operation.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? DragResized
	{
		add => this.AddHandler(DragResizedEvent, value);
		remove => this.RemoveHandler(DragResizedEvent, value);
	}

	/// <summary>
	/// Occurs before the <see cref="WindowControl"/> is resized with the drag resize operation.
	/// </summary>
	public event EventHandler<CancelRoutedEventArgs>? DragResizing
	{
		add => this.AddHandler(DragResizingEvent, value);
		remove => this.RemoveHandler(DragResizingEvent, value);
	}

	/// <summary>
	/// Occurs when the <see cref="WindowControl"/> has changed location.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? LocationChanged
	{
		add => this.AddHandler(LocationChangedEvent, value);
		remove => this.RemoveHandler(LocationChangedEvent, value);
	}

	/// <summary>
	/// Occurs when the <see cref="WindowControl"/> is opened.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? Opened
	{
		add => this.AddHandler(OpenedEvent, value);
		remove => this.RemoveHandler(OpenedEvent, value);
	}

	/// <summary>
	/// Occurs when the <see cref="WindowControl"/> changes window state.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? StateChanged
	{
		add => this.AddHandler(StateChangedEvent, value);
		remove => this.RemoveHandler(StateChangedEvent, value);
	}

	/// <summary>
	/// Occurs after the <see cref="WindowControl"/> title bar is double tapped.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? TitleBarDoubleTapped
	{
		add => this.AddHandler(TitleBarDoubleTappedEvent, value);
		remove => this.RemoveHandler(TitleBarDoubleTappedEvent, value);
	}

	/// <summary>
	/// Occurs when the menu is opening from the <see cref="WindowControl"/> title bar.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This event lets you customize the popup menu item behavior.  You can customize the menu at this time, if needed.
	/// </para>
	/// </remarks>
	public event EventHandler<MenuEventArgs>? TitleBarMenuOpening
	{
		add => this.AddHandler(TitleBarMenuOpeningEvent, value);
		remove => this.RemoveHandler(TitleBarMenuOpeningEvent, value);
	}

	/// <summary>
	/// Occurs when the window is activated.
	/// </summary>
	private void OnActivated()
	{
		var e = new RoutedEventArgs(ActivatedEvent, this);
		this.OnActivated(e);
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Closed the window.
	/// </summary>
	private void OnClosed()
	{
		var e = new RoutedEventArgs(ClosedEvent, this);
		this.OnClosed(e);
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Occurs when the window is closing.
	/// </summary>
	private void OnClosing(out bool cancel)
	{
		// The virtual OnClosing runs before routed handlers, and Cancel is read only after both
		// have run.
		var closingEventArgs = new CancelRoutedEventArgs(ClosingEvent, this);
		this.OnClosing(closingEventArgs);
		this.RaiseEvent(closingEventArgs);
		cancel = closingEventArgs.Cancel;
	}

	/// <summary>
	/// Occurs when the window is deactivated.
	/// </summary>
	private void OnDeactivated()
	{
		var e = new RoutedEventArgs(DeactivatedEvent, this);
		this.OnDeactivated(e);
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Occurs when the window has been dragged to a new position.
	/// </summary>
	private void OnDragMoved()
	{
		var e = new RoutedEventArgs(DragMovedEvent, this);
		this.OnDragMoved(e);
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Occurs before the window is dragged to a new position.
	/// </summary>
	private void OnDragMoving(out bool cancel)
	{
		var cancelEventArgs = new CancelRoutedEventArgs(DragMovingEvent, this);
		this.OnDragMoving(cancelEventArgs);
		this.RaiseEvent(cancelEventArgs);
		cancel = cancelEventArgs.Cancel;
	}

	/// <summary>
	/// Occurs when the window has resized.
	/// </summary>
	private void OnDragResized()
	{
		var e = new RoutedEventArgs(DragResizedEvent, this);
		this.OnDragResized(e);
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Occurs before the window is resized.
	/// </summary>
	private void OnDragResizing(out bool cancel)
	{
		var cancelEventArgs = new CancelRoutedEventArgs(DragResizingEvent, this);
		this.OnDragResizing(cancelEventArgs);
		this.RaiseEvent(cancelEventArgs);
		cancel = cancelEventArgs.Cancel;
	}

	/// <summary>
	/// Occurs when the window has changed location (the <see cref="Top"/> and/or <see cref="Left"/> values have cahged).
	/// </summary>
	private void OnLocationChanged()
	{
		var e = new RoutedEventArgs(LocationChangedEvent, this);
		this.OnLocationChanged(e);
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Occurs when the window has opened.
	/// </summary>
	private void OnOpened()
	{
		var e = new RoutedEventArgs(OpenedEvent, this);
		this.OnOpened(e);
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Occurs when the window state has changed.
	/// </summary>
	private void OnStateChanged()
	{
		var e = new RoutedEventArgs(StateChangedEvent, this);
		this.OnStateChanged(e);
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Occurs after the title bar is double tapped.
	/// </summary>
	private void OnTitleBarDoubleTapped()
	{
		var e = new RoutedEventArgs(TitleBarDoubleTappedEvent, this);
		this.OnTitleBarDoubleTapped(e);
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Occurs when the menu is opening from the title bar.
	/// </summary>
	/// <param name="e">A <see cref="MenuEventArgs"/> that contains the event data.</param>
	private void RaiseTitleBarMenuOpening(MenuEventArgs e)
	{
		// Arguments passed in without a routed event or source are completed here. The override
		// again sees them before routed handlers.
		if (e.RoutedEvent == null)
		{
			e.RoutedEvent = TitleBarMenuOpeningEvent;
		}

		if (e.Source == null)
		{
			e.Source = this;
		}

		this.OnTitleBarMenuOpening(e);
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Occurs when the window is activated.
	/// </summary>
	/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnActivated(RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Occurs when the window is closed.
	/// </summary>
	/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnClosed(RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Occurs before the window is closed.
	/// </summary>
	/// <param name="e">A <see cref="CancelRoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnClosing(CancelRoutedEventArgs e)
	{
	}

	/// <summary>
	/// Occurs when the window is deactivated.
	/// </summary>
	/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnDeactivated(RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Occurs after the window is moved with the drag move operation.
	/// </summary>
	/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnDragMoved(RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Occurs before the window is moved with the drag move operation.
	/// </summary>
	/// <param name="e">A <see cref="CancelRoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnDragMoving(CancelRoutedEventArgs e)
	{
	}

	/// <summary>
	/// Occurs after the window is resized with the drag resize operation.
	/// </summary>
	/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnDragResized(RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Occurs before the window is resized with the drag resize operation.
	/// </summary>
	/// <param name="e">A <see cref="CancelRoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnDragResizing(CancelRoutedEventArgs e)
	{
	}

	/// <summary>
	/// Occurs when the window location has changed (the <see cref="Top"/> and/or <see cref="Left"/> values have changed).
	/// </summary>
	/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnLocationChanged(RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Occurs when the window is opened.
	/// </summary>
	/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnOpened(RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Occurs when the window state has changed.
	/// </summary>
	/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnStateChanged(RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Occurs after the title bar is double tapped.
	/// </summary>
	/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnTitleBarDoubleTapped(RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Occurs when the menu is opening from the title bar.
	/// </summary>
	/// <param name="e">A <see cref="MenuEventArgs"/> that contains the event data.</param>
	protected virtual void OnTitleBarMenuOpening(MenuEventArgs e)
	{
	}

	/// <summary>
	/// Provides settings used by the <see cref="WindowControl"/> template.
	/// </summary>
	public class WindowControlTemplateSettings : AvaloniaObject
	{
		/// <summary>
		/// Identifies the <see cref="InnerCornerRadiusProperty"/> styled property.
		/// </summary>
		public static readonly StyledProperty<CornerRadius> InnerCornerRadiusProperty =
			AvaloniaProperty.Register<WindowControlTemplateSettings, CornerRadius>(nameof(InnerCornerRadius));

		/// <summary>
		/// Gets or sets the corner radius inside the window border.
		/// </summary>
		/// <value>The corner radius inside the window border.</value>
		public CornerRadius InnerCornerRadius
		{
			get => this.GetValue(InnerCornerRadiusProperty);
			set => this.SetValue(InnerCornerRadiusProperty, value);
		}
	}
}
