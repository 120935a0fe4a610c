using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Styling;
using Avalonia.VisualTree;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// The base of the tabbed containers of docking windows (tool and document containers): it holds the windows, their
/// selection and the breadcrumbs of the windows that left it.
/// </summary>
public abstract class DockingWindowContainerBase : TemplatedControl, ContainerDockNode, DockHostItem, DockContainer, IDockTarget
{
	private readonly DockingWindowCollection windows = new();
	// The windows and breadcrumbs in their order: a breadcrumb holds the place of a window that left
	private readonly List<object> slots = new();
	private DockHost assignedDockHost;
	private DockSite dockSite;
	private AdvancedTabControl tabControl;
	/// <summary>
	/// Null until set or until a window leaves a breadcrumb; once set it wins over the windows' own
	/// sizes.
	/// </summary>
	private Size? dockedSize;

	#region Constructors

	static DockingWindowContainerBase()
	{
		// The container itself does not take focus by default.
		FocusableProperty.OverrideDefaultValue<DockingWindowContainerBase>(false);
		// Class handlers run for every instance, so no per-instance subscription is needed.
		SelectedWindowProperty.Changed.AddClassHandler<DockingWindowContainerBase>((x, e) => x.OnSelectedWindowChanged(e.OldValue as DockingWindow, e.NewValue as DockingWindow));
		StateProperty.Changed.AddClassHandler<DockingWindowContainerBase>((x, _) => x.OnStateChanged());
		SingleTabLayoutBehaviorProperty.Changed.AddClassHandler<DockingWindowContainerBase>((x, _) => x.UpdateIsTabStripVisible());
		TabStripPlacementProperty.Changed.AddClassHandler<DockingWindowContainerBase>((x, _) => x.UpdatePseudoClasses());
		IsActiveProperty.Changed.AddClassHandler<DockingWindowContainerBase>((x, _) => x.UpdatePseudoClasses());
	}

	/// <summary>Initializes a new instance of the <see cref="DockingWindowContainerBase"/> class.</summary>
	protected DockingWindowContainerBase()
	{
		this.windows.CollectionChanged += this.OnWindowsCollectionChanged;
		// Hidden until it holds a window; the collection handler keeps IsVisible equal to "has
		// windows".
		this.SetCurrentValue(IsVisibleProperty, false);
	}

	#endregion // Constructors

	#region Styled Properties

	/// <summary>Identifies the <see cref="SelectedWindow"/> property.</summary>
	public static readonly StyledProperty<DockingWindow> SelectedWindowProperty = AvaloniaProperty.Register<DockingWindowContainerBase, DockingWindow>(nameof(SelectedWindow));

	/// <summary>The selected window.</summary>
	public DockingWindow SelectedWindow
	{
		get => this.GetValue(SelectedWindowProperty);
		set => this.SetValue(SelectedWindowProperty, value);
	}

	/// <summary>Identifies the <see cref="State"/> property.</summary>
	public static readonly StyledProperty<DockingWindowState> StateProperty = AvaloniaProperty.Register<DockingWindowContainerBase, DockingWindowState>(nameof(State));

	/// <summary>The state of the windows in the container.</summary>
	public DockingWindowState State
	{
		get => this.GetValue(StateProperty);
		set => this.SetValue(StateProperty, value);
	}

	/// <summary>Identifies the <see cref="IsActive"/> property.</summary>
	public static readonly StyledProperty<bool> IsActiveProperty = AvaloniaProperty.Register<DockingWindowContainerBase, bool>(nameof(IsActive));

	/// <summary>Whether the container holds the active window.</summary>
	public bool IsActive
	{
		get => this.GetValue(IsActiveProperty);
		set => this.SetValue(IsActiveProperty, value);
	}

	/// <summary>Identifies the <see cref="IsTabStripVisible"/> property.</summary>
	public static readonly StyledProperty<bool> IsTabStripVisibleProperty = AvaloniaProperty.Register<DockingWindowContainerBase, bool>(nameof(IsTabStripVisible), true);

