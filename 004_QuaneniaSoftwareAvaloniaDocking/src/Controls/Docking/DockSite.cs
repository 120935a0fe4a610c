using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Metadata;
using Avalonia.Styling;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// The root of a docking layout: its content (a split container of tool containers and a workspace) goes into the
/// primary <see cref="DockHost"/> of its template; it keeps the registry of windows and raises the docking events.
/// </summary>
public partial class DockSite : TemplatedControl, IDockNode
{
	/// <summary>
	/// Floating hosts in creation order. GetDockHosts puts the primary host in front of them.
	/// </summary>
	private readonly List<DockHost> floatingDockHosts = new();
	/// <summary>
	/// Hosted floating windows outlive a template change. OnApplyTemplate moves them to the new
	/// canvas.
	/// </summary>
	private readonly List<FloatingWindowControl> floatingWindows = new();
	private DockLayoutManager layoutManager;
	private DockHost primaryDockHost;
	private Canvas floatingWindowCanvas;
	private DockingWindow activeWindow;
	private DockContainer activeContainer;
	private DragContext dragContext;
	private DockGuidePanel guidePanel;

	/// <summary>Initializes a new instance of the <see cref="DockSite"/> class.</summary>
	public DockSite()
	{
		// A window added to the registry belongs to the site (and leaves it when removed)
		this.ToolWindows.CollectionChanged += this.OnWindowsRegistryChanged;
		// Both registries share one handler, so a window's site is released only when neither
		// holds it.
		this.DocumentWindows.CollectionChanged += this.OnWindowsRegistryChanged;
	}

	#region Styled Properties

	/// <summary>Identifies the <see cref="Content"/> property.</summary>
	public static readonly StyledProperty<Control> ContentProperty = AvaloniaProperty.Register<DockSite, Control>(nameof(Content));

	/// <summary>The layout: a split container, tool container or workspace, put into the primary dock host.</summary>
	[Content]
	public Control Content
	{
		get => this.GetValue(ContentProperty);
		set => this.SetValue(ContentProperty, value);
	}

	/// <summary>Identifies the <see cref="ToolWindowsHaveTabIcons"/> property.</summary>
	public static readonly StyledProperty<bool> ToolWindowsHaveTabIconsProperty = AvaloniaProperty.Register<DockSite, bool>(nameof(ToolWindowsHaveTabIcons));

	/// <summary>Whether tool window tabs show icons.</summary>
	public bool ToolWindowsHaveTabIcons { get => this.GetValue(ToolWindowsHaveTabIconsProperty); set => this.SetValue(ToolWindowsHaveTabIconsProperty, value); }

	/// <summary>Identifies the <see cref="ToolWindowsHaveTitleBarIcons"/> property.</summary>
	public static readonly StyledProperty<bool> ToolWindowsHaveTitleBarIconsProperty = AvaloniaProperty.Register<DockSite, bool>(nameof(ToolWindowsHaveTitleBarIcons));

	/// <summary>Whether tool window title bars show icons.</summary>
	public bool ToolWindowsHaveTitleBarIcons { get => this.GetValue(ToolWindowsHaveTitleBarIconsProperty); set => this.SetValue(ToolWindowsHaveTitleBarIconsProperty, value); }

	/// <summary>Identifies the <see cref="ToolWindowsHaveCloseButtons"/> property.</summary>
	public static readonly StyledProperty<bool> ToolWindowsHaveCloseButtonsProperty = AvaloniaProperty.Register<DockSite, bool>(nameof(ToolWindowsHaveCloseButtons), true);

	/// <summary>Whether tool window title bars have close buttons.</summary>
	public bool ToolWindowsHaveCloseButtons { get => this.GetValue(ToolWindowsHaveCloseButtonsProperty); set => this.SetValue(ToolWindowsHaveCloseButtonsProperty, value); }

	/// <summary>Identifies the <see cref="CanToolWindowsCloseOnMiddleClick"/> property.</summary>
	public static readonly StyledProperty<bool> CanToolWindowsCloseOnMiddleClickProperty = AvaloniaProperty.Register<DockSite, bool>(nameof(CanToolWindowsCloseOnMiddleClick), true);

	/// <summary>Whether a middle-click closes a tool window tab.</summary>
	public bool CanToolWindowsCloseOnMiddleClick { get => this.GetValue(CanToolWindowsCloseOnMiddleClickProperty); set => this.SetValue(CanToolWindowsCloseOnMiddleClickProperty, value); }

	/// <summary>Identifies the <see cref="ToolWindowsHaveToggleAutoHideButtons"/> property.</summary>
	public static readonly StyledProperty<bool> ToolWindowsHaveToggleAutoHideButtonsProperty = AvaloniaProperty.Register<DockSite, bool>(nameof(ToolWindowsHaveToggleAutoHideButtons), true);

