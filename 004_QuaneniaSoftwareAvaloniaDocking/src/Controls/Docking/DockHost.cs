using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Holds one layout tree (its <see cref="Child"/>) and the four auto-hide edges. The primary host sits in the
/// <see cref="DockSite"/>'s template; floating hosts sit in floating windows.
/// </summary>
public class DockHost : TemplatedControl, IDockNode, DockGuide
{
	/// <summary>
	/// Indexed by edge: 0 left, 1 top, 2 right, 3 bottom. The edge properties,
	/// GetAutoHideContainers and the tab strips in OnApplyTemplate all rely on this order.
	/// </summary>
	private readonly ToolWindowContainerCollection[] autoHideContainers = [new(), new(), new(), new()];
	private DockSite dockSite;
	private Control childPresenter;
	/// <summary>
	/// Same edge order as autoHideContainers. An entry stays null when the template has no strip
	/// for that edge.
	/// </summary>
	private AutoHideTabStrip[] autoHideTabStrips = new AutoHideTabStrip[4];
	private IDockNode deferredContent;
	private DockHost sourceDockHost;
	private DockingWindowState floatingState;
	private Point floatingLocation;
	/// <summary>
	/// Used until a tear-off sets a size from the source container or window.
	/// </summary>
	private Size floatingSize = new Size(300, 300);
	private Vector floatingDragOffset;
	private WindowState windowState;
	private bool isLayoutUpdatePending;
	private bool isChildChangeSuppressed;
	private AutoHidePopupController autoHidePopupController;
	private ToolWindowSplitter autoHideSplitter;
	private EventHandler stateChanged, siteChanged, panelsChanged, windowStateChanged, guidesChanged;

	#region Constructors

	/// <summary>Initializes a new instance of the <see cref="DockHost"/> class.</summary>
	public DockHost()
	{
		// Every container added to an edge becomes auto-hidden and owned by this host. Removal
		// does not reset either value.
		foreach (var containers in this.autoHideContainers)
		{
			containers.CollectionChanged += (_, e) =>
			{
				if (e.NewItems is not null)
				{
					foreach (ToolWindowContainer container in e.NewItems)
					{
						container.State = DockingWindowState.AutoHide;
						container.SetDockHost(this);
					}
				}
			};
		}
	}

	#endregion // Constructors

	#region Styled Properties

	/// <summary>Identifies the <see cref="Child"/> property.</summary>
	public static readonly StyledProperty<Control> ChildProperty = AvaloniaProperty.Register<DockHost, Control>(nameof(Child));

	/// <summary>The layout tree: a split container, tool container, document container or workspace.</summary>
	public Control Child
	{
		get => this.GetValue(ChildProperty);
		set => this.SetValue(ChildProperty, value);
	}

	/// <summary>Identifies the icon of a floating host.</summary>
	public static readonly StyledProperty<object> IconProperty = AvaloniaProperty.Register<DockHost, object>("Icon");

	/// <summary>Identifies the icon template of a floating host.</summary>
	public static readonly StyledProperty<IDataTemplate> IconTemplateProperty = AvaloniaProperty.Register<DockHost, IDataTemplate>("IconTemplate");

	/// <summary>Identifies the title of a floating host.</summary>
	public static readonly StyledProperty<string> TitleProperty = AvaloniaProperty.Register<DockHost, string>("Title");

	#endregion // Styled Properties

	#region Properties

	/// <summary>The dock site.</summary>
	public DockSite DockSite
	{
		get => this.dockSite;
		internal set
		{
			// Same site: no siteChanged and no walk of the tree.
			if (this.dockSite == value)
				return;

			this.dockSite = value;
			// Observers hear of the new site before the containers are re-pointed to this host.
			this.siteChanged?.Invoke(this, EventArgs.Empty);
			// The query is materialized before the loop, so SetDockHost never runs during the tree
			// walk.
			foreach (var container in DockTreeHelper.GetDescendantNodes<DockingWindowContainerBase>(this).Select(x => x.GetNode()).ToArray())
				container.SetDockHost(this);
		}
	}

	/// <summary>The workspace in the layout tree, if any.</summary>
	public Workspace Workspace => DockTreeHelper.GetDescendantNodes<Workspace>(this).Select(x => x.GetNode()).FirstOrDefault();