	/// <summary>Whether the tab strip is visible.</summary>
	public bool IsTabStripVisible
	{
		get => this.GetValue(IsTabStripVisibleProperty);
		set => this.SetValue(IsTabStripVisibleProperty, value);
	}

	/// <summary>Identifies the <see cref="TabStripPlacement"/> property.</summary>
	public static readonly StyledProperty<Dock> TabStripPlacementProperty = AvaloniaProperty.Register<DockingWindowContainerBase, Dock>(nameof(TabStripPlacement), Dock.Top);

	/// <summary>Where the tab strip is.</summary>
	public Dock TabStripPlacement
	{
		get => this.GetValue(TabStripPlacementProperty);
		set => this.SetValue(TabStripPlacementProperty, value);
	}

	/// <summary>Identifies the <see cref="SingleTabLayoutBehavior"/> property.</summary>
	public static readonly StyledProperty<SingleTabLayoutBehavior> SingleTabLayoutBehaviorProperty = AvaloniaProperty.Register<DockingWindowContainerBase, SingleTabLayoutBehavior>(nameof(SingleTabLayoutBehavior), SingleTabLayoutBehavior.Hide);

	/// <summary>Whether the tab strip shows for a single window.</summary>
	public SingleTabLayoutBehavior SingleTabLayoutBehavior
	{
		get => this.GetValue(SingleTabLayoutBehaviorProperty);
		set => this.SetValue(SingleTabLayoutBehaviorProperty, value);
	}

	/// <summary>Identifies the <see cref="HasTabIcons"/> property.</summary>
	public static readonly StyledProperty<bool> HasTabIconsProperty = AvaloniaProperty.Register<DockingWindowContainerBase, bool>(nameof(HasTabIcons));

	/// <summary>Whether the tabs show icons.</summary>
	public bool HasTabIcons
	{
		get => this.GetValue(HasTabIconsProperty);
		set => this.SetValue(HasTabIconsProperty, value);
	}

	/// <summary>Identifies the <see cref="CanTabsCloseOnMiddleClick"/> property.</summary>
	public static readonly StyledProperty<bool> CanTabsCloseOnMiddleClickProperty = AvaloniaProperty.Register<DockingWindowContainerBase, bool>(nameof(CanTabsCloseOnMiddleClick), true);

	/// <summary>Whether a middle-click closes a tab.</summary>
	public bool CanTabsCloseOnMiddleClick
	{
		get => this.GetValue(CanTabsCloseOnMiddleClickProperty);
		set => this.SetValue(CanTabsCloseOnMiddleClickProperty, value);
	}

	/// <summary>Identifies the <see cref="TabItemContainerTheme"/> property.</summary>
	public static readonly StyledProperty<ControlTheme> TabItemContainerThemeProperty = AvaloniaProperty.Register<DockingWindowContainerBase, ControlTheme>(nameof(TabItemContainerTheme));

	/// <summary>The theme of the tabs.</summary>
	public ControlTheme TabItemContainerTheme
	{
		get => this.GetValue(TabItemContainerThemeProperty);
		set => this.SetValue(TabItemContainerThemeProperty, value);
	}

	/// <summary>Identifies the <see cref="TabOverflowBehavior"/> property.</summary>
	public static readonly StyledProperty<TabOverflowBehavior> TabOverflowBehaviorProperty = AvaloniaProperty.Register<DockingWindowContainerBase, TabOverflowBehavior>(nameof(TabOverflowBehavior), TabOverflowBehavior.Shrink);

	/// <summary>What the tab strip does when the tabs do not fit.</summary>
	public TabOverflowBehavior TabOverflowBehavior
	{
		get => this.GetValue(TabOverflowBehaviorProperty);
		set => this.SetValue(TabOverflowBehaviorProperty, value);
	}

	#endregion // Styled Properties

	#region Properties

	/// <summary>The dock site of the container.</summary>
	public DockSite DockSite => this.dockSite;

	/// <summary>The dock host that holds the container.</summary>
	public DockHost DockHost => this.FindLogicalAncestorOfType<DockHost>() ?? this.assignedDockHost;

