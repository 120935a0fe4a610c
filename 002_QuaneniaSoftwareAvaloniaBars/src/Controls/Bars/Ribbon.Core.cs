/*
 * Declares the ribbon's styled and attached properties, routed events and private state, and wires
 * them together in the constructors. The static constructor routes each property change to an
 * instance update method, so setting content, footer, toolbar, location, mode, items or template
 * selector refreshes the matching part. The instance constructor registers the ribbon as its own
 * root bar control, builds the default minimize toggle command and only then coerces
 * ToggleMinimizeCommand, then subscribes to context, container, selection, collection and
 * bring-into-view notifications. A block of private aliases maps other names onto single members.
 * Contextual tab group flags are rebuilt in one pass over the tab containers.
 */
using System.Collections;
using System.Windows.Input;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Styling;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// The properties, events, fields and constructors of the ribbon, and the members its other parts share under other names.
/// </summary>
public partial class Ribbon
{
	#region Properties

	/// <summary>Identifies the <see cref="AllowExternalQuickAccessToolBarHost"/> property.</summary>
	public static readonly StyledProperty<bool> AllowExternalQuickAccessToolBarHostProperty =
		AvaloniaProperty.Register<Ribbon, bool>(nameof(AllowExternalQuickAccessToolBarHost));

	/// <summary>Identifies the <see cref="AllowLabelsOnQuickAccessToolBar"/> property.</summary>
	public static readonly StyledProperty<bool> AllowLabelsOnQuickAccessToolBarProperty =
		AvaloniaProperty.Register<Ribbon, bool>(nameof(AllowLabelsOnQuickAccessToolBar));

	/// <summary>Identifies the <see cref="ApplicationButtonContent"/> property.</summary>
	public static readonly StyledProperty<object?> ApplicationButtonContentProperty =
		AvaloniaProperty.Register<Ribbon, object?>(nameof(ApplicationButtonContent), coerce: coerceApplicationButton);

	/// <summary>Identifies the <see cref="ApplicationButton"/> property.</summary>
	internal static readonly StyledProperty<RibbonApplicationButton?> ApplicationButtonProperty =
		AvaloniaProperty.Register<Ribbon, RibbonApplicationButton?>(nameof(ApplicationButton));

	/// <summary>Identifies the <see cref="ApplicationButtonTheme"/> property.</summary>
	public static readonly StyledProperty<ControlTheme?> ApplicationButtonThemeProperty =
		AvaloniaProperty.Register<Ribbon, ControlTheme?>(nameof(ApplicationButtonTheme));

	/// <summary>Identifies the <see cref="AreTabsVisible"/> property.</summary>
	public static readonly StyledProperty<bool> AreTabsVisibleProperty =
		AvaloniaProperty.Register<Ribbon, bool>(nameof(AreTabsVisible), true);

	/// <summary>Identifies the <see cref="BackstageContent"/> property.</summary>
	public static readonly StyledProperty<object?> BackstageContentProperty =
		AvaloniaProperty.Register<Ribbon, object?>(nameof(BackstageContent));

	/// <summary>Identifies the <see cref="Backstage"/> property.</summary>
	internal static readonly StyledProperty<RibbonBackstage?> BackstageProperty =
		AvaloniaProperty.Register<Ribbon, RibbonBackstage?>(nameof(Backstage));

	/// <summary>Identifies the <see cref="BackstageTheme"/> property.</summary>
	public static readonly StyledProperty<ControlTheme?> BackstageThemeProperty =
		AvaloniaProperty.Register<Ribbon, ControlTheme?>(nameof(BackstageTheme));

	/// <summary>Identifies the <see cref="CanChangeLayoutMode"/> property.</summary>
	public static readonly StyledProperty<bool> CanChangeLayoutModeProperty =
		AvaloniaProperty.Register<Ribbon, bool>(nameof(CanChangeLayoutMode));

	/// <summary>Identifies the <see cref="ClearFooterCommand"/> property.</summary>
	public static readonly StyledProperty<ICommand> ClearFooterCommandProperty =
		AvaloniaProperty.Register<Ribbon, ICommand>(nameof(ClearFooterCommand), coerce: (d, value) => value ?? new DelegateCommand<object?>(((Ribbon)d).CloseFooter));

