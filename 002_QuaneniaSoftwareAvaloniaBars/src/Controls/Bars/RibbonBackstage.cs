namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System;

using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Metadata;
using global::Avalonia.Controls.Presenters;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Data;
using global::Avalonia.Input;
using global::Avalonia.Interactivity;
using global::Avalonia.Media;
using global::Avalonia.VisualTree;

/// <summary>
/// Represents a ribbon backstage region.
/// </summary>
[TemplatePart(Name = "PART_SelectedContentHost", Type = typeof(ContentPresenter))]
[TemplatePart(Name = "PART_CloseButton", Type = typeof(RibbonBackstageCloseButton))]
public class RibbonBackstage : TabControl, ICustomKeyboardNavigation {
  private DelegateCommand<object?>? closeCommand;
  /// <summary>Identifies the <see cref="CanClose"/> styled property.</summary>
  public static readonly StyledProperty<bool> CanCloseProperty =
    AvaloniaProperty.Register<RibbonBackstage, bool>(nameof(CanClose), true, false);

  /// <summary>Identifies the <see cref="CanSelectFirstTabOnOpen"/> styled property.</summary>
  public static readonly StyledProperty<bool> CanSelectFirstTabOnOpenProperty =
    AvaloniaProperty.Register<RibbonBackstage, bool>(nameof(CanSelectFirstTabOnOpen), true, false);

  /// <summary>Identifies the HeaderAlignment attached property.</summary>
  public static readonly AttachedProperty<RibbonBackstageHeaderAlignment> HeaderAlignmentProperty =
    AvaloniaProperty.RegisterAttached<Visual, RibbonBackstageHeaderAlignment>("HeaderAlignment", typeof(RibbonBackstage), RibbonBackstageHeaderAlignment.Top);

  /// <summary>Identifies the <see cref="HeaderBackground"/> styled property.</summary>
  public static readonly StyledProperty<IBrush?> HeaderBackgroundProperty =
    AvaloniaProperty.Register<RibbonBackstage, IBrush?>(nameof(HeaderBackground));

  /// <summary>Identifies the <see cref="IsCloseButtonVisible"/> styled property.</summary>
  public static readonly StyledProperty<bool> IsCloseButtonVisibleProperty =
    AvaloniaProperty.Register<RibbonBackstage, bool>(nameof(IsCloseButtonVisible), false);

  /// <summary>Identifies the <see cref="IsOpen"/> styled property.</summary>
  public static readonly StyledProperty<bool> IsOpenProperty =
    AvaloniaProperty.Register<RibbonBackstage, bool>(nameof(IsOpen), false, false, BindingMode.TwoWay);

  /// <summary>Identifies the <see cref="MaxHeaderWidth"/> styled property.</summary>
  public static readonly StyledProperty<double> MaxHeaderWidthProperty =
    AvaloniaProperty.Register<RibbonBackstage, double>(nameof(MaxHeaderWidth), 180d);

  /// <summary>Identifies the <see cref="MinHeaderWidth"/> styled property.</summary>
  public static readonly StyledProperty<double> MinHeaderWidthProperty =
    AvaloniaProperty.Register<RibbonBackstage, double>(nameof(MinHeaderWidth), 140d);

  /// <summary>Identifies the <see cref="Ribbon"/> direct property.</summary>
  public static readonly DirectProperty<RibbonBackstage, Ribbon?> RibbonProperty =
    AvaloniaProperty.RegisterDirect<RibbonBackstage, Ribbon?>(nameof(Ribbon), x => x.Ribbon);

  /// <summary>Identifies the IsOpenChanged routed event.</summary>
  public static readonly RoutedEvent<RoutedEventArgs> IsOpenChangedEvent =
    RoutedEvent.Register<RibbonBackstage, RoutedEventArgs>(nameof(IsOpenChanged), RoutingStrategies.Bubble);