	/// <summary>The orientation of the tab strip (horizontal for top and bottom).</summary>
	public Orientation Orientation => this.TabStripPlacement is Dock.Top or Dock.Bottom ? Orientation.Horizontal : Orientation.Vertical;

	/// <summary>The tab control of the template.</summary>
	public AdvancedTabControl TabControl
	{
		get => this.tabControl;
		private set
		{
			// Returning early on the same control avoids subscribing the handlers twice.
			if (this.tabControl == value)
				return;

			// Detach from the control of a replaced template so it no longer drives this
			// container.
			if (this.tabControl is not null)
			{
				this.tabControl.MenuOpening -= this.OnTabControlMenuOpeningHandler;
				this.tabControl.TabClosing -= this.OnTabControlTabClosing;
				this.tabControl.TabDragStarting -= this.OnTabControlTabDragStarting;
			}

			this.tabControl = value;

			if (this.tabControl is not null)
			{
				this.tabControl.MenuOpening += this.OnTabControlMenuOpeningHandler;
				this.tabControl.TabClosing += this.OnTabControlTabClosing;
				this.tabControl.TabDragStarting += this.OnTabControlTabDragStarting;
			}
		}
	}

	/// <summary>The windows of the container.</summary>
	protected internal DockingWindowCollection WindowsCore => this.windows;

	/// <inheritdoc />
	public Size DockedSize
	{
		// Fallback order: explicit size, selected window, first window, then 250x250. With no
		// windows and nothing set, the result is 250x250.
		get => this.dockedSize ?? this.SelectedWindow?.ContainerDockedSize ?? this.windows.FirstOrDefault()?.ContainerDockedSize ?? new Size(250, 250);
		set
		{
			this.dockedSize = value;
			// Every current window keeps the size, so it is still there after the window moves to
			// another container.
			foreach (var window in this.windows)
				window.ContainerDockedSize = value;
		}
	}

	/// <inheritdoc />
	public Size MinSize => this.SelectedWindow?.ContainerMinSizeResolved ?? this.GetDefaultMinSize();

	/// <inheritdoc />
	public Size MaxSize => this.SelectedWindow?.ContainerMaxSizeResolved ?? this.GetDefaultMaxSize();

	/// <inheritdoc />
	public bool ContainsDockingWindows => this.windows.Count != 0;

	/// <inheritdoc />
	public bool ContainsWorkspace => false;

	/// <inheritdoc />
	IEnumerable<IDockNode> IDockNode.ChildNodes => this.slots.Cast<IDockNode>().ToArray();

	#endregion // Properties

	#region Methods

	/// <summary>Assigns the dock host of a container that is not in a dock host's tree (a new or auto-hidden one).</summary>
	internal void SetDockHost(DockHost dockHost)
	{
		this.assignedDockHost = dockHost;
		this.UpdateDockSite();
	}

	/// <summary>Returns the tab items.</summary>
	public IEnumerable<Control> GetTabs()
		=> this.tabControl?.GetRealizedContainers() ?? [];

	/// <summary>Returns the size of the tab panel.</summary>
	public Size GetTabPanelSize() => this.tabControl?.TabPanel?.Bounds.Size ?? default;

	/// <summary>Returns whether the location (relative to the container) is over the tab strip.</summary>
	public bool IsOverTabStripCore(Point location)
	{
		var panel = this.tabControl?.TabPanel;
		// No panel, a hidden panel, or no transform to this container means the point is never
		// over the strip.
		if (panel is null || !panel.IsEffectivelyVisible || panel.TransformToVisual(this) is not { } transform)
			return false;

		// The panel's bounds are mapped into container coordinates as an axis-aligned box before
		// the hit test.
		return new Rect(panel.Bounds.Size).TransformToAABB(transform).Contains(location);
	}

	/// <summary>Toggles the floating dock host between maximized and normal.</summary>
	public void ToggleWindowState()
	{
		// Only a floating dock host toggles; a docked container does nothing.
		if (this.DockHost is { } dockHost && dockHost.IsFloating())
			dockHost.SetWindowState(dockHost.GetWindowState() == global::Avalonia.Controls.WindowState.Maximized ? global::Avalonia.Controls.WindowState.Normal : global::Avalonia.Controls.WindowState.Maximized);
	}

