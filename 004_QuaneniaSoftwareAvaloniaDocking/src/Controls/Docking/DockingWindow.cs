using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// The base of tool and document windows: content with a title that a <see cref="DockSite"/> lays out.
/// </summary>
public abstract class DockingWindow : ContentControl, IDockNode, IDockTarget
{
	private DockSite dockSite;
	private DockingWindowContainerBase parentContainer;
	private DockingWindowState state;
	/// <summary>
	/// True only while SetIsOpenSilently writes IsOpen.
	/// </summary>
	private bool isOpenSuppressed;
	private object lastFocusedElement;

	#region Constructors

	static DockingWindow()
	{
		// Every change of IsOpen on any instance, whether from the setter, a binding or a style,
		// runs OnIsOpenChanged. That handler turns the change into an open or a close through the
		// layout manager.
		IsOpenProperty.Changed.AddClassHandler<DockingWindow>((x, _) => x.OnIsOpenChanged());
	}

	/// <summary>Initializes a new instance of the <see cref="DockingWindow"/> class.</summary>
	/// <param name="state">The state the window opens in.</param>
	protected DockingWindow(DockingWindowState state)
	{
		// The initial state, kept until SetParentContainer copies the container's state.
		this.state = state;
	}

	#endregion // Constructors

	#region Styled Properties

	/// <summary>Identifies the <see cref="Title"/> property.</summary>
	public static readonly StyledProperty<string> TitleProperty = AvaloniaProperty.Register<DockingWindow, string>(nameof(Title));

	/// <summary>The title shown in title bars and tabs.</summary>
	public string Title
	{
		get => this.GetValue(TitleProperty);
		set => this.SetValue(TitleProperty, value);
	}

	/// <summary>Identifies the <see cref="TabToolTip"/> property.</summary>
	public static readonly StyledProperty<object> TabToolTipProperty = AvaloniaProperty.Register<DockingWindow, object>(nameof(TabToolTip));

	/// <summary>The tooltip of the window's tab.</summary>
	public object TabToolTip
	{
		get => this.GetValue(TabToolTipProperty);
		set => this.SetValue(TabToolTipProperty, value);
	}

	/// <summary>Identifies the <see cref="Icon"/> property.</summary>
	public static readonly StyledProperty<object> IconProperty = AvaloniaProperty.Register<DockingWindow, object>(nameof(Icon));

	/// <summary>The icon.</summary>
	public object Icon
	{
		get => this.GetValue(IconProperty);
		set => this.SetValue(IconProperty, value);
	}

	/// <summary>Identifies the <see cref="IconTemplate"/> property.</summary>
	public static readonly StyledProperty<IDataTemplate> IconTemplateProperty = AvaloniaProperty.Register<DockingWindow, IDataTemplate>(nameof(IconTemplate));

	/// <summary>The template of the icon.</summary>
	public IDataTemplate IconTemplate
	{
		get => this.GetValue(IconTemplateProperty);
		set => this.SetValue(IconTemplateProperty, value);
	}