  private RibbonBackstageCloseButton? closeButton;
  internal static RibbonBackstage? CurrentInstance;
  private bool isAnimationSuppressed = false;
  /// <summary>
  /// Set when an open is requested before the ribbon is resolved and attached; consumed in
  /// OnAttachedToVisualTree or cleared on close.
  /// </summary>
  private bool isOpenChangePending = false;
  /// <summary>
  /// Marks an open that was deferred until attach, so that open runs without animation.
  /// </summary>
  private bool isOpenChangeTriggeredDuringTemplateLoad = false;
  private Ribbon? ribbon;
  private RibbonBackstageOverlayHost? backstageOverlayHost;
  private ContentPresenter? selectedContentPresenter;

  /// <summary>
  /// Occurs when the <see cref="IsOpen"/> property has changed.
  /// </summary>
  public event EventHandler<RoutedEventArgs>? IsOpenChanged {
    add => this.AddHandler(IsOpenChangedEvent, value);
    remove => this.RemoveHandler(IsOpenChangedEvent, value);
  }

  /// <summary>
  /// Initializes the <see cref="RibbonBackstage"/> type information.
  /// </summary>
  static RibbonBackstage() {
    // Override default styled properties from TabControl
    SelectingItemsControl.SelectionModeProperty.OverrideDefaultValue<RibbonBackstage>(global::Avalonia.Controls.SelectionMode.Single);

    // Override metadata
    IsOpenProperty.Changed.AddClassHandler<RibbonBackstage>(static (x, e) => x.ProcessIsOpenChange());
    // The owner ribbon is re-resolved whenever the root bar control changes, since the backstage
    // may be created before it is placed under a ribbon.
    BarControlService.RootBarControlProperty.Changed.AddClassHandler<RibbonBackstage>(static (x, _) => x.UpdateRibbon());
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="RibbonBackstage"/> class.
  /// </summary>
  public RibbonBackstage() {
    AssemblyInfo.Instance.ValidateLicense(this);

    // Resolve the owner ribbon
    this.UpdateRibbon();
  }

  /// <inheritdoc />
  (bool, IInputElement?) ICustomKeyboardNavigation.GetNext(IInputElement element, NavigationDirection direction) {
    // The first value reports whether a next element was found; false leaves navigation to the
    // default handling.
    IInputElement? result = KeyboardNavigationHelper.GetNext(element, direction, this);
    return (result != null, result);
  }

  /// <summary>
  /// Gets the close button.
  /// </summary>
  internal RibbonBackstageCloseButton? CloseButton {
    get => this.closeButton;
    private set {
      if (this.closeButton == value)
        return;
      this.closeButton = value;
    }
  }

  /// <summary>
  /// Closes the backstage and removes the internal overlay host.
  /// </summary>
  internal void CloseInternal(bool removeFromVisualTree = false) {
    // This does nothing if the backstage was never opened. Otherwise it undoes animation
    // suppression so the next open animates, and hides the overlay only when a TopLevel resolves.
    if (this.backstageOverlayHost != null) {
      if (this.isAnimationSuppressed) {
        this.isAnimationSuppressed = false;
        this.backstageOverlayHost.ClearValue(ThemeProperties.IsAnimationEnabledProperty);
      }

      if (this.TopLevel is { } topLevel)
        WindowOverlayManager.Hide(topLevel, this.backstageOverlayHost);
    }
  }

  /// <summary>
  /// Focuses the selected tab.
  /// </summary>
  private void FocusSelectedTab() {
    if (this.SelectedTabItem is RibbonBackstageTabItem selectedTabItem)
      selectedTabItem.Focus();
  }

  /// <summary>
  /// Performs the actual open.
  /// </summary>
  internal void OpenInternal() {
    // With no owner ribbon the open is deferred; OnAttachedToVisualTree retries it.
    if (this.Ribbon == null) {
      this.isOpenChangePending = true;
      return;
    }

    if (this.Ribbon is { } ribbon && ribbon.IsAttachedToVisualTree()) {
      // If the ribbon is attached but no TopLevel resolves, this throws InvalidOperationException
      // out of the IsOpen change handler.
      if (this.TopLevel is { } topLevel) {
        // We're going to close first
        // We don't want the close logic to fire after opening
        this.CloseInternal(true);

        // The overlay host is created on the first open and reused by later opens.
        if (this.backstageOverlayHost == null)
          this.backstageOverlayHost = new RibbonBackstageOverlayHost(this);

        // Disable animations when the open was deferred until the backstage was attached
        if (this.isOpenChangeTriggeredDuringTemplateLoad) {
          // The flag is cleared so only this deferred open skips animation. CloseInternal later
          // restores the animation setting.
          this.isOpenChangeTriggeredDuringTemplateLoad = false;
          this.isAnimationSuppressed = true;
          ThemeProperties.SetIsAnimationEnabled(this.backstageOverlayHost, false);
        }

        WindowOverlayManager.Show(topLevel, this.backstageOverlayHost);
      } else
        throw new InvalidOperationException("Backstage cannot be shown when TopLevel cannot be resolved.");

      // The indexer form binds IsCloseButtonVisible to CanClose rather than copying the current
      // value. It is re-established on each successful open.
      this[!IsCloseButtonVisibleProperty] = this[!CanCloseProperty];
    } else
      this.isOpenChangePending = true;
  }

  /// <summary>
  /// Occurs when the IsOpen property has changed.
  /// </summary>
  internal void ProcessIsOpenChange() {
    if (this.IsOpen)
      this.OpenInternal();
    else {
      // Closing drops any deferred open, so an open requested before attach will not fire later.
      this.isOpenChangePending = false;
      this.CloseInternal(false);
    }

    // The QAT visibility depends on whether the backstage is open
    this.Ribbon?.QuickAccessToolBar?.CoerceIsVisible();
    // The event is raised on every change, even when the open itself was deferred; the deferred
    // open later runs without raising it again.
    this.RaiseIsOpenChanged();
  }

  /// <summary>
  /// Selects the first visible tab item when needed and focuses the selected tab.
  /// </summary>
  private void SelectFirstItem() {
    // The first visible tab is reselected when nothing valid is selected, or always when
    // CanSelectFirstTabOnOpen is true, which is its default. If no tab qualifies, the selection
    // becomes -1 and nothing is focused.
    var hasNoTabSelected = base.SelectedIndex == -1 || base.ContainerFromIndex(base.SelectedIndex) is not RibbonBackstageTabItem;
    if (hasNoTabSelected || this.CanSelectFirstTabOnOpen) {
      if (!this.TrySelectFirstVisibleTabItem())
        base.SelectedIndex = -1;
    }

    this.FocusSelectedTab();
  }

  /// <summary>
  /// Raises the <see cref="IsOpenChanged"/> event.
  /// </summary>
  private void RaiseIsOpenChanged() {
    var args = new RoutedEventArgs();
    args.RoutedEvent ??= IsOpenChangedEvent;
    args.Source ??= this;
    this.OnIsOpenChanged(args);
  }

  /// <summary>
  /// Updates <see cref="Ribbon"/>.
  /// </summary>
  private void UpdateRibbon() =>
    this.Ribbon = BarControlService.GetRootBarControl(this) as Ribbon;

  /// <summary>
  /// Gets the host window.
  /// </summary>
  private TopLevel? TopLevel => TopLevel.GetTopLevel(this.Ribbon);

  /// <summary>
  /// Gets or sets the selected content presenter.
  /// </summary>
  internal ContentPresenter? SelectedContentPresenter {
    get => this.selectedContentPresenter;
    set {
      if (this.selectedContentPresenter == value)
        return;
      this.selectedContentPresenter = value;

      // Content shown for the selected tab is a key tip boundary, so its key tips stay separate
      // from the tab headers.
      if (this.selectedContentPresenter != null)
        KeyTipService.SetIsKeyTipBoundary(this.selectedContentPresenter, true);
    }
  }

  /// <summary>
  /// Gets the selected tab item.
  /// </summary>
  internal RibbonBackstageTabItem? SelectedTabItem {
    get {
      var index = this.SelectedIndex;
      // The bounds check guards ContainerFromIndex. The result is null when the container is
      // unrealized or is not a backstage tab item.
      if (index >= 0 && index < this.Items.Count)
        return this.ContainerFromIndex(index) as RibbonBackstageTabItem;

      return null;
    }
  }

  /// <summary>
  /// Tries to select the first visible tab item.
  /// </summary>
  private bool TrySelectFirstVisibleTabItem() {
    // The scan skips disabled, hidden and non-tab containers. For example, with items [plain
    // Visual, disabled tab, tab] it selects index 2.
    var index = 0;
    while (true) {
      if (index >= this.Items.Count)
        break;

      if (this.ContainerFromIndex(index) is RibbonBackstageTabItem tabItem) {
        if (tabItem.IsEnabled && tabItem.IsVisible) {
          this.SelectedIndex = index;
          return true;
        }
      }

      index++;
    }

    return false;
  }

  /// <summary>
  /// Gets whether the QAT should be hidden when the backstage is open.
  /// </summary>
  internal bool ShouldHideQuickAccessToolBarWhenOpen => this.IsCloseButtonVisible;

  /// <summary>
  /// Gets or sets whether the current element can be closed.
  /// </summary>
  public bool CanClose {
    get => this.GetValue(CanCloseProperty);
    set => this.SetValue(CanCloseProperty, value);
  }

  /// <summary>
  /// Gets or sets whether to select the first tab when the backstage is opened.
  /// </summary>
  public bool CanSelectFirstTabOnOpen {
    get => this.GetValue(CanSelectFirstTabOnOpenProperty);
    set => this.SetValue(CanSelectFirstTabOnOpenProperty, value);
  }

  /// <inheritdoc />
  protected override void ClearContainerForItemOverride(Control container) {
    // This undoes the common bindings made in PrepareContainerForItemOverride before the container
    // is recycled.
    BarsHelper.ClearCommonParentElementPropertyBindings(container);
    base.ClearContainerForItemOverride(container);
  }

  /// <summary>
  /// Gets a command that closes the backstage.
  /// </summary>
  public System.Windows.Input.ICommand CloseCommand =>
    this.closeCommand ??= new DelegateCommand<object?>(_ => this.IsOpen = false);

  /// <inheritdoc />
  protected override Control? CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
    var templateSelector = BarControlService.GetItemContainerTemplateSelector(this);
    var control = templateSelector != null ? BarsHelper.CreateItemsControlContainer(templateSelector, this, item) : null;

    // With no selector, or a null result, a RibbonBackstageTabItem is created.
    control ??= new RibbonBackstageTabItem();
    return control;
  }