	/// <summary>Removes the window without leaving a breadcrumb; returns whether it was in the container.</summary>
	public bool RemoveWindow(DockingWindow window) => this.windows.Remove(window);

	/// <summary>The minimum size when no window is selected.</summary>
	internal Size GetDefaultMinSize() => new Size(40, 40);

	/// <summary>The maximum size when no window is selected.</summary>
	internal Size GetDefaultMaxSize() => new Size(double.PositiveInfinity, double.PositiveInfinity);

	/// <summary>Whether the container has windows or breadcrumbs (and so stays in the layout).</summary>
	internal bool HasWindowsOrBreadcrumbs() => this.slots.Count != 0;

	/// <summary>Removes the window and leaves a breadcrumb at its place.</summary>
	internal void RemoveWindowLeavingBreadcrumb(DockingWindow window)
	{
		var index = this.windows.IndexOf(window);
		// A window that is not in the container leaves no breadcrumb.
		if (index < 0)
			return;

		// Any older breadcrumb for the same window goes first, so there is at most one per
		// UniqueId.
		this.slots.RemoveAll(x => x is OrderedDockWindow crumb && crumb.UniqueId == window.UniqueId);
		// Freezes the current size before the window leaves. Otherwise the getter would fall back
		// to another window or, for the last one, to 250x250.
		this.dockedSize = this.DockedSize;
		// The slot is replaced before the collection changes. The handler then does not find the
		// window in slots, so the breadcrumb stays where the window was.
		this.slots[this.slots.IndexOf(window)] = new OrderedDockWindow(window.UniqueId);
		// Raises the collection handler, which reselects a window and hides the container if it is
		// now empty.
		this.windows.RemoveAt(index);
	}

	/// <summary>Inserts the window at the breadcrumb's place, replacing the breadcrumb.</summary>
	internal bool InsertWindowAtBreadcrumb(OrderedDockWindow breadcrumb, DockingWindow window)
	{
		var slot = this.slots.IndexOf(breadcrumb);
		// The breadcrumb must belong to this container.
		if (slot < 0)
			return false;

		if (this.dockedSize is { } size)
			window.ContainerDockedSize = size;
		// The window is taken from its old container without a breadcrumb.
		window.ParentContainer?.RemoveWindow(window);
		// The slot is filled before the insert, so the collection handler finds the window and
		// does not add a second slot.
		this.slots[slot] = window;
		// The index is the number of windows before the slot. With slots [A, crumb, B, crumb2],
		// filling slot 3 inserts at index 2.
		this.windows.Insert(this.slots.Take(slot).Count(x => x is DockingWindow), window);
		return true;
	}

	/// <summary>Removes a breadcrumb.</summary>
	internal void RemoveBreadcrumb(OrderedDockWindow breadcrumb) => this.slots.Remove(breadcrumb);

	/// <summary>Adds a breadcrumb (at the end).</summary>
	internal void AddBreadcrumb(OrderedDockWindow breadcrumb) => this.slots.Add(breadcrumb);

	/// <summary>Refreshes the container.</summary>
	internal void Refresh()
	{
		this.UpdateDockingWindowStates();
		this.UpdateIsTabStripVisible();
		this.UpdateTitleBarButtonVisibility();
		this.UpdateCommands();
	}

	/// <inheritdoc />
	void DockHostItem.RemoveBreadcrumb(OrderedDockWindow breadcrumb) => this.RemoveBreadcrumb(breadcrumb);

	/// <inheritdoc />
	DockingWindowState IDockTarget.GetState(Dock? side) => this.State;

	private void UpdateDockSite()
	{
		var newDockSite = this.DockHost?.DockSite;
		// The dock site follows the dock host, from the logical tree or the assigned one; nothing
		// is raised when it is unchanged.
		if (this.dockSite == newDockSite)
			return;

		var oldDockSite = this.dockSite;
		this.dockSite = newDockSite;
		this.OnDockSiteChanged(oldDockSite, newDockSite);
	}