	/// <summary>Whether the host can close (a floating host).</summary>
	public bool CanClose => this.IsFloating();

	/// <summary>Whether the host holds no windows.</summary>
	public bool IsEmpty => DockTreeHelper.GetDescendantNodes<DockingWindow>(this).Count == 0;

	/// <summary>The thickness of the splitters.</summary>
	public double SplitterSize => this.dockSite?.SplitterSize ?? 5;

	/// <summary>What the host holds.</summary>
	public DockHostLayoutKind LayoutKind { get; private set; } = DockHostLayoutKind.Empty;

	/// <summary>Whether the auto-hide popup is open.</summary>
	public bool IsAutoHidePopupOpen => this.AutoHidePopupToolWindow is not null;

	/// <summary>The auto-hide popup.</summary>
	public Control AutoHidePopup { get; private set; }

	/// <summary>The tool window shown in the auto-hide popup.</summary>
	public ToolWindow AutoHidePopupToolWindow { get; private set; }

	/// <summary>The auto-hidden containers on the left edge.</summary>
	public ToolWindowContainerCollection AutoHideLeftContainers => this.autoHideContainers[0];

	/// <summary>The auto-hidden containers on the top edge.</summary>
	public ToolWindowContainerCollection AutoHideTopContainers => this.autoHideContainers[1];

	/// <summary>The auto-hidden containers on the right edge.</summary>
	public ToolWindowContainerCollection AutoHideRightContainers => this.autoHideContainers[2];

	/// <summary>The auto-hidden containers on the bottom edge.</summary>
	public ToolWindowContainerCollection AutoHideBottomContainers => this.autoHideContainers[3];

	/// <summary>The location of a temporary floating window.</summary>
	public Point? TemporaryFloatingWindowLocation { get; set; }

	/// <summary>The deferred "move content into host" action of a drag-created floating host.</summary>
	internal Func<DockLayoutManager, DockHost, bool, IDockNode> DeferredMoveContents { get; set; }

	/// <inheritdoc />
	IEnumerable<IDockNode> IDockNode.ChildNodes
	{
		get
		{
			// The child comes first, then the auto-hidden containers by edge (left, top, right,
			// bottom). A child that is not a node is skipped.
			var nodes = new List<IDockNode>();
			if (this.Child is IDockNode child)
				nodes.Add(child);
			foreach (var containers in this.autoHideContainers)
				nodes.AddRange(containers);
			return nodes;
		}
	}

	#endregion // Properties

	#region Events (observer hooks: state, site, panels, floating window state, size constraints)

	/// <summary>Occurs when a floating host's drag is requested.</summary>
	internal event EventHandler<PointerDragEventArgs> DragRequested;

	internal void AddStateChangedHandler(EventHandler handler) => this.stateChanged += handler;
	internal void RemoveStateChangedHandler(EventHandler handler) => this.stateChanged -= handler;
	internal void AddSiteChangedHandler(EventHandler handler) => this.siteChanged += handler;
	internal void RemoveSiteChangedHandler(EventHandler handler) => this.siteChanged -= handler;
	internal void AddPanelsChangedHandler(EventHandler handler) => this.panelsChanged += handler;
	internal void RemovePanelsChangedHandler(EventHandler handler) => this.panelsChanged -= handler;
	internal void AddWindowStateChangedHandler(EventHandler handler) => this.windowStateChanged += handler;
	internal void RemoveWindowStateChangedHandler(EventHandler handler) => this.windowStateChanged -= handler;
	internal void AddGuidesChangedHandler(EventHandler handler) => this.guidesChanged += handler;
	internal void RemoveGuidesChangedHandler(EventHandler handler) => this.guidesChanged -= handler;

	#endregion // Events

	#region Layout

	/// <summary>The inner layout area (the child without the auto-hide strips).</summary>
	internal Control GetLayoutArea() => this.childPresenter ?? this;

	/// <summary>The MDI host inside this dock host.</summary>
	internal DockTabGroup GetMdiHost() => this.Workspace?.Content as DockTabGroup;

	/// <summary>Invalidates the host.</summary>
	internal void InvalidateLayout(bool value)
	{
		// Both the host and its child are invalidated, because a child swap can change either
		// size.
		this.InvalidateMeasure();
		(this.Child as Control)?.InvalidateMeasure();
	}