	/// <summary>Identifies the <see cref="ContextualTabGroups"/> property.</summary>
	public static readonly StyledProperty<IList?> ContextualTabGroupsProperty =
		AvaloniaProperty.Register<Ribbon, IList?>(nameof(ContextualTabGroups));

	/// <summary>Identifies the <see cref="FooterContent"/> property.</summary>
	public static readonly StyledProperty<object?> FooterContentProperty =
		AvaloniaProperty.Register<Ribbon, object?>(nameof(FooterContent));

	/// <summary>Identifies the <see cref="FooterControl"/> property.</summary>
	private static readonly StyledProperty<RibbonFooterControl?> FooterControlProperty =
		AvaloniaProperty.Register<Ribbon, RibbonFooterControl?>(nameof(FooterControl));

	/// <summary>Identifies the <see cref="GroupLabelMode"/> property, inherited by the tabs and groups.</summary>
	public static readonly AttachedProperty<RibbonGroupLabelMode> GroupLabelModeProperty =
		AvaloniaProperty.RegisterAttached<Ribbon, Control, RibbonGroupLabelMode>(nameof(GroupLabelMode), inherits: true);

	/// <summary>Identifies the <see cref="IsAnimationEnabled"/> property.</summary>
	public static readonly StyledProperty<bool> IsAnimationEnabledProperty = ThemeProperties.IsAnimationEnabledProperty.AddOwner<Ribbon>();

	/// <summary>Identifies the <see cref="IsApplicationButtonVisible"/> property.</summary>
	public static readonly StyledProperty<bool> IsApplicationButtonVisibleProperty =
		AvaloniaProperty.Register<Ribbon, bool>(nameof(IsApplicationButtonVisible), true);

	/// <summary>Identifies the <see cref="IsCollapsed"/> property.</summary>
	public static readonly StyledProperty<bool> IsCollapsedProperty =
		AvaloniaProperty.Register<Ribbon, bool>(nameof(IsCollapsed));

	/// <summary>Identifies the <see cref="IsCollapsible"/> property.</summary>
	public static readonly StyledProperty<bool> IsCollapsibleProperty =
		AvaloniaProperty.Register<Ribbon, bool>(nameof(IsCollapsible), true);

	/// <summary>Identifies the <see cref="IsContentContainerVisible"/> property.</summary>
	public static readonly StyledProperty<bool> IsContentContainerVisibleProperty =
		AvaloniaProperty.Register<Ribbon, bool>(nameof(IsContentContainerVisible), true);

	/// <summary>Identifies the <see cref="IsFooterSeparatorVisible"/> property.</summary>
	public static readonly StyledProperty<bool> IsFooterSeparatorVisibleProperty =
		AvaloniaProperty.Register<Ribbon, bool>(nameof(IsFooterSeparatorVisible));

	/// <summary>Identifies the <see cref="IsFooterVisible"/> property.</summary>
	public static readonly StyledProperty<bool> IsFooterVisibleProperty =
		AvaloniaProperty.Register<Ribbon, bool>(nameof(IsFooterVisible));

	/// <summary>Identifies the <see cref="IsMinimizable"/> property.</summary>
	public static readonly StyledProperty<bool> IsMinimizableProperty =
		AvaloniaProperty.Register<Ribbon, bool>(nameof(IsMinimizable), true);

	/// <summary>Identifies the <see cref="IsMinimizedPopupOpen"/> property.</summary>
	public static readonly StyledProperty<bool> IsMinimizedPopupOpenProperty =
		AvaloniaProperty.Register<Ribbon, bool>(nameof(IsMinimizedPopupOpen), coerce: CoerceIsMinimizedPopupOpen);

	/// <summary>Identifies the <see cref="IsMinimized"/> property.</summary>
	public static readonly StyledProperty<bool> IsMinimizedProperty =
		AvaloniaProperty.Register<Ribbon, bool>(nameof(IsMinimized), coerce: CoerceIsMinimized);