  /// <summary>
  /// Gets the attached value of the <see cref="HeaderAlignmentProperty"/> property.
  /// </summary>
  /// <param name="obj">The target object.</param>
  public static RibbonBackstageHeaderAlignment GetHeaderAlignment(AvaloniaObject obj) =>
    obj.GetValue(HeaderAlignmentProperty);

  /// <summary>
  /// Sets the attached value of the <see cref="HeaderAlignmentProperty"/> property.
  /// </summary>
  /// <param name="obj">The target object.</param>
  /// <param name="value">The property value to set.</param>
  public static void SetHeaderAlignment(AvaloniaObject obj, RibbonBackstageHeaderAlignment value) =>
    obj.SetValue(HeaderAlignmentProperty, value);

  /// <summary>
  /// Gets or sets the backstage header background.
  /// </summary>
  public IBrush? HeaderBackground {
    get => this.GetValue(HeaderBackgroundProperty);
    set => this.SetValue(HeaderBackgroundProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the close button is visible.
  /// </summary>
  public bool IsCloseButtonVisible {
    get => this.GetValue(IsCloseButtonVisibleProperty);
    private set => this.SetValue(IsCloseButtonVisibleProperty, value);
  }

  /// <summary>
  /// Gets or sets whether this is open.
  /// </summary>
  public bool IsOpen {
    get => this.GetValue(IsOpenProperty);
    set => this.SetValue(IsOpenProperty, value);
  }

  /// <summary>
  /// Gets or sets the maximum header width in pixels.
  /// </summary>
  public double MaxHeaderWidth {
    get => this.GetValue(MaxHeaderWidthProperty);
    set => this.SetValue(MaxHeaderWidthProperty, value);
  }

  /// <summary>
  /// Gets or sets the minimum header width in pixels.
  /// </summary>
  public double MinHeaderWidth {
    get => this.GetValue(MinHeaderWidthProperty);
    set => this.SetValue(MinHeaderWidthProperty, value);
  }

  /// <inheritdoc />
  protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
    // Visual items act as their own containers; other items get a container with the default
    // recycle key.
    if (item is Visual) {
      recycleKey = null;
      return false;
    }

    recycleKey = DefaultRecycleKey;
    return true;
  }

  /// <inheritdoc />
  protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
    base.OnApplyTemplate(e);
    // Find returns null for a missing part, so both parts are optional here, unlike in Ribbon,
    // which uses Get.
    this.CloseButton = e.NameScope.Find<RibbonBackstageCloseButton>("PART_CloseButton");
    this.SelectedContentPresenter = e.NameScope.Find<ContentPresenter>("PART_SelectedContentHost");
  }