	/// <summary>Suspends the processing of <see cref="Child"/> changes while it is swapped.</summary>
	internal void SetChildChangeSuppressed(bool value) => this.isChildChangeSuppressed = value;

	/// <summary>Marks or clears a pending layout update.</summary>
	internal void SetLayoutUpdatePending(bool value) => this.isLayoutUpdatePending = value;

	/// <summary>Whether the host is still valid (a floating host must hold something).</summary>
	internal bool IsValid() => !this.IsFloating() || !this.IsEmpty || this.HasDeferredContent();

	/// <summary>Closes an invalid (empty) floating host.</summary>
	internal void CloseInvalid() => this.Close(true);

	/// <summary>Refreshes the floating host's title and icon from its content.</summary>
	internal void UpdateTitleAndIcon()
	{
		// The title and icon come from the selected window, or else the first one. With no window
		// they become null.
		var window = DockTreeHelper.GetDescendantNodes<DockingWindow>(this).Select(x => x.GetNode()).FirstOrDefault(x => x.IsSelected)
			?? DockTreeHelper.GetDescendantNodes<DockingWindow>(this).Select(x => x.GetNode()).FirstOrDefault();
		// SetCurrentValue changes the value without replacing a binding or style set on these
		// properties.
		this.SetCurrentValue(TitleProperty, window?.Title);
		this.SetCurrentValue(IconProperty, window?.Icon);
		this.SetCurrentValue(IconTemplateProperty, window?.IconTemplate);
	}