	/// <summary>Identifies the <see cref="IsOptionsButtonVisible"/> property.</summary>
	public static readonly StyledProperty<bool> IsOptionsButtonVisibleProperty =
		AvaloniaProperty.Register<Ribbon, bool>(nameof(IsOptionsButtonVisible), true);

	/// <summary>Identifies the <see cref="IsQuickAccessToolBarSeparatorVisible"/> property.</summary>
	public static readonly StyledProperty<bool> IsQuickAccessToolBarSeparatorVisibleProperty =
		AvaloniaProperty.Register<Ribbon, bool>(nameof(IsQuickAccessToolBarSeparatorVisible));

	/// <summary>Identifies the <see cref="ItemContainerTemplateSelector"/> property.</summary>
	public static readonly StyledProperty<IItemContainerTemplateSelector?> ItemContainerTemplateSelectorProperty =
		BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<Ribbon>();

	/// <summary>Identifies the <see cref="LayoutMode"/> property, inherited by the tabs, groups and controls.</summary>
	public static readonly AttachedProperty<RibbonLayoutMode> LayoutModeProperty =
		AvaloniaProperty.RegisterAttached<Ribbon, Control, RibbonLayoutMode>(nameof(LayoutMode), inherits: true);

	/// <summary>Identifies the <see cref="OptionsButtonKeyTipText"/> property.</summary>
	public static readonly StyledProperty<string> OptionsButtonKeyTipTextProperty =
		AvaloniaProperty.Register<Ribbon, string>(nameof(OptionsButtonKeyTipText), string.Empty);

	/// <summary>Identifies the <see cref="OptionsButtonLabel"/> property.</summary>
	public static readonly StyledProperty<string> OptionsButtonLabelProperty =
		AvaloniaProperty.Register<Ribbon, string>(nameof(OptionsButtonLabel), string.Empty);

	/// <summary>Identifies the <see cref="OptionsButtonToolTip"/> property.</summary>
	public static readonly StyledProperty<object?> OptionsButtonToolTipProperty =
		AvaloniaProperty.Register<Ribbon, object?>(nameof(OptionsButtonToolTip));

	/// <summary>Identifies the <see cref="QuickAccessToolBarContent"/> property.</summary>
	public static readonly StyledProperty<object> QuickAccessToolBarContentProperty =
		AvaloniaProperty.Register<Ribbon, object>(nameof(QuickAccessToolBarContent), coerce: (d, value) => GetCorrectQuickAccessToolBar(d, value)!);

	/// <summary>Identifies the <see cref="QuickAccessToolBarLocation"/> property.</summary>
	public static readonly StyledProperty<RibbonQuickAccessToolBarLocation> QuickAccessToolBarLocationProperty =
		AvaloniaProperty.Register<Ribbon, RibbonQuickAccessToolBarLocation>(nameof(QuickAccessToolBarLocation));

	/// <summary>Identifies the <see cref="QuickAccessToolBarMode"/> property.</summary>
	public static readonly StyledProperty<RibbonQuickAccessToolBarMode> QuickAccessToolBarModeProperty =
		AvaloniaProperty.Register<Ribbon, RibbonQuickAccessToolBarMode>(nameof(QuickAccessToolBarMode), RibbonQuickAccessToolBarMode.Visible, coerce: CoerceQuickAccessToolBarMode);

	/// <summary>Identifies the <see cref="QuickAccessToolBar"/> property.</summary>
	internal static readonly StyledProperty<RibbonQuickAccessToolBar> QuickAccessToolBarProperty =
		AvaloniaProperty.Register<Ribbon, RibbonQuickAccessToolBar>(nameof(QuickAccessToolBar));

	/// <summary>Identifies the <see cref="QuickAccessToolBarTheme"/> property.</summary>
	public static readonly StyledProperty<ControlTheme?> QuickAccessToolBarThemeProperty =
		AvaloniaProperty.Register<Ribbon, ControlTheme?>(nameof(QuickAccessToolBarTheme));