	/// <summary>Whether tool window title bars have auto-hide buttons.</summary>
	public bool ToolWindowsHaveToggleAutoHideButtons { get => this.GetValue(ToolWindowsHaveToggleAutoHideButtonsProperty); set => this.SetValue(ToolWindowsHaveToggleAutoHideButtonsProperty, value); }

	/// <summary>Identifies the <see cref="ToolWindowsSingleTabLayoutBehavior"/> property.</summary>
	public static readonly StyledProperty<SingleTabLayoutBehavior> ToolWindowsSingleTabLayoutBehaviorProperty = AvaloniaProperty.Register<DockSite, SingleTabLayoutBehavior>(nameof(ToolWindowsSingleTabLayoutBehavior), SingleTabLayoutBehavior.Hide);

	/// <summary>Whether a tool container shows its tab strip for a single window.</summary>
	public SingleTabLayoutBehavior ToolWindowsSingleTabLayoutBehavior { get => this.GetValue(ToolWindowsSingleTabLayoutBehaviorProperty); set => this.SetValue(ToolWindowsSingleTabLayoutBehaviorProperty, value); }

	/// <summary>Identifies the <see cref="ToolWindowTabItemContainerTheme"/> property.</summary>
	public static readonly StyledProperty<ControlTheme> ToolWindowTabItemContainerThemeProperty = AvaloniaProperty.Register<DockSite, ControlTheme>(nameof(ToolWindowTabItemContainerTheme));

	/// <summary>The theme of tool window tabs.</summary>
	public ControlTheme ToolWindowTabItemContainerTheme { get => this.GetValue(ToolWindowTabItemContainerThemeProperty); set => this.SetValue(ToolWindowTabItemContainerThemeProperty, value); }

	/// <summary>Identifies the <see cref="ToolWindowsTabOverflowBehavior"/> property.</summary>
	public static readonly StyledProperty<TabOverflowBehavior> ToolWindowsTabOverflowBehaviorProperty = AvaloniaProperty.Register<DockSite, TabOverflowBehavior>(nameof(ToolWindowsTabOverflowBehavior), TabOverflowBehavior.Shrink);

	/// <summary>What tool window tab strips do when the tabs do not fit.</summary>
	public TabOverflowBehavior ToolWindowsTabOverflowBehavior { get => this.GetValue(ToolWindowsTabOverflowBehaviorProperty); set => this.SetValue(ToolWindowsTabOverflowBehaviorProperty, value); }

	/// <summary>Identifies the <see cref="ToolWindowsTabStripPlacement"/> property.</summary>
	public static readonly StyledProperty<Dock> ToolWindowsTabStripPlacementProperty = AvaloniaProperty.Register<DockSite, Dock>(nameof(ToolWindowsTabStripPlacement), Dock.Bottom);

	/// <summary>Where tool window tab strips are.</summary>
	public Dock ToolWindowsTabStripPlacement { get => this.GetValue(ToolWindowsTabStripPlacementProperty); set => this.SetValue(ToolWindowsTabStripPlacementProperty, value); }

	/// <summary>Identifies the <see cref="ToolWindowsTitleBarContextContentAlignment"/> property.</summary>
	public static readonly StyledProperty<ContextContentAlignment> ToolWindowsTitleBarContextContentAlignmentProperty = AvaloniaProperty.Register<DockSite, ContextContentAlignment>(nameof(ToolWindowsTitleBarContextContentAlignment), ContextContentAlignment.Far);

	/// <summary>Where the context content of tool window title bars goes.</summary>
	public ContextContentAlignment ToolWindowsTitleBarContextContentAlignment { get => this.GetValue(ToolWindowsTitleBarContextContentAlignmentProperty); set => this.SetValue(ToolWindowsTitleBarContextContentAlignmentProperty, value); }

	#endregion // Styled Properties

	#region Options

	/// <summary>Whether closed documents are unregistered from the site.</summary>
	public bool AreDocumentWindowsDestroyedOnClose { get; set; } = true;

	/// <summary>Whether new tabs go before the existing ones.</summary>
	public bool AreNewTabsInsertedBeforeExistingTabs { get; set; }

	/// <summary>Whether auto-hide applies to a whole tool container.</summary>
	public bool AutoHidePerContainer { get; set; } = true;

	/// <summary>Whether the close button closes a whole tool container.</summary>
	public bool ClosePerContainer { get; set; }

	/// <summary>Whether the auto-hide popup opens on hover.</summary>
	public bool AutoHidePopupOpensOnMouseHover { get; set; } = true;

	/// <summary>The delay before the auto-hide popup closes, in milliseconds.</summary>
	public double AutoHidePopupCloseDelay { get; set; } = 500;