	/// <summary>Recomputes <see cref="LayoutKind"/>.</summary>
	internal void UpdateLayoutKind()
	{
		var child = this.Child;
		var floating = this.IsFloating();
		// Order matters: the floating cases come before the docked ones. A floating split
		// container is FloatingWindow, and FloatingTool needs the child itself to be a tool
		// container. Any other docked child is TabGroup.
		this.LayoutKind = child switch
		{
			null => DockHostLayoutKind.Empty,
			ToolWindowContainer when floating => DockHostLayoutKind.FloatingTool,
			global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Workspace when floating => DockHostLayoutKind.FloatingDocument,
			_ when floating => DockHostLayoutKind.FloatingWindow,
			SplitContainer => DockHostLayoutKind.CellPanel,
			global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Workspace => DockHostLayoutKind.Workspace,
			_ => DockHostLayoutKind.TabGroup,
		};
		// Raised even when the kind did not change.
		this.panelsChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>Refreshes the visible floating window.</summary>
	internal void NotifyStateChanged(bool value) => this.stateChanged?.Invoke(this, EventArgs.Empty);

	#endregion // Layout

	#region Auto-hide

	/// <summary>Returns the auto-hide containers of a side.</summary>
	internal ToolWindowContainerCollection GetAutoHideContainers(Dock side) => this.autoHideContainers[(4 - (int)side) % 4];

	/// <summary>Returns the auto-hide side of the container.</summary>
	internal Dock? GetAutoHideSide(ToolWindowContainer container)
	{
		// The mapping is its own inverse: index 1 gives (4 - 1) % 4 = 3 (Top), and index 3 gives 1
		// (Bottom).
		for (var i = 0; i < 4; i++)
		{
			if (this.autoHideContainers[i].Contains(container))
				return (Dock)((4 - i) % 4);
		}

		// The container is not auto-hidden on any edge of this host.
		return null;
	}

	/// <summary>Returns the left auto-hide tab strip.</summary>
	internal AutoHideTabStrip GetAutoHideTabStripLeft() => this.autoHideTabStrips[0];

	/// <summary>Returns the top auto-hide tab strip.</summary>
	internal AutoHideTabStrip GetAutoHideTabStripTop() => this.autoHideTabStrips[1];

	/// <summary>Returns the right auto-hide tab strip.</summary>
	internal AutoHideTabStrip GetAutoHideTabStripRight() => this.autoHideTabStrips[2];

	/// <summary>Returns the bottom auto-hide tab strip.</summary>
	internal AutoHideTabStrip GetAutoHideTabStripBottom() => this.autoHideTabStrips[3];

	/// <summary>Whether the auto-hide popup must stay open (focus inside, or in a menu opened from inside).</summary>
	internal bool ShouldKeepAutoHidePopupOpen() => this.AutoHidePopup is { } popup
		&& (popup.IsKeyboardFocusWithin || (TopLevel.GetTopLevel(popup)?.FocusManager?.GetFocusedElement() is ILogical focused && popup.IsLogicalAncestorOf(focused)));

	/// <summary>The timer of the auto-hide popup (hover and click on the edge tabs, pointer over the popup).</summary>
	internal AutoHidePopupController GetAutoHidePopupController() => this.autoHidePopupController ??= new AutoHidePopupController(this);

	/// <summary>
	/// Opens the auto-hide popup for the tool window: its container slides out from its edge at
	/// <see cref="ToolWindow.ContainerAutoHideSize"/>, with a splitter on the inner side that resizes it.
	/// </summary>
	internal void OpenAutoHidePopup(ToolWindow toolWindow)
	{
		// Nothing opens when the window has no container, when its container is not auto-hidden on
		// this host, or when the template has no Border popup.
		if (toolWindow?.ParentToolWindowContainer is not ToolWindowContainer container || this.GetAutoHideSide(container) is not Dock side || this.AutoHidePopup is not Border popup)
			return;

		// The previous popup is emptied first, so its container leaves the old panel before this
		// one is added.
		this.CloseAutoHidePopup(false, false);
		var horizontal = side is Dock.Left or Dock.Right;
		var splitter = new Border { Background = Brushes.Transparent, Cursor = new Cursor(horizontal ? StandardCursorType.SizeWestEast : StandardCursorType.SizeNorthSouth) };
		var panel = new DockPanel { Background = Brushes.Transparent };
		// The splitter goes on the opposite, inner side: (side + 2) % 4 turns Left 0 into Right 2
		// and Bottom 1 into Top 3.
		DockPanel.SetDock(splitter, (Dock)(((int)side + 2) % 4));
		panel.Children.Add(splitter);
		// The container is added last, so the DockPanel gives it the space the splitter leaves.
		panel.Children.Add(container);
		var size = container.GetAutoHideContainerSize();
		// Only the size across the edge is fixed. For example, a width of 200 plus a 5 splitter
		// makes a 205 panel. The other axis stretches along the edge.
		if (horizontal)
			(splitter.Width, panel.Width) = (this.SplitterSize, size.Width + this.SplitterSize);
		else
			(splitter.Height, panel.Height) = (this.SplitterSize, size.Height + this.SplitterSize);

		// The popup hugs its edge and stretches along it.
		popup.HorizontalAlignment = side == Dock.Left ? HorizontalAlignment.Left : side == Dock.Right ? HorizontalAlignment.Right : HorizontalAlignment.Stretch;
		popup.VerticalAlignment = side == Dock.Top ? VerticalAlignment.Top : side == Dock.Bottom ? VerticalAlignment.Bottom : VerticalAlignment.Stretch;
		popup.Child = panel;
		popup.IsVisible = true;
		// The container is before the splitter on the left and top edges and after it on the right
		// and bottom, so the splitter always moves the container's inner edge.
		var element = new SplitterElement
		{
			Control = splitter,
			ElementBefore = side is Dock.Left or Dock.Top ? container : null,
			ElementAfter = side is Dock.Right or Dock.Bottom ? container : null,
			Orientation = horizontal ? Orientation.Horizontal : Orientation.Vertical,
		};
		this.autoHideSplitter = new ToolWindowSplitter(this, element, side, true, true);
		// Set last: IsAutoHidePopupOpen is derived from this value.
		this.AutoHidePopupToolWindow = toolWindow;
	}

	/// <summary>Closes the auto-hide popup (its container leaves it).</summary>
	internal void CloseAutoHidePopup(bool focusSite, bool animate)
	{
		// Clearing the panel detaches the container, so it can be placed elsewhere.
		if (this.AutoHidePopup is Border popup)
		{
			(popup.Child as Panel)?.Children.Clear();
			popup.Child = null;
			popup.IsVisible = false;
		}

		// The splitter is dropped together with the popup content.
		this.autoHideSplitter = null;
		this.AutoHidePopupToolWindow = null;
	}

	#endregion // Auto-hide

	#region Floating

	/// <summary>Whether the host is floating.</summary>
	public bool IsFloating() => this.dockSite is not null && this.dockSite.PrimaryDockHost != this;

	/// <summary>Whether the host is not floating.</summary>
	internal bool IsNotFloating() => !this.IsFloating();

	/// <summary>Whether the floating window is shown.</summary>
	internal bool IsFloatingWindowShown() => this.IsFloating() && this.IsVisible && !this.IsEmpty;

	/// <summary>The floating location.</summary>
	internal Point GetFloatingLocation() => this.floatingLocation;

	/// <summary>The floating size.</summary>
	internal Size GetFloatingSize() => this.floatingSize;

	/// <summary>Remembers the host a floating host was torn from.</summary>
	internal void SetSourceDockHost(DockHost source) => this.sourceDockHost = source;

	/// <summary>Sets the state of the floating host's windows.</summary>
	internal void SetFloatingState(DockingWindowState state) => this.floatingState = state;

	/// <summary>Whether the host has deferred content.</summary>
	internal bool HasDeferredContent() => this.deferredContent is not null || this.DeferredMoveContents is not null;

	/// <summary>The deferred content.</summary>
	internal IDockNode GetDeferredContent() => this.deferredContent;

	/// <summary>Sets or clears the deferred content.</summary>
	internal void SetDeferredContent(IDockNode node) => this.deferredContent = node;

	/// <summary>Starts moving the floating host (raises the drag request the floating window handles).</summary>
	internal void BeginDrag(Vector offset, PointerPressedEventArgs e, PixelPoint? screenPoint)
		=> this.DragRequested?.Invoke(this, new PointerDragEventArgs(offset, e, screenPoint));

	/// <summary>Whether the host holds more than one container.</summary>
	internal bool HasMultipleContainers() => DockTreeHelper.GetDescendantNodes<DockingWindowContainerBase>(this, x => x.ContainsDockingWindows).Count > 1;

	/// <summary>Whether the host holds only transient windows.</summary>
	internal bool HasOnlyTransientWindows() => false;

	/// <summary>Whether a floating host shows its own title bar.</summary>
	internal bool HasTitleBar() => this.LayoutKind != DockHostLayoutKind.FloatingTool;

	/// <summary>Whether the floating window has an owner window.</summary>
	internal bool HasOwnerWindow() => true;

	/// <summary>Whether the floating window shows in the taskbar.</summary>
	internal bool GetShowInTaskbar() => false;

	/// <summary>The state of the floating window.</summary>
	internal WindowState GetWindowState() => this.windowState;

	/// <summary>Sets the state of the floating window.</summary>
	internal void SetWindowState(WindowState value)
	{
		// Observers get a notification here; OnFloatingWindowStateChanged records the state
		// without raising one.
		this.windowState = value;
		this.windowStateChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>The state of the floating window.</summary>
	internal WindowState GetFloatingWindowState() => this.windowState;

	/// <summary>Called when the floating window's state changed.</summary>
	internal void OnFloatingWindowStateChanged(WindowState value) => this.windowState = value;

	/// <summary>The preferred location of the docked items.</summary>
	internal Point? GetPreferredDockedItemLocation() => this.floatingLocation;

	/// <summary>The minimum floating size.</summary>
	internal Size GetMinimumFloatingSize() => (this.Child as ContainerDockNode)?.MinSize ?? default;

	/// <summary>The maximum floating size.</summary>
	internal Size GetMaximumFloatingSize() => (this.Child as ContainerDockNode)?.MaxSize ?? new Size(double.PositiveInfinity, double.PositiveInfinity);

	/// <summary>Sets the floating location.</summary>
	internal void SetFloatingLocation(Point location) => this.floatingLocation = location;

	/// <summary>Sets the floating size.</summary>
	internal void SetFloatingSize(Size size) => this.floatingSize = size;

	/// <summary>The floating drag offset.</summary>
	internal Vector GetFloatingDragOffset() => this.floatingDragOffset;

	/// <summary>Sets the floating drag offset.</summary>
	internal void SetFloatingDragOffset(Vector offset) => this.floatingDragOffset = offset;

	/// <summary>Sets the temporary floating window behavior.</summary>
	internal void SetTemporaryFloatingWindowBehavior(object behavior) { }

	/// <summary>Closes a floating host and unregisters it from the site.</summary>
	internal void Close(bool force)
	{
		// The primary host never closes. Without force, only an empty floating host closes.
		if (!this.IsFloating() || (!force && !this.IsEmpty))
			return;

		// The observers take the floating window off the site while the host still knows its site, then the host leaves it
		this.dockSite?.RemoveFloatingDockHost(this);
		this.siteChanged?.Invoke(this, EventArgs.Empty);
		// The field is cleared directly, so the DockSite setter does not raise siteChanged a
		// second time or re-point the containers.
		this.dockSite = null;
	}

	#endregion // Floating

	#region Overrides

	/// <inheritdoc />
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);
		// Every template part is optional, and each lookup may return null.
		this.childPresenter = e.NameScope.Find<Control>("PART_ChildPresenter");
		this.AutoHidePopup = e.NameScope.Find<Control>("PART_AutoHidePopup");
		if (this.AutoHidePopup is { } popup)
		{
			// Pointer over the popup or leaving it drives the same auto-hide timer as the edge
			// tabs.
			popup.PointerEntered += (_, _) => this.GetAutoHidePopupController().BeginAutoHide(this.AutoHidePopupToolWindow, false);
			popup.PointerExited += (_, _) => this.GetAutoHidePopupController().EndAutoHide(this.AutoHidePopupToolWindow, false);

			// Focus that leaves the popup (pointer elsewhere) lets it close, unless it went to a menu opened from the popup
			popup.LostFocus += (_, _) => global::Avalonia.Threading.Dispatcher.UIThread.Post(() =>
			{
				// Runs after a posted delay, so the check sees where focus went. The popup closes
				// at once only if the pointer is not over it.
				if (!this.ShouldKeepAutoHidePopupOpen() && !popup.IsPointerOver && this.IsAutoHidePopupOpen)
					this.GetAutoHidePopupController().EndAutoHide(this.AutoHidePopupToolWindow, true);
			});
		}
		// Same order as the container and strip arrays.
		string[] sides = ["Left", "Top", "Right", "Bottom"];
		for (var i = 0; i < 4; i++)
		{
			this.autoHideTabStrips[i] = e.NameScope.Find<AutoHideTabStrip>("PART_AutoHideTabStrip" + sides[i]);
			if (this.autoHideTabStrips[i] is { } strip)
				strip.ItemsSource = this.autoHideContainers[i];
		}
	}