	/// <summary>Identifies the <see cref="TabRowToolBarContent"/> property.</summary>
	public static readonly StyledProperty<object?> TabRowToolBarContentProperty =
		AvaloniaProperty.Register<Ribbon, object?>(nameof(TabRowToolBarContent));

	/// <summary>Identifies the <see cref="TabRowToolBar"/> property.</summary>
	internal static readonly StyledProperty<RibbonTabRowToolBar> TabRowToolBarProperty =
		AvaloniaProperty.Register<Ribbon, RibbonTabRowToolBar>(nameof(TabRowToolBar));

	/// <summary>Identifies the <see cref="TabRowToolBarTheme"/> property.</summary>
	public static readonly StyledProperty<ControlTheme?> TabRowToolBarThemeProperty =
		AvaloniaProperty.Register<Ribbon, ControlTheme?>(nameof(TabRowToolBarTheme));

	/// <summary>Identifies the <see cref="ToggleMinimizeCommand"/> property.</summary>
	public static readonly StyledProperty<ICommand?> ToggleMinimizeCommandProperty =
		AvaloniaProperty.Register<Ribbon, ICommand?>(nameof(ToggleMinimizeCommand), coerce: CoerceToggleMinimizeCommand);

	/// <summary>Gets or sets the command that minimizes or restores the ribbon (the ribbon's own by default).</summary>
	public ICommand? ToggleMinimizeCommand
	{
		// The stored value passes through CoerceToggleMinimizeCommand, which the constructor
		// re-runs once the default command exists.
		get => this.GetValue(ToggleMinimizeCommandProperty);
		set => this.SetValue(ToggleMinimizeCommandProperty, value);
	}

	#endregion

	#region Events

	/// <summary>Identifies the <see cref="IsCollapsedChanged"/> routed event.</summary>
	public static readonly RoutedEvent<RoutedEventArgs> IsCollapsedChangedEvent =
		RoutedEvent.Register<Ribbon, RoutedEventArgs>(nameof(IsCollapsedChanged), RoutingStrategies.Bubble);

	/// <summary>Identifies the <see cref="IsMinimizedChanged"/> routed event.</summary>
	public static readonly RoutedEvent<RoutedEventArgs> IsMinimizedChangedEvent =
		RoutedEvent.Register<Ribbon, RoutedEventArgs>(nameof(IsMinimizedChanged), RoutingStrategies.Bubble);

	/// <summary>Identifies the <see cref="MenuOpening"/> routed event.</summary>
	public static readonly RoutedEvent<BarMenuEventArgs> MenuOpeningEvent =
		RoutedEvent.Register<Ribbon, BarMenuEventArgs>(nameof(MenuOpening), RoutingStrategies.Bubble);

	/// <summary>Identifies the <see cref="QuickAccessToolBarItemAdded"/> routed event.</summary>
	public static readonly RoutedEvent<RibbonQuickAccessToolBarItemAddedEventArgs> QuickAccessToolBarItemAddedEvent =
		RoutedEvent.Register<Ribbon, RibbonQuickAccessToolBarItemAddedEventArgs>(nameof(QuickAccessToolBarItemAdded), RoutingStrategies.Bubble);

	/// <summary>Identifies the <see cref="QuickAccessToolBarItemAdding"/> routed event.</summary>
	public static readonly RoutedEvent<RibbonQuickAccessToolBarItemAddingEventArgs> QuickAccessToolBarItemAddingEvent =
		RoutedEvent.Register<Ribbon, RibbonQuickAccessToolBarItemAddingEventArgs>(nameof(QuickAccessToolBarItemAdding), RoutingStrategies.Bubble);

	/// <summary>Identifies the <see cref="QuickAccessToolBarLocationChanged"/> routed event.</summary>
	public static readonly RoutedEvent<RoutedEventArgs> QuickAccessToolBarLocationChangedEvent =
		RoutedEvent.Register<Ribbon, RoutedEventArgs>(nameof(QuickAccessToolBarLocationChanged), RoutingStrategies.Bubble);