	/// <summary>The delay before the auto-hide popup opens, in milliseconds.</summary>
	public double AutoHidePopupOpenDelay { get; set; } = 200;

	/// <summary>Whether dock guides animate.</summary>
	public bool IsDockGuideAnimationEnabled { get; set; } = true;

	/// <summary>Whether floating windows snap to the screen edges.</summary>
	public bool IsFloatingWindowSnapToScreenEnabled { get; set; } = true;

	/// <summary>Whether floating single tool containers have minimize buttons.</summary>
	public bool FloatingToolWindowContainersHaveMinimizeButtons { get; set; }

	/// <summary>Whether floating single tool containers have maximize buttons.</summary>
	public bool FloatingToolWindowContainersHaveMaximizeButtons { get; set; } = true;

	/// <summary>What a double-click on a floating tool container's title bar does.</summary>
	public FloatingWindowTitleBarDoubleClickMode FloatingToolWindowContainerTitleBarDoubleClickMode { get; set; }

	/// <summary>The gap kept between magnetic floating windows.</summary>
	public double MagnetismGapDistance { get; set; }

	/// <summary>The distance at which floating windows snap to each other.</summary>
	public double MagnetismSnapDistance { get; set; } = 10;

	/// <summary>The distance at which floating windows snap to the screen.</summary>
	public double FloatingWindowSnapToScreenThreshold { get; set; } = 10;

	/// <summary>The thickness of the splitters.</summary>
	public double SplitterSize { get; set; } = 5;

	#endregion // Options

	#region Properties

	/// <summary>The primary dock host (from the template).</summary>
	public DockHost PrimaryDockHost => this.primaryDockHost;

	/// <summary>The floating dock hosts.</summary>
	public IEnumerable<DockHost> FloatingDockHosts => this.floatingDockHosts;

	/// <summary>The registered tool windows.</summary>
	public ToolWindowCollection ToolWindows { get; } = new();

	/// <summary>The registered document windows.</summary>
	public DocumentWindowCollection DocumentWindows { get; } = new();

	/// <summary>The active window.</summary>
	public DockingWindow ActiveWindow
	{
		get => this.activeWindow;
		set
		{
			// Same window: no flags change and no timestamp is written.
			if (this.activeWindow == value)
				return;

			var old = this.activeWindow;
			this.activeWindow = value;
			// The old window is cleared before the new one is set, so at most one window has
			// IsActive true.
			old?.SetCurrentValue(DockingWindow.IsActiveProperty, false);
			if (value is not null)
			{
				value.SetCurrentValue(DockingWindow.IsActiveProperty, true);
				value.LastActiveDateTime = DateTime.Now;
				if (value.ParentContainer is DockContainer container)
					this.SetActiveContainer(container, true);
				// Only open documents become the primary document. Tool windows never do.
				if (value is DocumentWindow && value.IsCurrentlyOpen)
					this.PrimaryDocument = value;
			}
			else if (this.activeContainer is not null)
				this.SetActiveContainer(this.activeContainer, false);
		}
	}

	/// <summary>The primary (last active) document.</summary>
	public DockingWindow PrimaryDocument { get; set; }

	/// <summary>The docking window of the auto-hide popup.</summary>
	public ToolWindow AutoHidePopupToolWindow => this.primaryDockHost?.AutoHidePopupToolWindow;

	/// <summary>The site's MDI host.</summary>
	internal DockTabGroup MdiHost => this.WorkspaceDockHost?.GetMdiHost();

	/// <summary>The dock host that holds the workspace.</summary>
	internal DockHost WorkspaceDockHost => this.GetDockHosts().FirstOrDefault(x => x.Workspace is not null);

	/// <summary>The guide overlay shown on this site, over its target host (on top of the floating windows; over a native floating window, in its overlay layer).</summary>
	internal DockGuidePanel GuidePanel
	{
		get => this.guidePanel;
		set
		{
			// The old overlay leaves whatever panel held it, even when the new value is null.
			if (this.guidePanel is not null)
				(this.guidePanel.Parent as Panel)?.Children.Remove(this.guidePanel);

			this.guidePanel = value;
			// A host that is the content of a native Window gets the overlay in that window's
			// overlay layer. Any other host uses the site canvas. Without a target or layer the
			// panel is stored but not shown.
			if (value?.GetTargetDockHost() is not { } host || (host.Parent is Window ? OverlayLayer.GetOverlayLayer(host) : this.floatingWindowCanvas) is not { } canvas)
				return;

			// TranslatePoint gives null across unrelated trees, and the overlay then sits at the
			// origin.
			var location = host.TranslatePoint(default, canvas) ?? default;
			Canvas.SetLeft(value, location.X);
			Canvas.SetTop(value, location.Y);
			value.Width = host.Bounds.Width;
			value.Height = host.Bounds.Height;
			// Above every floating window, whose ZIndex only grows by one per
			// BringFloatingWindowToFront.
			value.ZIndex = int.MaxValue;
			canvas.Children.Add(value);
		}
	}