	private void OnSelectedWindowChanged(DockingWindow oldWindow, DockingWindow newWindow)
	{
		// Keeps each window's IsSelected in step with SelectedWindow.
		oldWindow?.SetCurrentValue(DockingWindow.IsSelectedProperty, false);
		newWindow?.SetCurrentValue(DockingWindow.IsSelectedProperty, true);
		this.UpdateTitleBarButtonVisibility();
		this.UpdateCommands();
		this.UpdatePseudoClasses();
	}

	private void OnStateChanged()
	{
		this.UpdateDockingWindowStates();
		this.UpdateIsTabStripVisible();
		this.UpdateCommands();
	}

	private void OnWindowsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		// A reset has no OldItems, so all window slots go while breadcrumbs stay; the loop below
		// adds the current windows back.
		if (e.Action == NotifyCollectionChangedAction.Reset)
			this.slots.RemoveAll(x => x is DockingWindow);

		if (e.OldItems is not null)
		{
			foreach (DockingWindow window in e.OldItems)
				this.slots.Remove(window);
		}

		// Windows go in collection order. With windows [A, N, B] and slots [A, crumb, B], N lands
		// before B: [A, crumb, N, B]. A window with no successor is appended.
		foreach (var window in this.windows)
		{
			// A new window goes before the slot of the window that follows it
			if (!this.slots.Contains(window))
			{
				var next = this.windows.IndexOf(window) + 1;
				this.slots.Insert(next < this.windows.Count && this.slots.IndexOf(this.windows[next]) is var i and >= 0 ? i : this.slots.Count, window);
			}
		}

		if (e.NewItems is not null)
		{
			foreach (DockingWindow window in e.NewItems)
			{
				// Throws for a window type the container does not accept.
				this.ValidateChildType(window);
				// A window belongs to one container at a time.
				if (window.ParentContainer is { } old && old != this)
					old.RemoveWindow(window);
				window.SetParentContainer(this);
			}
		}

		if (e.OldItems is not null)
		{
			foreach (DockingWindow window in e.OldItems)
			{
				// The parent is cleared only if it still points here and the window was not added
				// back, as in a move.
				if (window.ParentContainer == this && !this.windows.Contains(window))
					window.SetParentContainer(null);
			}
		}

		// The first added window wins. Otherwise the window at the removed index is chosen,
		// clamped. Removing C at index 2 from [A, B, C] selects B. A reset's index of -1 clamps to
		// 0.
		if (this.SelectedWindow is null || !this.windows.Contains(this.SelectedWindow))
		{
			var index = e.OldStartingIndex;
			this.SelectedWindow = e.NewItems?.Count > 0 ? (DockingWindow)e.NewItems[0]
				: this.windows.Count == 0 ? null : this.windows[Math.Clamp(index, 0, this.windows.Count - 1)];
		}