	/// <summary>Identifies the <see cref="QuickAccessToolBarModeChanged"/> routed event.</summary>
	public static readonly RoutedEvent<RoutedEventArgs> QuickAccessToolBarModeChangedEvent =
		RoutedEvent.Register<Ribbon, RoutedEventArgs>(nameof(QuickAccessToolBarModeChanged), RoutingStrategies.Bubble);

	#endregion

	#region Fields

	/// <summary>
	/// Static, so one logger serves all ribbon instances; it is typed nullable, so callers must
	/// allow for the factory giving none.
	/// </summary>
	private static readonly Logger? logger = LoggerFactory.DefaultInstance.CreateLogger(typeof(Ribbon));

	/// <summary>
	/// The collection expression creates an empty list for each ribbon instance.
	/// </summary>
	private readonly AvaloniaList<RibbonTabItem> realizedTabItems = [];
	/// <summary>
	/// Assigned in the constructor before ToggleMinimizeCommandProperty is coerced; its command
	/// calls ToggleMinimized.
	/// </summary>
	private ICommand? defaultToggleMinimizeCommand;
	private ICommand? addToQuickAccessToolBarCommand;
	private TopLevel? ancestorTopLevel;
	private ContentPresenter? applicationButtonPresenter;
	private RibbonTabHeaderItemsControl? tabHeaderItemsControl;
	private ICloneService? cloneService;
	private Decorator? primaryContentHost;
	private RibbonQuickAccessToolBarHost? externalQuickAccessToolBarHost;
	private ContentPresenter? footerPresenter;
	/// <summary>
	/// Read by CoerceIsMinimized: while false, IsMinimized coerces to false whatever value is set.
	/// </summary>
	private bool hasPreparedContainers;
	private bool hasKeyboardFocusState;
	private Control? primaryContent;
	private bool isApplicationButtonCreatedInternally;
	private bool isBackstageCreatedInternally;
	private bool isBackstageDataContextBound;
	private bool isQuickAccessToolBarDataContextFromContent;
	private bool isTabRowToolBarDataContextFromContent;
	/// <summary>
	/// Initialized with null! to satisfy nullable analysis, so it holds null until the ribbon's
	/// other parts assign it, despite its non-null type.
	/// </summary>
	private ContentPresenter quickAccessToolBarAbovePresenter = null!;
	/// <summary>
	/// Same as the above presenter: null until assigned, despite its non-null type.
	/// </summary>
	private ContentPresenter quickAccessToolBarBelowPresenter = null!;
	private ICommand? removeFromQuickAccessToolBarCommand;
	private RibbonContextualTabGroupItemsControl? contextualTabGroupItemsControl;
	/// <summary>
	/// UpdateContextualTabGroups resets this to false as its first step.
	/// </summary>
	private bool isUpdateContextualTabGroupsPending;
	private ICommand? setLayoutModeCommand;
	private ICommand? setQuickAccessToolBarLocationCommand;
	private ICommand? setQuickAccessToolBarModeCommand;
	private bool isFooterControlDataContextFromContent;
	/// <summary>
	/// Initialized with null!, so reads before assignment see null.
	/// </summary>
	private ContentPresenter tabRowToolBarPresenter = null!;
	private ICommand? toggleAllowLabelsOnQuickAccessToolBarCommand;
	private ICommand? setIsMinimizedCommand;

	#endregion