	/// <inheritdoc />
	IEnumerable<IDockNode> IDockNode.ChildNodes => this.GetDockHosts().ToArray();

	#endregion // Properties

	#region Events

	/// <summary>Occurs before windows open.</summary>
	public event EventHandler<DockingWindowsEventArgs> WindowsOpening;

	/// <summary>Occurs after windows opened.</summary>
	public event EventHandler<DockingWindowsEventArgs> WindowsOpened;

	/// <summary>Occurs before windows close; can be canceled.</summary>
	public event EventHandler<DockingWindowsCancelEventArgs> WindowsClosing;

	/// <summary>Occurs after windows closed.</summary>
	public event EventHandler<DockingWindowsEventArgs> WindowsClosed;

	/// <summary>Occurs when windows moved to another dock host.</summary>
	public event EventHandler<DockingWindowsEventArgs> WindowsDockHostChanged;

	/// <summary>Occurs when the state of windows changed.</summary>
	public event EventHandler<DockingWindowsEventArgs> WindowsStateChanged;

	/// <summary>Occurs before tool windows auto-hide; can be canceled and the side changed.</summary>
	public event EventHandler<DockingWindowsAutoHidingEventArgs> WindowsAutoHiding;

	/// <summary>Occurs when a window with no remembered place opens, so a handler can choose one.</summary>
	public event EventHandler<DockingWindowDefaultLocationEventArgs> WindowDefaultLocationRequested;

	/// <summary>Occurs before a docking menu opens; the handler can change or cancel the menu.</summary>
	public event EventHandler<DockingMenuEventArgs> DockingMenuOpening;

	/// <summary>Occurs before a floating window opens; the handler can change its size.</summary>
	public event EventHandler<FloatingWindowOpeningEventArgs> FloatingWindowOpening;

	#endregion // Events

	#region Registry

	/// <summary>Registers the window (called when its <see cref="DockingWindow.DockSite"/> is set).</summary>
	internal void RegisterWindow(DockingWindow window)
	{
		// Adding sets the window's DockSite, which can call back here. The Contains checks keep
		// that round trip from adding the window twice.
		if (window is ToolWindow toolWindow && !this.ToolWindows.Contains(toolWindow))
			this.ToolWindows.Add(toolWindow);
		else if (window is DocumentWindow documentWindow && !this.DocumentWindows.Contains(documentWindow))
			this.DocumentWindows.Add(documentWindow);
	}

	/// <summary>Unregisters the window.</summary>
	internal void UnregisterWindow(DockingWindow window)
	{
		if (window is ToolWindow toolWindow)
			this.ToolWindows.Remove(toolWindow);
		else if (window is DocumentWindow documentWindow)
			this.DocumentWindows.Remove(documentWindow);
	}

	private void OnWindowsRegistryChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
	{
		// A window added to either registry takes this site.
		foreach (DockingWindow window in e.NewItems ?? Array.Empty<DockingWindow>())
			window.DockSite = this;
		foreach (DockingWindow window in e.OldItems ?? Array.Empty<DockingWindow>())
		{
			// A removed window keeps its site when the other registry still holds it or when it
			// already belongs to another site.
			if (window.DockSite == this && !this.ToolWindows.Contains(window as ToolWindow) && !this.DocumentWindows.Contains(window as DocumentWindow))
				window.DockSite = null;
		}
	}

	/// <summary>Registers the window with the site.</summary>
	internal void AttachWindow(DockingWindow window) => window.DockSite = this;

	/// <summary>Finds a registered window by its unique id.</summary>
	internal DockingWindow FindWindow(Guid uniqueId)
		=> this.ToolWindows.Cast<DockingWindow>().Concat(this.DocumentWindows).FirstOrDefault(x => x.UniqueId == uniqueId);

	/// <summary>Whether the id is known as a window of the kind (no remembered layout exists, so only registered windows are known).</summary>
	internal bool IsKnownWindow(Guid uniqueId, DockingWindowItemKind kind)
		=> kind == DockingWindowItemKind.Tool ? this.ToolWindows.Any(x => x.UniqueId == uniqueId) : this.DocumentWindows.Any(x => x.UniqueId == uniqueId);

	/// <summary>The open documents.</summary>
	internal IEnumerable<DockingWindow> GetOpenDocuments() => this.DocumentWindows.Where(x => x.IsCurrentlyOpen).ToArray();