	/// <summary>Swaps a host's old child for its new one among the host's logical children, taking the new one out of the split container that held it.</summary>
	internal static void ReplaceLogicalChild(IList<ILogical> logicalChildren, AvaloniaPropertyChangedEventArgs change)
	{
		// Static, so the old and new child come from the property change itself.
		if (change.OldValue is Control oldChild)
			logicalChildren.Remove(oldChild);
		if (change.NewValue is Control newChild)
		{
			(newChild.Parent as SplitContainerPanel)?.GetParentSplitContainer()?.Children.Remove(newChild);
			logicalChildren.Add(newChild);
		}
	}

	/// <inheritdoc />
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);
		if (change.Property == ChildProperty)
		{
			// Runs even while changes are suppressed or pending, so the logical tree always
			// matches Child.
			ReplaceLogicalChild(this.LogicalChildren, change);

			// A layout operation recomputes the kind when it flushes its updates
			if (!this.isChildChangeSuppressed && !this.isLayoutUpdatePending)
				this.UpdateLayoutKind();
		}
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new DockHostAutomationPeer(this);

	#endregion // Overrides

	#region DockGuide

	/// <inheritdoc />
	DockingWindowState IDockTarget.GetState(Dock? side) => DockingWindowState.Docked;

	/// <inheritdoc />
	DockHost IDockTarget.DockHost => this;

	bool DockGuide.HasDockGuides => true;

	bool DockGuide.RequiresReverseOrderInsertion => false;

	bool DockGuide.SupportsAttach(DockHost draggedDockHost) => false;

	bool DockGuide.SupportsInnerSideDock(DockHost draggedDockHost) => false;

	// A site has one workspace: a floating workspace docks into it (through its documents' guides), not beside it
	bool DockGuide.SupportsOuterSideDock(DockHost draggedDockHost) => draggedDockHost is not null && draggedDockHost != this && draggedDockHost.LayoutKind != DockHostLayoutKind.FloatingDocument;

	#endregion // DockGuide
}