	/// <summary>Identifies the <see cref="CanCloseResolved"/> property.</summary>
	public static readonly StyledProperty<bool> CanCloseResolvedProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(CanCloseResolved), true);

	/// <summary>Whether the window can close, as resolved from the window and its site.</summary>
	public bool CanCloseResolved => this.GetValue(CanCloseResolvedProperty);

	/// <summary>Identifies the <see cref="TabFlashMode"/> property.</summary>
	public static readonly StyledProperty<TabFlashMode> TabFlashModeProperty = AvaloniaProperty.Register<DockingWindow, TabFlashMode>(nameof(TabFlashMode));

	/// <summary>How the window's tab flashes.</summary>
	public TabFlashMode TabFlashMode
	{
		get => this.GetValue(TabFlashModeProperty);
		set => this.SetValue(TabFlashModeProperty, value);
	}

	/// <summary>Identifies the <see cref="TabFlashColor"/> property.</summary>
	public static readonly StyledProperty<Color> TabFlashColorProperty = AvaloniaProperty.Register<DockingWindow, Color>(nameof(TabFlashColor));

	/// <summary>The flash color of the window's tab.</summary>
	public Color TabFlashColor
	{
		get => this.GetValue(TabFlashColorProperty);
		set => this.SetValue(TabFlashColorProperty, value);
	}

	/// <summary>Identifies the <see cref="TabTintColor"/> property.</summary>
	public static readonly StyledProperty<Color> TabTintColorProperty = AvaloniaProperty.Register<DockingWindow, Color>(nameof(TabTintColor));

	/// <summary>The tint color of the window's tab.</summary>
	public Color TabTintColor
	{
		get => this.GetValue(TabTintColorProperty);
		set => this.SetValue(TabTintColorProperty, value);
	}

	/// <summary>Identifies the <see cref="TabbedMdiTabContextContentTemplate"/> property.</summary>
	public static readonly StyledProperty<IDataTemplate> TabbedMdiTabContextContentTemplateProperty = AvaloniaProperty.Register<DockingWindow, IDataTemplate>(nameof(TabbedMdiTabContextContentTemplate));

	/// <summary>The template of the context content of the window's tab in a tabbed MDI.</summary>
	public IDataTemplate TabbedMdiTabContextContentTemplate
	{
		get => this.GetValue(TabbedMdiTabContextContentTemplateProperty);
		set => this.SetValue(TabbedMdiTabContextContentTemplateProperty, value);
	}

	/// <summary>Identifies the <see cref="TabbedMdiLayoutKind"/> property.</summary>
	public static readonly StyledProperty<TabLayoutKind> TabbedMdiLayoutKindProperty = AvaloniaProperty.Register<DockingWindow, TabLayoutKind>(nameof(TabbedMdiLayoutKind), defaultBindingMode: BindingMode.TwoWay);

	/// <summary>The layout kind (normal, pinned, preview) of the window's tab in a tabbed MDI.</summary>
	public TabLayoutKind TabbedMdiLayoutKind
	{
		get => this.GetValue(TabbedMdiLayoutKindProperty);
		set => this.SetValue(TabbedMdiLayoutKindProperty, value);
	}

	/// <summary>Identifies the <see cref="IsSelected"/> property.</summary>
	public static readonly StyledProperty<bool> IsSelectedProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(IsSelected));

	/// <summary>Whether the window is the selected one of its container.</summary>
	public bool IsSelected
	{
		get => this.GetValue(IsSelectedProperty);
		set => this.SetValue(IsSelectedProperty, value);
	}

	/// <summary>Identifies the <see cref="IsActive"/> property.</summary>
	public static readonly StyledProperty<bool> IsActiveProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(IsActive));

	/// <summary>Whether the window is the active window of its dock site.</summary>
	public bool IsActive
	{
		get => this.GetValue(IsActiveProperty);
		internal set => this.SetValue(IsActiveProperty, value);
	}

	/// <summary>Identifies the <see cref="IsOpen"/> property.</summary>
	public static readonly StyledProperty<bool> IsOpenProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(IsOpen));

	/// <summary>Whether the window is open; setting it opens or closes the window.</summary>
	public bool IsOpen
	{
		get => this.GetValue(IsOpenProperty);
		set => this.SetValue(IsOpenProperty, value);
	}

	/// <summary>Identifies the attached close reason, set before the window leaves the layout.</summary>
	internal static readonly StyledProperty<CloseOptions> CloseReasonProperty = AvaloniaProperty.Register<DockingWindow, CloseOptions>("CloseReason");

	#endregion // Styled Properties

	#region Properties

	/// <summary>The dock site the window is registered with.</summary>
	public DockSite DockSite
	{
		get => this.dockSite;
		set
		{
			// Assigning the same site again returns here, so the window is not registered twice.
			if (this.dockSite == value)
				return;

			// The old site unregisters before the new one registers, so the window is never listed
			// with both. A null value only unregisters.
			this.dockSite?.UnregisterWindow(this);
			this.dockSite = value;
			this.dockSite?.RegisterWindow(this);
		}
	}

	/// <summary>The dock host that holds the window.</summary>
	public DockHost DockHost => this.parentContainer?.DockHost;

	/// <summary>The container that holds the window.</summary>
	public DockingWindowContainerBase ParentContainer => this.parentContainer;

	/// <summary>Whether the window is in the layout now.</summary>
	public bool IsCurrentlyOpen => this.parentContainer is not null;

	/// <summary>Whether the window is in a floating dock host.</summary>
	public bool IsFloating => this.DockHost?.IsFloating() ?? false;

	/// <summary>The unique id of the window (used by breadcrumbs).</summary>
	public Guid UniqueId { get; set; } = Guid.NewGuid();

	/// <summary>The group name: a window with no remembered place opens beside an open window of the same group.</summary>
	public string WindowGroupName { get; set; }

	/// <summary>When the window was last active.</summary>
	public DateTime LastActiveDateTime { get; internal set; }

	/// <summary>The size of the window's container while docked.</summary>
	public Size ContainerDockedSize { get; set; } = new Size(250, 250);

	/// <summary>The resolved minimum size of the window's container.</summary>
	public Size ContainerMinSizeResolved => new Size(40, 40);

	/// <summary>The resolved maximum size of the window's container.</summary>
	public Size ContainerMaxSizeResolved => new Size(double.PositiveInfinity, double.PositiveInfinity);

	/// <summary>Whether the window can be attached to other windows as a tab.</summary>
	public bool CanAttachResolved { get; private set; } = true;

	/// <summary>Whether the window can dock.</summary>
	public bool CanDockResolved { get; private set; } = true;

	/// <summary>Whether the window's tab can be dragged.</summary>
	public bool CanDragTabResolved { get; private set; } = true;

	/// <summary>Whether the window can float.</summary>
	public bool CanFloatResolved => true;

	/// <summary>Where the window sizes to its content.</summary>
	public SizeToContentModes SizeToContentModes { get; set; }

	/// <summary>The last focused element inside the window (focus restore).</summary>
	internal object LastFocusedElement => this.lastFocusedElement;

	/// <inheritdoc />
	IEnumerable<IDockNode> IDockNode.ChildNodes => [];

	#endregion // Properties

	#region Events

	/// <summary>Occurs when the window opens with no remembered place, so a handler can choose one.</summary>
	public event EventHandler<DockingWindowDefaultLocationEventArgs> DefaultLocationRequested;

	#endregion // Events

	#region Public Methods

	/// <summary>Opens the window in its last or default place, without activating it.</summary>
	public void Open() => this.GetLayoutManager().Open(this, false);

	/// <summary>Opens the window if needed, selects it and focuses it.</summary>
	public void Activate() => this.Activate(true);

	/// <summary>Opens the window if needed and selects it; focuses it when <paramref name="focus"/> is set.</summary>
	public void Activate(bool focus) => this.GetLayoutManager().Open(this, focus);

	/// <summary>Closes the window; returns whether it closed (closing can be canceled).</summary>
	public bool Close() => this.dockSite?.GetLayoutManager().Close(this, CloseOptions.Programmatic, false, true) ?? false;

	#endregion // Public Methods

	#region Internal

	/// <summary>
	/// Open and Activate throw InvalidOperationException when there is no DockSite, while Close
	/// returns false instead.
	/// </summary>
	private DockLayoutManager GetLayoutManager()
		=> (this.dockSite ?? throw new InvalidOperationException("The window must belong to a DockSite.")).GetLayoutManager();

	/// <summary>Returns the state value.</summary>
	public DockingWindowState GetStateValue() => this.state;

	/// <summary>Sets the state (called by the container).</summary>
	internal void CoerceStateProperty(DockingWindowState value) => this.state = value;

	/// <summary>Returns the index of the window in its container.</summary>
	public int GetIndexInContainer() => this.parentContainer?.WindowsCore.IndexOf(this) ?? -1;

	/// <summary>Sets the container (called by the container when the window is added or removed).</summary>
	internal void SetParentContainer(DockingWindowContainerBase container)
	{
		// The container is stored before IsOpen is set, so IsCurrentlyOpen is already true by
		// then. A null container clears only the container; state, IsOpen and DockSite keep their
		// values.
		this.parentContainer = container;
		if (container is not null)
		{
			this.state = container.State;
			this.SetIsOpenSilently(true);
			// A container with no DockSite leaves the window's current site in place rather than
			// clearing it.
			if (container.DockSite is { } site)
				this.DockSite = site;
		}
	}

	/// <summary>Resets <see cref="IsOpen"/> without opening or closing the window.</summary>
	internal void SetIsOpenSilently(bool value)
	{
		// Raising the flag before the write makes OnIsOpenChanged ignore this change, so syncing
		// IsOpen to the layout never reenters Open or Close. The finally clears the flag even if
		// the write throws. SetCurrentValue changes the value without replacing a binding on
		// IsOpen.
		this.isOpenSuppressed = true;
		try { this.SetCurrentValue(IsOpenProperty, value); }
		finally { this.isOpenSuppressed = false; }
	}

	/// <summary>Raises <see cref="DefaultLocationRequested"/>.</summary>
	internal void RaiseDefaultLocationRequested(DockingWindowDefaultLocationEventArgs e) => this.DefaultLocationRequested?.Invoke(this, e);

	/// <summary>Refreshes the window after a move.</summary>
	internal void UpdateStateFromContainer()
	{
		// Without a container the last state is kept.
		if (this.parentContainer is { } container)
			this.state = container.State;
	}

	/// <summary>Updates <see cref="CanAttachResolved"/>.</summary>
	internal void UpdateCanAttachResolved() => this.CanAttachResolved = true;

	/// <summary>Updates <see cref="CanDockResolved"/>.</summary>
	internal void UpdateCanDockResolved() => this.CanDockResolved = true;

	/// <summary>Updates <see cref="CanDragTabResolved"/>.</summary>
	internal void UpdateCanDragTabResolved() => this.CanDragTabResolved = true;

	private void OnIsOpenChanged()
	{
		// While suppressed, or before the window has a DockSite, a change of IsOpen is only
		// stored. Setting IsOpen to true before assigning DockSite therefore does not open the
		// window.
		if (this.isOpenSuppressed || this.dockSite is null)
			return;

		// Acts only when the requested value differs from whether the window is in the layout, so
		// a value that already matches does nothing. Closing here passes
		// CloseOptions.Programmatic, the same as Close().
		if (this.IsOpen && !this.IsCurrentlyOpen)
			this.dockSite.GetLayoutManager().Open(this, false);
		else if (!this.IsOpen && this.IsCurrentlyOpen)
			this.dockSite.GetLayoutManager().Close(this, CloseOptions.Programmatic, false, true);
	}

	#endregion // Internal

	#region Overrides

	/// <inheritdoc />
	protected override void OnGotFocus(GotFocusEventArgs e)
	{
		base.OnGotFocus(e);
		// Stored before the activity check, so the element is kept even while the window is not in
		// the layout.
		this.lastFocusedElement = e.Source;
		// Only a window that is in the layout becomes active, and the site is set only when its
		// active window differs. Focus moving inside an already active window therefore sets
		// nothing.
		if (this.dockSite is { } site && site.ActiveWindow != this && this.IsCurrentlyOpen)
			site.ActiveWindow = this;
	}

	#endregion // Overrides

	#region IDockTarget

	/// <inheritdoc />
	DockingWindowState IDockTarget.GetState(Dock? side) => this.state;

	#endregion // IDockTarget
}