	/// <summary>The open windows.</summary>
	internal IEnumerable<DockingWindow> GetOpenWindows() => this.ToolWindows.Cast<DockingWindow>().Concat(this.DocumentWindows).Where(x => x.IsCurrentlyOpen).ToArray();

	/// <summary>All dock hosts: the primary one and the floating ones.</summary>
	internal IEnumerable<DockHost> GetDockHosts()
		=> (this.primaryDockHost is null ? this.floatingDockHosts : this.floatingDockHosts.Prepend(this.primaryDockHost)).ToArray();

	/// <summary>Sets the active container (only one is active).</summary>
	internal void SetActiveContainer(DockContainer container, bool isActive)
	{
		// Activating a container deactivates the one before it. Deactivating a container that is
		// not the active one leaves activeContainer unchanged.
		if (isActive && this.activeContainer != container && this.activeContainer is not null)
			this.activeContainer.IsActive = false;

		container.IsActive = isActive;
		this.activeContainer = isActive ? container : this.activeContainer == container ? null : this.activeContainer;
	}

	/// <summary>Closes the auto-hide popup.</summary>
	internal void CloseAutoHidePopups(bool value)
	{
		// Every host's popup closes, the floating ones included.
		foreach (var host in this.GetDockHosts())
			host.CloseAutoHidePopup(false, false);
	}

	/// <summary>Returns the layout manager of the site.</summary>
	internal DockLayoutManager GetLayoutManager() => this.layoutManager ??= new DockLayoutManager(this);

	#endregion // Registry

	#region Factories

	/// <summary>Creates a split container.</summary>
	internal static SplitContainer CreateSplitContainer(DockHost dockHost, Orientation orientation)
	{
		var splitContainer = new SplitContainer { Orientation = orientation };
		splitContainer.SetDockHost(dockHost);
		return splitContainer;
	}

	/// <summary>Creates a tool container.</summary>
	internal ToolWindowContainer CreateToolWindowContainer(DockHost dockHost)
	{
		var container = new ToolWindowContainer();
		container.SetDockHost(dockHost);
		return container;
	}

	/// <summary>Creates a document container.</summary>
	internal TabbedMdiContainer CreateTabbedMdiContainer(DockHost dockHost)
	{
		var container = new TabbedMdiContainer();
		container.SetDockHost(dockHost);
		return container;
	}

	/// <summary>Creates and registers a floating dock host.</summary>
	internal DockHost CreateFloatingDockHost()
	{
		// The host is listed before its site is set, so observers of that site change already find
		// it in FloatingDockHosts.
		var dockHost = new DockHost();
		this.floatingDockHosts.Add(dockHost);
		dockHost.DockSite = this;
		return dockHost;
	}

	/// <summary>Unregisters a floating dock host.</summary>
	internal void RemoveFloatingDockHost(DockHost dockHost) => this.floatingDockHosts.Remove(dockHost);

	/// <summary>Creates the floating window of a floating dock host.</summary>
	internal IDockHostOwner CreateFloatingWindow(DockHost dockHost, Control sourceContainer, Vector offset, bool deferFloat)
	{
		// A host torn from a container floats where the container was (moved by the offset, which its drag then takes off), at its size
		if (sourceContainer is not null && sourceContainer.TransformToVisual(this) is { } transform)
		{
			// (native windows are placed in screen pixels)
			var location = new Point(0, 0).Transform(transform) + offset;
			// Hosted windows use site coordinates. Native ones use screen pixels carried unscaled
			// in a Point, since ToPoint(1) keeps the pixel numbers.
			dockHost.SetFloatingLocation(this.UseHostedFloatingWindows() ? location : this.PointToScreen(location).ToPoint(1));
			dockHost.SetFloatingSize(sourceContainer.Bounds.Size);
			dockHost.SetFloatingDragOffset(offset);
		}
		// (a container in another native window, which no transform reaches: the new window takes that one's place, moved by the offset, and size)
		else if (sourceContainer is not null && !this.UseHostedFloatingWindows() && TopLevel.GetTopLevel(sourceContainer) is Window window)
		{
			// The DIP offset is scaled by the window's RenderScaling: an offset of (10, 20) at 1.5
			// adds (15, 30) pixels to the window position.
			dockHost.SetFloatingLocation((window.Position + (PixelVector)PixelPoint.FromPoint((Point)offset, window.RenderScaling)).ToPoint(1));
			// ClientSize is in DIPs, as is the size taken from Bounds above.
			dockHost.SetFloatingSize(window.ClientSize);
			dockHost.SetFloatingDragOffset(offset);
		}

		// Hosted windows get an adapter on the site canvas. Native windows get a window manager.
		return this.UseHostedFloatingWindows() ? new FloatingDockHostAdapter(dockHost) : new DockHostWindowManager(dockHost);
	}