  /// <inheritdoc />
  protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e) {
    base.OnAttachedToVisualTree(e);
    this.UpdateRibbon();

    // A pending open is replayed here after the ribbon is re-resolved, since OpenInternal needs
    // it. The flag makes that open skip animation.
    if (this.isOpenChangePending) {
      this.isOpenChangePending = false;
      this.isOpenChangeTriggeredDuringTemplateLoad = true;
      this.OpenInternal();
    }
  }

  /// <inheritdoc />
  protected override AutomationPeer OnCreateAutomationPeer() =>
    new Automation.Peers.RibbonBackstageAutomationPeer(this);

  /// <inheritdoc cref="IsOpenChanged" />
  protected virtual void OnIsOpenChanged(RoutedEventArgs e) => this.RaiseEvent(e);

  /// <inheritdoc />
  protected override void OnLoaded(RoutedEventArgs e) {
    base.OnLoaded(e);
    // Selection and focus are applied on load only when the backstage is already open.
    if (this.IsOpen)
      this.SelectFirstItem();
  }

  /// <inheritdoc />
  protected override void OnPointerPressed(PointerPressedEventArgs e) {
    // Do not call base method to avoid default handling (prevents tabs from selecting)
  }

  /// <inheritdoc />
  protected override void OnPointerReleased(PointerReleasedEventArgs e) {
    // Do not call base method to avoid default handling (prevents tabs from selecting)
  }

  /// <summary />
  protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
    // Ignore tab-once active element changes to elements other than backstage tab items
    if (change.Property == KeyboardNavigation.TabOnceActiveElementProperty && change.NewValue is not RibbonBackstageTabItem)
      return;

    base.OnPropertyChanged(change);
  }

  /// <inheritdoc />
  protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
    BarsHelper.BindToCommonPropertiesFromParentElement(container, this);
    base.PrepareContainerForItemOverride(container, item, index);
  }

  /// <summary>
  /// Gets or sets the owner <see cref="Ribbon"/>.
  /// </summary>
  public Ribbon? Ribbon {
    get => ribbon;
    // SetAndRaise raises the RibbonProperty change only when the value actually differs.
    private set => this.SetAndRaise(RibbonProperty, ref ribbon, value);
  }
}