		// A container that only holds breadcrumbs keeps its slot, hidden
		this.SetCurrentValue(IsVisibleProperty, this.windows.Count != 0);
		this.OnWindowsChanged(e);
	}

	private void OnTabControlMenuOpeningHandler(object sender, AdvancedTabControlMenuEventArgs e) => this.OnTabControlMenuOpening(e);

	private void OnTabControlTabClosing(object sender, AdvancedTabItemEventArgs e)
	{
		// Windows close through the layout manager, so they leave breadcrumbs and raise the closing events
		e.Cancel = true;
		// A window that cannot close keeps its tab, because the close is already canceled.
		if (e.TabItem?.Content is DockingWindow window && window.CanCloseResolved)
			this.dockSite?.GetLayoutManager().Close(window, CloseOptions.UserInitiated, false, true);
	}

	private void OnTabControlTabDragStarting(object sender, TabDragEventArgs e)
	{
		// A tab dragged out of the strip tears its window off into a floating window that follows the pointer
		if (e.TabItem?.Content is not DockingWindow window || this.dockSite is not { } dockSite || e.PointerPressedArgs is not { } pressed)
			return;

		// The tab control's own drag is canceled. The layout manager takes over in the callback,
		// using the dock site captured here.
		e.Cancel = true;
		e.CompletedCallback = () => dockSite.GetLayoutManager().BeginDragWindow(window, e.DragOffset, pressed, e.PressPoint);
	}

	#endregion // Methods

	#region Virtual Hooks

	/// <summary>Updates the pseudo-classes.</summary>
	internal virtual void UpdatePseudoClasses()
	{
		PseudoClassHelper.Set(this.PseudoClasses, ":active", this.IsActive);
		PseudoClassHelper.Set(this.PseudoClasses, ":left", this.TabStripPlacement == Dock.Left);
		PseudoClassHelper.Set(this.PseudoClasses, ":top", this.TabStripPlacement == Dock.Top);
		PseudoClassHelper.Set(this.PseudoClasses, ":right", this.TabStripPlacement == Dock.Right);
		PseudoClassHelper.Set(this.PseudoClasses, ":bottom", this.TabStripPlacement == Dock.Bottom);
	}

	/// <summary>Called when the dock site changes: the windows join the new site.</summary>
	protected virtual void OnDockSiteChanged(DockSite oldDockSite, DockSite newDockSite)
	{
		// Leaving a site does not clear the windows' site.
		if (newDockSite is null)
			return;

		// Iterates a copy, so a change to the collection while sites are assigned does not break
		// the loop.
		foreach (var window in this.windows.ToArray())
			window.DockSite = newDockSite;
	}

	/// <summary>Called before the tab control's menu opens.</summary>
	protected virtual void OnTabControlMenuOpening(AdvancedTabControlMenuEventArgs e) { }

	/// <summary>Called when the windows change.</summary>
	protected virtual void OnWindowsChanged(NotifyCollectionChangedEventArgs e)
	{
		this.UpdateDockingWindowStates();
		this.UpdateIsTabStripVisible();
		this.UpdateTitleBarButtonVisibility();
		this.UpdateCommands();
		(this.Parent as Layoutable)?.InvalidateMeasure();
	}

	/// <summary>Updates the commands.</summary>
	protected virtual void UpdateCommands() { }

	/// <summary>Updates the states of the windows.</summary>
	protected virtual void UpdateDockingWindowStates()
	{
		// Each window's state is coerced to the container's state.
		foreach (var window in this.windows)
			window.CoerceStateProperty(this.State);
	}

	/// <summary>Updates <see cref="IsTabStripVisible"/>.</summary>
	protected virtual void UpdateIsTabStripVisible()
		=> this.IsTabStripVisible = this.SingleTabLayoutBehavior == SingleTabLayoutBehavior.Show || this.windows.Count > 1;

	/// <summary>Updates the visibility of title bar buttons.</summary>
	protected virtual void UpdateTitleBarButtonVisibility() { }

	/// <summary>Throws if the window type is invalid for the container.</summary>
	protected virtual void ValidateChildType(DockingWindow window) { }

	#endregion // Virtual Hooks

	#region Overrides

	/// <inheritdoc />
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);
		// The part may be absent; the TabControl setter accepts null.
		this.TabControl = e.NameScope.Find<AdvancedTabControl>("PART_TabControl");
		this.UpdatePseudoClasses();
		this.UpdateIsTabStripVisible();
	}

	/// <inheritdoc />
	protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e)
	{
		base.OnAttachedToLogicalTree(e);
		// The logical parent may bring a different dock host, so the dock site is resolved again.
		this.UpdateDockSite();
	}

	/// <inheritdoc />
	protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e)
	{
		base.OnDetachedFromLogicalTree(e);
		this.UpdateDockSite();
	}

	/// <inheritdoc />
	protected override void OnGotFocus(GotFocusEventArgs e)
	{
		base.OnGotFocus(e);
		// Active state follows focus anywhere inside the container.
		FocusHelper.UpdateActiveState(this);
	}

	/// <inheritdoc />
	protected override void OnLostFocus(global::Avalonia.Interactivity.RoutedEventArgs e)
	{
		base.OnLostFocus(e);
		FocusHelper.UpdateActiveState(this);
	}

	#endregion // Overrides
}