	/// <summary>Creates a workspace.</summary>
	internal Workspace CreateWorkspace() => new Workspace();

	#endregion // Factories

	#region Event Raisers

	/// <summary>Raises <see cref="WindowsClosing"/>; returns whether it was canceled.</summary>
	internal bool RaiseWindowsClosing(IEnumerable<DockingWindow> windows)
	{
		var e = new DockingWindowsCancelEventArgs(windows);
		this.WindowsClosing?.Invoke(this, e);
		// True when a handler canceled; callers then leave the windows open.
		return e.Cancel;
	}

	/// <summary>Raises <see cref="WindowsClosed"/>.</summary>
	internal void RaiseWindowsClosed(IEnumerable<DockingWindow> windows) => this.WindowsClosed?.Invoke(this, new DockingWindowsEventArgs(windows));

	/// <summary>Raises <see cref="WindowsOpened"/>.</summary>
	internal void RaiseWindowsOpened(IEnumerable<DockingWindow> windows) => this.WindowsOpened?.Invoke(this, new DockingWindowsEventArgs(windows));

	/// <summary>Raises <see cref="WindowsOpening"/>.</summary>
	internal void RaiseWindowsOpening(IEnumerable<DockingWindow> windows) => this.WindowsOpening?.Invoke(this, new DockingWindowsEventArgs(windows));

	/// <summary>Raises <see cref="WindowsDockHostChanged"/>.</summary>
	internal void RaiseWindowsDockHostChanged(IEnumerable<DockingWindow> windows) => this.WindowsDockHostChanged?.Invoke(this, new DockingWindowsEventArgs(windows));

	/// <summary>Raises <see cref="WindowsStateChanged"/>.</summary>
	internal void RaiseWindowsStateChanged(IEnumerable<DockingWindow> windows) => this.WindowsStateChanged?.Invoke(this, new DockingWindowsEventArgs(windows));

	/// <summary>Raises <see cref="WindowDefaultLocationRequested"/>.</summary>
	internal void RaiseWindowDefaultLocationRequested(DockingWindowDefaultLocationEventArgs e) => this.WindowDefaultLocationRequested?.Invoke(this, e);

	/// <summary>Raises <see cref="WindowsAutoHiding"/>.</summary>
	internal void RaiseWindowsAutoHiding(DockingWindowsAutoHidingEventArgs e) => this.WindowsAutoHiding?.Invoke(this, e);

	/// <summary>Filters the dock guides shown for the dragged host over the target.</summary>
	internal DockGuideKinds FilterDockGuideKinds(DockHost draggedDockHost, DockGuide target, DockGuideKinds kinds) => kinds;

	/// <summary>Raises <see cref="FloatingWindowOpening"/>.</summary>
	internal void OnFloatingWindowOpening(FloatingWindowOpeningEventArgs e) => this.FloatingWindowOpening?.Invoke(this, e);

	/// <summary>Raises <see cref="DockingMenuOpening"/> before a docking menu opens.</summary>
	public void RaiseDockingMenu(DockingMenuEventArgs e)
	{
		// Current is visible to handlers only during the event. The finally clears it even when a
		// handler throws.
		DockingMenuEventArgs.Current = e;
		try { this.DockingMenuOpening?.Invoke(this, e); }
		finally { DockingMenuEventArgs.Current = null; }
	}