	/// <summary>
	/// Runs once per type, before any ribbon exists, so class handlers registered here apply to
	/// every instance.
	/// </summary>
	static Ribbon()
	{
		// Registers the IsMinimized change handlers; their bodies are in another part of the
		// class.
		RegisterIsMinimizedClassHandlers();
		registerApplicationButtonAndBackstageClassHandlers();
		// Each ribbon is a root key tip scope by default, unless the property is set otherwise on
		// an instance.
		KeyTipService.IsRootKeyTipScopeProperty.OverrideDefaultValue<Ribbon>(true);
		// Turning the external host permission on or off makes the ribbon search for an external
		// quick access toolbar host again.
		AllowExternalQuickAccessToolBarHostProperty.Changed.AddClassHandler<Ribbon>((r, _) => r.DiscoverExternalQuickAccessToolBarHost());
		// Requests an update rather than calling UpdateContextualTabGroups directly, so several
		// changes can share one pass.
		ContextualTabGroupsProperty.Changed.AddClassHandler<Ribbon>((r, _) => r.RequestUpdateContextualTabGroups());
		FooterContentProperty.Changed.AddClassHandler<Ribbon>((r, _) => r.UpdateFooter());
		// Unlike most handlers here, this one forwards the change args, so OnFooterControlChanged
		// can see both the old and new footer control.
		FooterControlProperty.Changed.AddClassHandler<Ribbon>((r, e) => r.OnFooterControlChanged(e));
		IsCollapsedProperty.Changed.AddClassHandler<Ribbon>((r, _) => r.OnIsCollapsedChanged());
		ItemContainerTemplateSelectorProperty.Changed.AddClassHandler<Ribbon>((r, _) => r.UpdateContentPresenters());
		// ItemsSource is inherited from the items control base, yet its changes are handled here
		// as well.
		ItemsSourceProperty.Changed.AddClassHandler<Ribbon>((r, e) => r.OnItemsChanged(e));
		QuickAccessToolBarContentProperty.Changed.AddClassHandler<Ribbon>((r, _) => r.UpdateQuickAccessToolBar());
		QuickAccessToolBarLocationProperty.Changed.AddClassHandler<Ribbon>((r, _) => r.OnQuickAccessToolBarLocationChanged());
		QuickAccessToolBarModeProperty.Changed.AddClassHandler<Ribbon>((r, _) => r.OnQuickAccessToolBarModeChanged());
		// The change args carry the old and new toolbar so OnQuickAccessToolBarChanged can act on
		// both.
		QuickAccessToolBarProperty.Changed.AddClassHandler<Ribbon>((r, e) => r.OnQuickAccessToolBarChanged(e));
		TabRowToolBarContentProperty.Changed.AddClassHandler<Ribbon>((r, _) => r.UpdateTabRowToolBar());
		// As with the quick access toolbar, the args pass the old and new tab row toolbar.
		TabRowToolBarProperty.Changed.AddClassHandler<Ribbon>((r, e) => r.OnTabRowToolBarChanged(e));
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="Ribbon"/> class.
	/// </summary>
	public Ribbon()
	{
		// The ribbon is its own root bar control, so descendants that look up the root find this
		// instance.
		BarControlService.SetRootBarControl(this, this);
		AssemblyInfo.Instance.ValidateLicense(this);
		// The lambda captures this instance, so the command always toggles this ribbon.
		this.defaultToggleMinimizeCommand = new DelegateCommand<object?>(_ => this.ToggleMinimized());
		// Order matters: the coercion runs after the default command field is assigned, so
		// CoerceToggleMinimizeCommand sees it set.
		this.CoerceValue(ToggleMinimizeCommandProperty);
		this.ContextRequested += this.HandleOnContextRequested;
		this.ContainerPrepared += this.OnContainerPreparedInternal;
		this.SelectionChanged += this.OnSelectionChangedInternal;
		// Listens to the items view, so collection changes are seen whether items come from Items
		// or ItemsSource.
		this.ItemsView.CollectionChanged += this.OnItemsViewCollectionChanged;
		// Registered with AddHandler instead of a CLR event, because RequestBringIntoView is a
		// routed event raised by descendants.
		this.AddHandler(RequestBringIntoViewEvent, this.OnRequestBringIntoViewInternal);
	}

	#region Aliases (one member under the names the parts use)

	/// <summary>
	/// Alias over QuickAccessToolBarAbovePresenter; reads and writes go straight through to it.
	/// </summary>
	private ContentPresenter qatAbovePresenter { get => this.QuickAccessToolBarAbovePresenter; set => this.QuickAccessToolBarAbovePresenter = value; }

	private ContentPresenter qatBelowPresenter { get => this.QuickAccessToolBarBelowPresenter; set => this.QuickAccessToolBarBelowPresenter = value; }

	/// <summary>
	/// Each alias below only forwards to one member, so the behaviour lives in the target method.
	/// </summary>
	private void AddQuickAccessToolBarCommand(AvaloniaObject item) => this.ExecuteAddToQuickAccessToolBar(item);

	private bool CanExecuteAddToQuickAccessToolBarCommand(AvaloniaObject item) => this.CanExecuteAddToQuickAccessToolBar(item);

	private void RemoveQuickAccessToolBarCommand(AvaloniaObject item) => this.ExecuteRemoveFromQuickAccessToolBar(item);

	private bool CanExecuteRemoveFromQuickAccessToolBarCommand(AvaloniaObject item) => this.CanExecuteRemoveFromQuickAccessToolBar(item);

	private void SetQuickAccessToolBarLocationCommandExecute(RibbonQuickAccessToolBarLocation location) => this.SetQuickAccessToolBarLocation(location);

	private void SetQuickAccessToolBarModeCommandExecute(RibbonQuickAccessToolBarMode mode) => this.SetQuickAccessToolBarMode(mode);

	private void ToggleAllowLabelsOnQuickAccessToolBarCommandExecute(object? parameter) => this.ToggleAllowLabelsOnQuickAccessToolBar(parameter);

	private void executeSetLayoutModeCommand(RibbonLayoutMode layoutMode) => this.SetLayoutMode(layoutMode);

	/// <summary>
	/// Pinned means present on the quick access toolbar, as reported by IsOnQuickAccessToolBar.
	/// </summary>
	private bool IsPinned(AvaloniaObject item) => this.IsOnQuickAccessToolBar(item);

	private void OnRibbonKeyDown(KeyEventArgs e) => this.processKeyDown(e);

	private void UpdateQuickAccessToolBarWindowState() => this.OnRibbonIsWindowActiveChanged();

	/// <summary>
	/// Content visibility is updated before the event is raised, so IsMinimizedChanged handlers see
	/// the new layout state.
	/// </summary>
	private void UpdateContentVisibilityAndRaiseIsMinimizedChanged()
	{
		this.UpdateContentVisibility();
		this.RaiseIsMinimizedChangedEvent();
	}

	#endregion

	/// <inheritdoc/>
	(bool handled, IInputElement? next) ICustomKeyboardNavigation.GetNext(IInputElement element, NavigationDirection direction)
	{
		// A null next element yields handled false, which lets Avalonia's default keyboard
		// navigation run instead.
		var next = KeyboardNavigationHelper.GetNext(element, direction, this);
		return (next is not null, next);
	}

	/// <summary>
	/// True only when all three hold. Example: setting IsMinimized to true before containers are
	/// prepared coerces to false; with IsMinimizable false it also stays false.
	/// </summary>
	private static bool CoerceIsMinimized(AvaloniaObject d, bool value)
		=> ((Ribbon)d) is { hasPreparedContainers: true, IsMinimizable: true } && value;

	/// <summary>
	/// No effect while the tab header items control is absent; animation follows
	/// IsAnimationEnabled.
	/// </summary>
	private void AnimateTabSelectionIndicator() => this.tabHeaderItemsControl?.ArrangeSelectionElement(this.IsAnimationEnabled);

	/// <summary>
	/// The smallest size the ribbon needs is taken to be its minimized control size.
	/// </summary>
	private Size GetMinimumRequiredSize() => this.MinimizedControlSize;

	/// <summary>
	/// The top level is found first, then a selected tab is ensured once the ribbon is in the
	/// visual tree.
	/// </summary>
	private void handleOnAttachedToVisualTreeDoWorkAction()
	{
		this.UpdateAncestorTopLevel();
		this.EnsureSelectedTab();
	}

	/// <summary>
	/// Clears the cached top level so a detached ribbon keeps no reference to its old window.
	/// </summary>
	private void handleOnDetachedFromVisualTreeDoWorkAction() => this.ClearAncestorTopLevel();

	/// <summary>
	/// forward true moves to the next tab, false to the previous, through the standard tab
	/// navigation.
	/// </summary>
	private void handlePointerWheelForMinimizedRibbon(bool forward) => this.SelectTabUsingStandardNavigation(forward);

	/// <summary>
	/// Context requests on the external host go through the ribbon's own handling, as if raised on
	/// the ribbon.
	/// </summary>
	private void OnExternalQuickAccessToolBarHostContextRequested(object? sender, ContextRequestedEventArgs e) => this.NotifyContextRequested(e);

	/// <summary>
	/// Key presses on the external host are processed like ribbon key presses.
	/// </summary>
	private void OnExternalQuickAccessToolBarHostKeyDown(object? sender, KeyEventArgs e) => this.processKeyDown(e);

	/// <summary>
	/// Clears the keyboard-opened flag so a later popup is not treated as opened from the keyboard;
	/// no effect without a tab header control.
	/// </summary>
	private void ResetKeyboardMode()
	{
		if (this.tabHeaderItemsControl is not null)
			this.tabHeaderItemsControl.WasPopupOpenedWithKeyboard = false;
	}

	/// <summary>
	/// Does nothing unless the ribbon is minimized; then it opens or closes the minimized popup,
	/// passing on whether to focus.
	/// </summary>
	private void ToggleIsMinimizedFromSelectedTab(bool focus)
	{
		if (this.IsMinimized)
			this.ToggleMinimizedPopup(focus);
	}

	/// <summary>
	/// Finds the contextual tab group of each tab and marks the first and last tab of each group.
	/// </summary>
	private void UpdateContextualTabGroups()
	{
		// Cleared first, so a request made while this pass runs schedules a new update rather than
		// being lost.
		this.isUpdateContextualTabGroupsPending = false;
		// Holds the key of the previous tab in order, including empty or null keys.
		string? previousKey = null;
		BarsHelper.ExecuteOnItemsControlChildren<RibbonTabItem>(this, tabItem =>
		{
			// The tab resolves its group from its key before the key is read below.
			tabItem.UpdateContextualTabGroupFromKey();
			var key = tabItem.ContextualTabGroupKey;
			// A tab starts a group when its key is non-empty and differs from the previous tab's
			// key. Example keys "", "A", "A", "B" give false, true, false, true.
			tabItem.IsFirstTabInContextualTabGroup = !string.IsNullOrEmpty(key) && key != previousKey;
			// Updated for every tab, so "A", "", "A" marks both "A" tabs as group starts.
			previousKey = key;
		});
		// Last-tab flags are set in a separate pass after all first-tab flags.
		this.UpdateLastTabInContextualTabGroupFlags();
	}

	/// <summary>
	/// Shows the separator above a quick access toolbar below the ribbon while the tab content shows.
	/// </summary>
	private void UpdateIsQuickAccessToolBarSeparatorVisible()
		=> this.IsQuickAccessToolBarSeparatorVisible = this.IsQuickAccessToolBarVisibleBelow && (!this.IsMinimized || this.IsMinimizedPopupOpen);

	private void UpdateQuickAccessToolBarLocationState()
	{
		// Each pseudo class is set or cleared every time, so exactly the one for the current
		// location is on and a location other than Above and Below clears both.
		this.PseudoClasses.Set(":qat-above", this.QuickAccessToolBarLocation == RibbonQuickAccessToolBarLocation.Above);
		this.PseudoClasses.Set(":qat-below", this.QuickAccessToolBarLocation == RibbonQuickAccessToolBarLocation.Below);
	}

	/// <summary>
	/// Set only for the Visible mode; any other mode clears it.
	/// </summary>
	private void UpdateQuickAccessToolBarModeState()
		=> this.PseudoClasses.Set(":qat-visible", this.QuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Visible);

	/// <summary>
	/// Tab content visibility is updated before overall content visibility, which may depend on it.
	/// </summary>
	private void UpdateTabSelectionStates()
	{
		this.UpdateIsTabContentVisible();
		this.UpdateContentVisibility();
	}

	/// <summary>
	/// Re-applies the minimized, quick access toolbar location and mode pseudo classes together, so
	/// styles match the current state.
	/// </summary>
	private void UpdateVisualStates()
	{
		this.UpdateMinimizedPseudoClass();
		this.UpdateQuickAccessToolBarLocationState();
		this.UpdateQuickAccessToolBarModeState();
	}
}