	/// <summary>Creates the docking menu of the window (Float, Dock, Auto Hide, Close) through <see cref="MenuFactory"/>.</summary>
	public MenuFlyout CreateDockingMenu(DockingWindow window)
	{
		var items = new List<Control>();
		void Add(string name, string text, System.Windows.Input.ICommand command)
			=> items.Add(MenuFactory.Current.CreateMenuItem(new MenuFactoryCreateMenuItemOptions { Name = name, Text = text, Command = command, Owner = window }));

		var manager = this.GetLayoutManager();
		var isFloating = window.IsFloating;
		var state = window.GetStateValue();
		// isFloating and state are captured when the menu is built. The can-execute checks do not
		// re-read them.
		Add("Float", "_Float", new Input.DelegateCommand<object>(_ => manager.FloatWindowGroup([window], null, null), _ => window.CanFloatResolved && !isFloating));
		// Dock applies to tool windows only: floating ones, or those in another state.
		Add("Dock", "_Dock", new Input.DelegateCommand<object>(_ => manager.PlaceWindows([window], DockingWindowState.Docked, null), _ => window is ToolWindow && window.CanDockResolved && (isFloating || state != DockingWindowState.Docked)));
		if (window is ToolWindow toolWindow)
			Add("AutoHide", "_Auto Hide", new Input.DelegateCommand<object>(_ => manager.AutoHideTool(toolWindow, null), _ => toolWindow.CanAutoHideResolved && state == DockingWindowState.Docked && !isFloating));
		// Needs a workspace host with an MDI host.
		Add("DockAsDocument", "Dock as Documen_t", new Input.DelegateCommand<object>(_ => manager.DockAsDocument(window, null), _ => state != DockingWindowState.Document && this.MdiHost is not null));
		if (window is DocumentWindow && window.ParentContainer is TabbedMdiContainer group && group.MdiHost is TabbedMdiHost mdiHost)
		{
			// Tab groups: move the document to the previous or next group, split all into a grid, merge them back
			var groups = DockTreeHelper.GetDescendantNodes<TabbedMdiContainer>(mdiHost, x => x.ContainsDockingWindows).Select(x => x.GetNode()).ToList();
			// The index is -1 when the group is not among the groups that hold windows, and both
			// move commands are then disabled.
			var index = groups.IndexOf(group);
			Add("MoveToPreviousTabGroup", "Move to P_revious Tab Group", new Input.DelegateCommand<object>(_ => manager.DockAsDocument(window, groups[index - 1]), _ => index > 0));
			Add("MoveToNextTabGroup", "Move to Ne_xt Tab Group", new Input.DelegateCommand<object>(_ => manager.DockAsDocument(window, groups[index + 1]), _ => index >= 0 && index < groups.Count - 1));
			// int.MaxValue puts no limit on the group count.
			Add("ArrangeDocumentsInGrid", "Arrange in _Grid", new Input.DelegateCommand<object>(_ => this.ArrangeDocumentsInGrid(Orientation.Horizontal, int.MaxValue), _ => mdiHost.GetDocuments().Count > 1));
			Add("ConsolidateMdiDocuments", "_Merge Tab Groups", new Input.DelegateCommand<object>(_ => this.ConsolidateMdiDocuments(), _ => groups.Count > 1));
		}

		// The separator always comes before Close, whatever items precede it.
		items.Add(MenuFactory.Current.CreateMenuSeparator());
		Add("Close", "_Close", new Input.DelegateCommand<object>(_ => manager.Close(window, CloseOptions.UserInitiated, false, true), _ => window.CanCloseResolved));

		return MenuFactory.Current.CreateMenuFlyout(new MenuFactoryCreateMenuFlyoutOptions { MenuItems = items });
	}

	#endregion // Event Raisers

	#region Tabbed MDI

	/// <summary>Splits the documents of each tabbed MDI host into a grid of tab groups, at most <paramref name="maxGroupCount"/> along <paramref name="orientation"/>.</summary>
	public void ArrangeDocumentsInGrid(Orientation orientation, int maxGroupCount) => this.GetLayoutManager().ArrangeDocumentsInGrid(orientation, maxGroupCount);

	/// <summary>Merges the tab groups of each tabbed MDI host back into one.</summary>
	public void ConsolidateMdiDocuments() => this.GetLayoutManager().ConsolidateMdiDocuments();

	#endregion // Tabbed MDI

	#region Floating and Drag

	/// <summary>Whether the auto-hide popup can show.</summary>
	internal bool CanShowAutoHidePopup() => this.IsEffectivelyVisible;

	/// <summary>Whether floating windows are hosted inside the site: native windows need a desktop application (single-view and headless hosts get hosted ones).</summary>
	internal bool UseHostedFloatingWindows() => Application.Current?.ApplicationLifetime is not global::Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;

	/// <summary>Whether floating is deferred during drags.</summary>
	internal bool IsFloatDeferredDuringDrag() => false;

	/// <summary>Begins a drag of a hosted floating window.</summary>
	internal DragContext BeginDragContext(FloatingWindowBase floatingWindow)
		=> this.dragContext = new DockGuideLayer(this, new DragSourceInfo(floatingWindow.GetFloatingWindowControl()));

	/// <summary>Ends a drag of a hosted floating window: a release over a guide docks it there.</summary>
	internal void EndDragContext(FloatingWindowBase floatingWindow, bool isReleased, Action completed)
	{
		this.CompleteDrag(floatingWindow.DockHost, isReleased);
		completed?.Invoke();
	}

	/// <summary>Begins a drag of a native floating window.</summary>
	internal DragContext BeginFloatingWindowDrag(DockHostWindowBase floatingWindow)
		=> this.dragContext = new DockGuideLayer(this, new DragSourceInfo(null, floatingWindow.DockHost));

	/// <summary>Applies the dock of a native floating window at the end of a drag.</summary>
	internal void ApplyFloatingWindowDock(DockHostWindowBase floatingWindow, bool commit, object target) => this.CompleteDrag(floatingWindow.DockHost, commit);

	/// <summary>Ends the current drag; when committed over a guide, moves the dragged host's contents to its target.</summary>
	private void CompleteDrag(DockHost dockHost, bool commit)
	{
		// The field is cleared first, so a second end of the same drag finds no context and moves
		// nothing.
		var context = this.dragContext;
		this.dragContext = null;
		// The target is read before the context is completed.
		var key = context?.GetActiveTarget() as DockGuideKey;
		context?.Complete(null);
		// An uncommitted release, a release with no guide under the pointer, or a missing host
		// only ends the drag.
		if (commit && key is not null && dockHost is not null)
			this.GetLayoutManager().MoveHostContents(dockHost, key.GetTarget(), key.GetDock());
	}

	/// <summary>Notifies a hosted floating window drag move (a point of this site).</summary>
	internal void NotifyWindowDragMove(Point position) => this.dragContext?.UpdatePointerPosition(this.PointToScreen(position));

	/// <summary>Prepares a floating window drag.</summary>
	internal void PrepareFloatingWindowDrag() { }

	/// <summary>Puts a hosted floating window on the site's canvas.</summary>
	internal void RegisterFloatingWindow(FloatingWindowControl window)
	{
		// A window already registered is not added to the canvas again.
		if (this.floatingWindows.Contains(window))
			return;

		this.floatingWindows.Add(window);
		// Before the template there is no canvas. OnApplyTemplate adds the registered windows
		// later.
		this.floatingWindowCanvas?.Children.Add(window);
	}

	/// <summary>Removes a hosted floating window from the site's canvas.</summary>
	internal void UnregisterFloatingWindow(FloatingWindowControl window)
	{
		this.floatingWindows.Remove(window);
		this.floatingWindowCanvas?.Children.Remove(window);
	}

	/// <summary>Returns the preview provider.</summary>
	internal IDockPreviewProvider GetPreviewProvider() => new NoDockPreviewProvider();

	/// <summary>Brings the dragged floating window to the front.</summary>
	internal void BringFloatingWindowToFront(FloatingWindowControl window) => window.ZIndex = this.floatingWindows.Count == 0 ? 0 : this.floatingWindows.Max(x => x.ZIndex) + 1;

	/// <summary>Whether the floating window is registered with this site and visible.</summary>
	internal bool IsFloatingWindowVisible(FloatingWindowControl window) => this.floatingWindows.Contains(window) && window.IsVisible;

	/// <summary>The dock host of the topmost visible native floating window under the screen point, other than the dragged one.</summary>
	internal DockHost GetNativeFloatingDockHostAt(PixelPoint point, DockHost draggedDockHost)
	{
		// The screen point is tested against each window's client area in its own coordinates. The
		// dragged host and hidden windows are skipped.
		var windows = this.floatingDockHosts.Where(x => x != draggedDockHost).Select(x => x.Parent as Window)
			.Where(x => x is { IsVisible: true } && new Rect(x.Bounds.Size).Contains(x.PointToClient(point))).ToArray();
		// After sorting by z-order, the last window is the topmost.
		Window.SortWindowsByZOrder(windows);
		return windows.LastOrDefault()?.Content as DockHost;
	}

	/// <summary>Keeps the dragged window above the target window.</summary>
	internal void KeepDraggedWindowAbove(FloatingWindowControl target, FloatingWindowControl dragged)
	{
		// Only the dragged window moves up; the target keeps its ZIndex.
		if (dragged.ZIndex <= target.ZIndex)
			dragged.ZIndex = target.ZIndex + 1;
	}

	private sealed class NoDockPreviewProvider : IDockPreviewProvider
	{
		public bool IsPreviewing(DockHost dockHost) => false;
	}

	#endregion // Floating and Drag

	#region Overrides

	/// <inheritdoc />
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);
		// The content leaves the old primary host first, so it can be given to the new one.
		if (this.primaryDockHost is not null)
			this.primaryDockHost.Child = null;

		this.floatingWindowCanvas = e.NameScope.Find<Canvas>("PART_FloatingWindowCanvas");
		// Hosted floating windows move from the old canvas to the new one.
		foreach (var window in this.floatingWindows)
		{
			(window.Parent as Panel)?.Children.Remove(window);
			this.floatingWindowCanvas?.Children.Add(window);
		}

		this.primaryDockHost = e.NameScope.Find<DockHost>("PART_PrimaryDockHost");
		if (this.primaryDockHost is not null)
		{
			// The primary host is assigned before its site is set, so IsFloating is false for it
			// when its child is set.
			this.primaryDockHost.DockSite = this;
			this.primaryDockHost.Child = this.Content;
		}
	}

	/// <inheritdoc />
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);
		// Before the template exists, the content waits for OnApplyTemplate.
		if (change.Property == ContentProperty && this.primaryDockHost is not null)
			this.primaryDockHost.Child = this.Content;
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new DockSiteAutomationPeer(this);

	#endregion // Overrides
}
