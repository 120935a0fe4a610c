using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Internal;
using System.Windows.Input;
using System.ComponentModel;
using QuaneniaSoftware.UI.Avalonia.Animation;
using Avalonia.Styling;
using Avalonia.Interactivity;
using System.Collections;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Properties.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using AnimationRunner = QuaneniaSoftware.Internal.AnimationRunner;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents a tab control that can layout its tabs in different ways.
/// </summary>
[PseudoClasses(":active")]
[TemplatePart(Name = "PART_SelectedContentPresenter", Type = typeof(ContentPresenter))]
[PseudoClasses(":overflowed")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
[PseudoClasses(":left", ":top", ":right", ":bottom")]
[TemplatePart(Name = "PART_ButtonsPanel", Type = typeof(Panel))]
[TemplatePart(Name = "PART_NewTabButton", Type = typeof(NewTabButton))]
[TemplatePart(Name = "PART_MenuButton", Type = typeof(Button))]
[TemplatePart(Name = "PART_HeaderPresenter", Type = typeof(ScrollableOverflowPresenter))]
public class AdvancedTabControl : TabControl
{
  private static readonly Logger logger = LoggerFactory.DefaultInstance.CreateLogger<AdvancedTabControl>();

  /// <summary>
  /// The activate next tab key gesture <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<KeyGesture?> ActivateNextTabKeyGestureProperty = AvaloniaProperty.Register<AdvancedTabControl, KeyGesture?>(
      nameof(ActivateNextTabKeyGesture),
      GetDefaultNextTabKeyGesture());

  /// <summary>
  /// The ActivateNormalTabKeyModifiers <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<KeyModifiers> ActivateNormalTabKeyModifiersProperty = AvaloniaProperty.Register<AdvancedTabControl, KeyModifiers>(
      nameof(ActivateNormalTabKeyModifiers),
      KeyModifiers.Control);

  /// <summary>
  /// The ActivatePinnedTabKeyModifiers <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<KeyModifiers> ActivatePinnedTabKeyModifiersProperty = AvaloniaProperty.Register<AdvancedTabControl, KeyModifiers>(
      nameof(ActivatePinnedTabKeyModifiers),
      KeyModifiers.Control | KeyModifiers.Alt);

  /// <summary>
  /// The ActivatePreviewTabKeyModifiers <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<KeyModifiers> ActivatePreviewTabKeyModifiersProperty = AvaloniaProperty.Register<AdvancedTabControl, KeyModifiers>(
      nameof(ActivatePreviewTabKeyModifiers),
      KeyModifiers.Control | KeyModifiers.Shift);

  /// <summary>
  /// The activate previous tab key gesture <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<KeyGesture?> ActivatePreviousTabKeyGestureProperty = AvaloniaProperty.Register<AdvancedTabControl, KeyGesture?>(
      nameof(ActivatePreviousTabKeyGesture),
      GetDefaultPreviousTabKeyGesture());

  /// <summary>
  /// The AreScrollButtonsVisible <see cref="DirectProperty{TOwner,TValue}"/>.
  /// </summary>
  public static readonly DirectProperty<AdvancedTabControl, bool> AreScrollButtonsVisibleProperty = AvaloniaProperty.RegisterDirect<AdvancedTabControl, bool>(
      nameof(AreScrollButtonsVisible),
      o => o.AreScrollButtonsVisible,
      unsetValue: false);

  /// <summary>
  /// Backing field of the read-only direct property. It changes only through the private setter,
  /// which UpdateTabOverflowResults drives.
  /// </summary>
  private bool _areScrollButtonsVisible;

  /// <summary>
  /// The AreTabEmbeddedButtonsAlwaysVisible <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> AreTabEmbeddedButtonsAlwaysVisibleProperty = AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(AreTabEmbeddedButtonsAlwaysVisible), false);

  /// <summary>
  /// The CanTabsCloseOnMiddleClick <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> CanTabsCloseOnMiddleClickProperty = AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(CanTabsCloseOnMiddleClick), false);

  /// <summary>
  /// The CanTabsDrag <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> CanTabsDragProperty = AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(CanTabsDrag), false);

  /// <summary>
  /// The CanTabsHighlightOnPointerOverWhenInactive <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> CanTabsHighlightOnPointerOverWhenInactiveProperty = AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(CanTabsHighlightOnPointerOverWhenInactive), false);

  /// <summary>
  /// The CanTabsPin <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> CanTabsPinProperty = AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(CanTabsPin), false);

  /// <summary>
  /// The CanTabsPromote <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> CanTabsPromoteProperty = AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(CanTabsPromote), true);

  /// <summary>
  /// The CanTabsSelectOnDragOver <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> CanTabsSelectOnDragOverProperty = AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(CanTabsSelectOnDragOver), true);

  /// <summary>
  /// The EmbeddedButtonTheme <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<ControlTheme?> EmbeddedButtonThemeProperty = AvaloniaProperty.Register<AdvancedTabControl, ControlTheme?>(
      nameof(EmbeddedButtonTheme),
      null);

  private Panel? _buttonsPanel;

  /// <summary>
  /// The HasNewTabButton <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> HasNewTabButtonProperty = AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(HasNewTabButton), false);

  /// <summary>
  /// The HasTabCloseButtons <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> HasTabCloseButtonsProperty = AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(HasTabCloseButtons), false);

  /// <summary>
  /// The HasTabIcons <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> HasTabIconsProperty = AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(HasTabIcons), false);

  /// <summary>
  /// The HeaderBackground <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<IBrush?> HeaderBackgroundProperty = AvaloniaProperty.Register<AdvancedTabControl, IBrush?>(nameof(HeaderBackground), null);

  private ScrollableOverflowPresenter? _headerPresenter;

  /// <summary>
  /// The HighlightBrush <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<IBrush?> HighlightBrushProperty = AvaloniaProperty.Register<AdvancedTabControl, IBrush?>(
      nameof(HighlightBrush),
      null,
      coerce: GetDefaultHighlightBrush);

  /// <summary>
  /// The HighlightThickness <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<Thickness> HighlightThicknessProperty = AvaloniaProperty.Register<AdvancedTabControl, Thickness>(nameof(HighlightThickness), default);

  /// <summary>
  /// The IsActive <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> IsActiveProperty = AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(IsActive), false);

  /// <summary>
  /// The IsAnimationEnabled <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> IsAnimationEnabledProperty = ThemeProperties.IsAnimationEnabledProperty.AddOwner<AdvancedTabControl>();

  /// <summary>
  /// The IsMenuButtonVisible <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> IsMenuButtonVisibleProperty = AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(IsMenuButtonVisible), false);

  /// <summary>
  /// The IsOverflowed <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> IsOverflowedProperty = AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(IsOverflowed), false);

  /// <summary>
  /// The IsTabContentHorizontal <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> IsTabContentHorizontalProperty = AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(IsTabContentHorizontal), true);

  /// <summary>
  /// The IsTabKeyboardAccessEnabled <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> IsTabKeyboardAccessEnabledProperty = AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(IsTabKeyboardAccessEnabled), true);

  /// <summary>
  /// The IsTabKeyboardSwitchingEnabled <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> IsTabKeyboardSwitchingEnabledProperty = AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(IsTabKeyboardSwitchingEnabled), true);

  /// <summary>
  /// The IsTabStripVisible <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<bool> IsTabStripVisibleProperty = AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(IsTabStripVisible), true);

  /// <summary>
  /// The MaxTabExtent <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<double> MaxTabExtentProperty = AvaloniaProperty.Register<AdvancedTabControl, double>(nameof(MaxTabExtent), 260d);

  /// <summary>
  /// The MenuButtonContentTemplate <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<IDataTemplate?> MenuButtonContentTemplateProperty = AvaloniaProperty.Register<AdvancedTabControl, IDataTemplate?>(
      nameof(MenuButtonContentTemplate),
      null);

  /// <summary>
  /// The MinTabExtent <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<double> MinTabExtentProperty = AvaloniaProperty.Register<AdvancedTabControl, double>(nameof(MinTabExtent), 30d);

  private Button? _menuButton;

  /// <summary>
  /// The OverflowMenuButtonContentTemplate <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<IDataTemplate?> OverflowMenuButtonContentTemplateProperty = AvaloniaProperty.Register<AdvancedTabControl, IDataTemplate?>(
      nameof(OverflowMenuButtonContentTemplate),
      null);

  /// <summary>
  /// The NewTabButtonTheme <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<ControlTheme?> NewTabButtonThemeProperty = AvaloniaProperty.Register<AdvancedTabControl, ControlTheme?>(
      nameof(NewTabButtonTheme),
      null);

  private NewTabButton? _newTabButton;

  /// <summary>
  /// The ScrollBackwardButtonContentTemplate <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<IDataTemplate?> ScrollBackwardButtonContentTemplateProperty = AvaloniaProperty.Register<AdvancedTabControl, IDataTemplate?>(
      nameof(ScrollBackwardButtonContentTemplate),
      null);

  /// <summary>
  /// The ScrollForwardButtonContentTemplate <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<IDataTemplate?> ScrollForwardButtonContentTemplateProperty = AvaloniaProperty.Register<AdvancedTabControl, IDataTemplate?>(
      nameof(ScrollForwardButtonContentTemplate),
      null);

  /// <summary>
  /// The integrated <see cref="StyledProperty{TValue}"/> for the <see cref="AdvancedTabItem"/> CornerRadius property.
  /// </summary>
  public static readonly StyledProperty<CornerRadius> TabCornerRadiusProperty = AvaloniaProperty.Register<AdvancedTabControl, CornerRadius>(
      nameof(TabCornerRadius),
      default);

  /// <summary>
  /// The TabFarSlantExtent <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<double> TabFarSlantExtentProperty = AvaloniaProperty.Register<AdvancedTabControl, double>(nameof(TabFarSlantExtent), 0d);

  /// <summary>
  /// The TabNearSlantExtent <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<double> TabNearSlantExtentProperty = AvaloniaProperty.Register<AdvancedTabControl, double>(nameof(TabNearSlantExtent), 0d);

  /// <summary>
  /// The TabOverflowBehavior <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<TabOverflowBehavior> TabOverflowBehaviorProperty = AvaloniaProperty.Register<AdvancedTabControl, TabOverflowBehavior>(
      nameof(TabOverflowBehavior),
      TabOverflowBehavior.Shrink);

  /// <summary>
  /// The TabPadding <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<Thickness> TabPaddingProperty = AvaloniaProperty.Register<AdvancedTabControl, Thickness>(
      nameof(TabPadding),
      new Thickness(5, 2, 5, 2));

  /// <summary>
  /// The TabSpacing <see cref="StyledProperty{TValue}"/>.
  /// </summary>
  public static readonly StyledProperty<double> TabSpacingProperty = AvaloniaProperty.Register<AdvancedTabControl, double>(nameof(TabSpacing), 0d);

  /// <summary>
  /// Occurs when the tab control menu is constructing the menu for the active tab item.
  /// </summary>
  public event EventHandler<AdvancedTabControlMenuEventArgs>? MenuOpening;

  /// <summary>
  /// Occurs when a new tab should be created.
  /// </summary>
  public event EventHandler? NewTabRequested;

  /// <summary>
  /// Occurs when a <see cref="AdvancedTabItem"/> is closing.
  /// </summary>
  public event EventHandler<AdvancedTabItemEventArgs>? TabClosing;

  internal event EventHandler<TabDragEventArgs>? TabDragStarting;

  /// <summary>
  /// Occurs after the tabs have been reordered using drag-and-drop.
  /// </summary>
  public event EventHandler<AdvancedTabItemEventArgs>? TabDragReordered;

  private TabDragController? _dragController;
  private AdvancedTabPanel? _tabPanel;
  private ContentPresenter? _selectedContentPresenterPart;
  private readonly AnimationRunner _animationRunner = new();

  /// <summary>
  /// Properties that change tab sizes invalidate the tab panel's measure. Visual-state properties
  /// refresh pseudo-classes or template settings instead.
  /// </summary>
  static AdvancedTabControl()
  {
    HasNewTabButtonProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.OnTabMeasurePropertyChanged());
    MaxTabExtentProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.OnTabMeasurePropertyChanged());
    MinTabExtentProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.OnTabMeasurePropertyChanged());
    TabPaddingProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.OnTabMeasurePropertyChanged());
    TabSpacingProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.OnTabMeasurePropertyChanged());
    HasTabCloseButtonsProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.OnHasTabCloseButtonsPropertyChanged());
    HasTabIconsProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.OnHasTabIconsPropertyChanged());
    IsActiveProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.OnIsActivePropertyChanged());
    // IsOverflowed is bound from the header presenter, so this keeps the :overflowed pseudo-class
    // in step with it.
    IsOverflowedProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.UpdatePseudoClasses());
    IsTabStripVisibleProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.UpdateTemplateSettings());
    TabOverflowBehaviorProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.OnTabOverflowBehaviorPropertyChanged());
    TabStripPlacementProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.OnTabStripPlacementPropertyChanged());
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="AdvancedTabControl"/> class.
  /// </summary>
  public AdvancedTabControl()
  {
    AssemblyInfo.Instance.ValidateLicense(this);

    // The instance subscribes to its own SelectionChanged so the virtual OnSelectionChanged runs
    // for every selection change.
    this.SelectionChanged += OnSelectionChangedInternal;

    // Sets the placement and state pseudo-classes before any template is applied, so styles match
    // from the start.
    UpdatePseudoClasses();
  }

  /// <summary>
  /// Activates the next tab.
  /// </summary>
  /// <returns>
  /// <see langword="true"/> if the tab was found and activated; otherwise, <see langword="false"/> is returned.
  /// </returns>
  public bool ActivateNextTab() => ActivateTab(true);

  /// <summary>
  /// Gets or sets the key gesture that will be used to traverse to the next tab.
  /// </summary>
  public KeyGesture? ActivateNextTabKeyGesture
  {
    get => GetValue(ActivateNextTabKeyGestureProperty);
    set => SetValue(ActivateNextTabKeyGestureProperty, value);
  }

  /// <summary>
  /// Gets or sets the key modifiers that, with a number key, activate a normal tab.
  /// </summary>
  public KeyModifiers ActivateNormalTabKeyModifiers
  {
    get => GetValue(ActivateNormalTabKeyModifiersProperty);
    set => SetValue(ActivateNormalTabKeyModifiersProperty, value);
  }

  /// <summary>
  /// Gets or sets the key modifiers that, with a number key, activate a pinned tab.
  /// </summary>
  public KeyModifiers ActivatePinnedTabKeyModifiers
  {
    get => GetValue(ActivatePinnedTabKeyModifiersProperty);
    set => SetValue(ActivatePinnedTabKeyModifiersProperty, value);
  }

  /// <summary>
  /// Gets or sets the key modifiers that, with a number key, activate a preview tab.
  /// </summary>
  public KeyModifiers ActivatePreviewTabKeyModifiers
  {
    get => GetValue(ActivatePreviewTabKeyModifiersProperty);
    set => SetValue(ActivatePreviewTabKeyModifiersProperty, value);
  }

  /// <summary>
  /// Activates the previous tab.
  /// </summary>
  /// <returns>
  /// <see langword="true"/> if the tab was found and activated; otherwise, <see langword="false"/> is returned.
  /// </returns>
  public bool ActivatePreviousTab() => ActivateTab(false);

  /// <summary>
  /// Gets or sets the key gesture that will be used to traverse to the previous tab.
  /// </summary>
  public KeyGesture? ActivatePreviousTabKeyGesture
  {
    get => GetValue(ActivatePreviousTabKeyGestureProperty);
    set => SetValue(ActivatePreviousTabKeyGestureProperty, value);
  }

  /// <summary>
  /// Gets whether the scroll buttons are visible.
  /// </summary>
  public bool AreScrollButtonsVisible
  {
    get => _areScrollButtonsVisible;
    private set => SetAndRaise(AreScrollButtonsVisibleProperty, ref _areScrollButtonsVisible, value);
  }

  /// <summary>
  /// Gets or sets whether <see cref="AdvancedTabItem"/> elements embedded buttons are always visible (otherwise, the buttons are only visible on pointer hover or when embedded content has focus).
  /// </summary>
  public bool AreTabEmbeddedButtonsAlwaysVisible
  {
    get => GetValue(AreTabEmbeddedButtonsAlwaysVisibleProperty);
    set => SetValue(AreTabEmbeddedButtonsAlwaysVisibleProperty, value);
  }

  /// <inheritdoc/>
  protected override Size ArrangeOverride(Size finalSize)
  {
    var result = base.ArrangeOverride(finalSize);

    // Runs after the base arrange because the square-corner flags depend on where the tabs were
    // just arranged.
    UpdateTemplateSettings();

    return result;
  }

  /// <summary>
  /// Gets or sets whether the tab closes on a middle mouse click.
  /// </summary>
  public bool CanTabsCloseOnMiddleClick
  {
    get => GetValue(CanTabsCloseOnMiddleClickProperty);
    set => SetValue(CanTabsCloseOnMiddleClickProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the tabs can be dragged to alter the order.
  /// </summary>
  public bool CanTabsDrag
  {
    get => GetValue(CanTabsDragProperty);
    set => SetValue(CanTabsDragProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the tabs can be highlighted when inactive using pointer over.
  /// </summary>
  public bool CanTabsHighlightOnPointerOverWhenInactive
  {
    get => GetValue(CanTabsHighlightOnPointerOverWhenInactiveProperty);
    set => SetValue(CanTabsHighlightOnPointerOverWhenInactiveProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the tabs can be pinned.
  /// </summary>
  public bool CanTabsPin
  {
    get => GetValue(CanTabsPinProperty);
    set => SetValue(CanTabsPinProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the tabs can promote automatically to <see cref="TabLayoutKind.Normal"/> if edited.
  /// </summary>
  public bool CanTabsPromote
  {
    get => GetValue(CanTabsPromoteProperty);
    set => SetValue(CanTabsPromoteProperty, value);
  }

  /// <summary>
  /// Gets or sets whether dragging items over the <see cref="AdvancedTabControl"/> will cause their matching tab to be activated.
  /// </summary>
  public bool CanTabsSelectOnDragOver
  {
    get => GetValue(CanTabsSelectOnDragOverProperty);
    set => SetValue(CanTabsSelectOnDragOverProperty, value);
  }

  /// <inheritdoc/>
  protected override void ClearContainerForItemOverride(Control element)
  {
    if (element is AdvancedTabItem tab)
    {
      // While a tab is being moved by a drag reorder, its highlight is suppressed. Nothing is
      // cleared then, not even DataContext, and the base is not called, so the tab keeps its
      // bindings across the remove and insert.
      if (tab.GetSuppressHighlight())
        return;

      // Clears every value bound in PrepareContainerForItemOverride, so a recycled container
      // carries none of this control's settings to its next item.
      tab.ClearValue(AdvancedTabItem.CanPinProperty);
      tab.ClearValue(AdvancedTabItem.CanPromoteProperty);
      tab.ClearValue(global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty);
      tab.ClearValue(AdvancedTabItem.FarSlantExtentProperty);
      tab.ClearValue(AdvancedTabItem.NearSlantExtentProperty);
      tab.ClearValue(global::Avalonia.Controls.Primitives.TemplatedControl.CornerRadiusProperty);
      tab.ClearValue(AdvancedTabItem.ContextContentProperty);
      tab.ClearValue(AdvancedTabItem.AreEmbeddedButtonsAlwaysVisibleProperty);
      tab.ClearValue(AdvancedTabItem.IsContentHorizontalProperty);
      tab.ClearValue(AdvancedTabItem.CanHighlightOnPointerOverWhenInactiveProperty);
      tab.ClearValue(AdvancedTabItem.EmbeddedButtonThemeProperty);
    }

    // DataContext is cleared for every container, matching the assignment in
    // PrepareContainerForItemOverride.
    element.ClearValue(StyledElement.DataContextProperty);

    base.ClearContainerForItemOverride(element);
  }

  /// <summary>
  /// Gets or sets the theme for embedded buttons in tabs.
  /// </summary>
  public ControlTheme? EmbeddedButtonTheme
  {
    get => GetValue(EmbeddedButtonThemeProperty);
    set => SetValue(EmbeddedButtonThemeProperty, value);
  }

  /// <inheritdoc/>
  protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) => new AdvancedTabItem();

  /// <summary>
  /// Gets or sets whether the tab strip includes a new tab button.
  /// </summary>
  public bool HasNewTabButton
  {
    get => GetValue(HasNewTabButtonProperty);
    set => SetValue(HasNewTabButtonProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the tabs have close buttons.
  /// </summary>
  public bool HasTabCloseButtons
  {
    get => GetValue(HasTabCloseButtonsProperty);
    set => SetValue(HasTabCloseButtonsProperty, value);
  }

  /// <summary>
  /// Gets or sets whether there is an icon shown on the tabs.
  /// </summary>
  public bool HasTabIcons
  {
    get => GetValue(HasTabIconsProperty);
    set => SetValue(HasTabIconsProperty, value);
  }

  /// <summary>
  /// Gets or sets the brush used for the background of the tab strip header.
  /// </summary>
  public IBrush? HeaderBackground
  {
    get => GetValue(HeaderBackgroundProperty);
    set => SetValue(HeaderBackgroundProperty, value);
  }

  /// <summary>
  /// Gets or sets the brush used for highlighting tabs.
  /// </summary>
  public IBrush? HighlightBrush
  {
    get => GetValue(HighlightBrushProperty);
    set => SetValue(HighlightBrushProperty, value);
  }

  /// <summary>
  /// Gets or sets the thickness of the highlight.
  /// </summary>
  public Thickness HighlightThickness
  {
    get => GetValue(HighlightThicknessProperty);
    set => SetValue(HighlightThicknessProperty, value);
  }

  /// <summary>
  /// Gets or sets whether this control is considered to be active.  Typically this controls theme behavior.
  /// </summary>
  public bool IsActive
  {
    get => GetValue(IsActiveProperty);
    set => SetValue(IsActiveProperty, value);
  }

  /// <summary>
  /// Gets or sets whether animations are enabled.
  /// </summary>
  public bool IsAnimationEnabled
  {
    get => GetValue(IsAnimationEnabledProperty);
    set => SetValue(IsAnimationEnabledProperty, value);
  }

  /// <summary>
  /// Gets whether the menu button is visible.
  /// </summary>
  public bool IsMenuButtonVisible
  {
    get => GetValue(IsMenuButtonVisibleProperty);
    private set => SetValue(IsMenuButtonVisibleProperty, value);
  }

  /// <summary>
  /// Gets whether one or more tabs are overflowed.
  /// </summary>
  public bool IsOverflowed
  {
    get => GetValue(IsOverflowedProperty);
    private set => SetValue(IsOverflowedProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the contents of the tabs are horizontal or vertical.
  /// </summary>
  public bool IsTabContentHorizontal
  {
    get => GetValue(IsTabContentHorizontalProperty);
    set => SetValue(IsTabContentHorizontalProperty, value);
  }

  /// <summary>
  /// Gets or sets whether tab items that match pressed keys are activated.
  /// </summary>
  public bool IsTabKeyboardAccessEnabled
  {
    get => GetValue(IsTabKeyboardAccessEnabledProperty);
    set => SetValue(IsTabKeyboardAccessEnabledProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the known tab key gestures are used to switch between tab items.
  /// </summary>
  public bool IsTabKeyboardSwitchingEnabled
  {
    get => GetValue(IsTabKeyboardSwitchingEnabledProperty);
    set => SetValue(IsTabKeyboardSwitchingEnabledProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the tab strip is visible.
  /// </summary>
  public bool IsTabStripVisible
  {
    get => GetValue(IsTabStripVisibleProperty);
    set => SetValue(IsTabStripVisibleProperty, value);
  }

  /// <summary>
  /// Gets or sets the maximum extent of a tab.
  /// </summary>
  public double MaxTabExtent
  {
    get => GetValue(MaxTabExtentProperty);
    set => SetValue(MaxTabExtentProperty, value);
  }

  /// <summary>
  /// Gets or sets the <see cref="IDataTemplate"/> used display the content of the menu button.
  /// </summary>
  public IDataTemplate? MenuButtonContentTemplate
  {
    get => GetValue(MenuButtonContentTemplateProperty);
    set => SetValue(MenuButtonContentTemplateProperty, value);
  }

  /// <summary>
  /// Gets or sets the minimum extent of a tab.
  /// </summary>
  public double MinTabExtent
  {
    get => GetValue(MinTabExtentProperty);
    set => SetValue(MinTabExtentProperty, value);
  }

  /// <inheritdoc/>
  protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) => NeedsContainer<AdvancedTabItem>(item, out recycleKey);

  /// <summary>
  /// Gets or sets the theme for new tab buttons.
  /// </summary>
  public ControlTheme? NewTabButtonTheme
  {
    get => GetValue(NewTabButtonThemeProperty);
    set => SetValue(NewTabButtonThemeProperty, value);
  }

  internal NewTabButton? NewTabButton
  {
    get => _newTabButton;
    private set => _newTabButton = value;
  }

  private ContentPresenter? SelectedContentPresenterPart
  {
    get => _selectedContentPresenterPart;
    set => _selectedContentPresenterPart = value;
  }

  /// <inheritdoc/>
  protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
  {
    base.OnApplyTemplate(e);

    // The previous template's panel is dropped, and the TabPanel setter clears its orientation
    // binding.
    TabPanel = null;

    // Parts not found in the template stay null, and every later use checks for null.
    ButtonsPanel = e.NameScope.Find<Panel>("PART_ButtonsPanel");
    HeaderPresenterPart = e.NameScope.Find<ScrollableOverflowPresenter>("PART_HeaderPresenter");
    MenuButtonPart = e.NameScope.Find<Button>("PART_MenuButton");
    NewTabButton = e.NameScope.Find<NewTabButton>("PART_NewTabButton");
    SelectedContentPresenterPart = e.NameScope.Find<ContentPresenter>("PART_SelectedContentPresenter");

    // The rotated settings are rebound against the current placement each time a template is
    // applied.
    SetupRotatedSettings();

    // The default highlight brush is derived from the selected tab's border, which can only be
    // read once the template exists.
    CoerceValue(HighlightBrushProperty);
  }

  /// <inheritdoc/>
  protected override AutomationPeer OnCreateAutomationPeer() => new AdvancedTabControlAutomationPeer(this);

  /// <inheritdoc/>
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
  protected override void OnKeyDown(KeyEventArgs e)
  {
    if (!e.Handled)
    {
      // The switching gestures are tested before the number keys. If both gestures match, Next
      // wins.
      if (IsTabKeyboardSwitchingEnabled && (ActivateNextTabKeyGesture?.Matches(e) ?? false))
      {
        e.Handled = ActivateNextTab();
      }
      else if (IsTabKeyboardSwitchingEnabled && (ActivatePreviousTabKeyGesture?.Matches(e) ?? false))
      {
        e.Handled = ActivatePreviousTab();
      }
      else if (IsTabKeyboardAccessEnabled && (e.KeyModifiers != KeyModifiers.None))
      {
        // Keys 1 to 8 give indexes 0 to 7. Key 9 gives int.MaxValue, which ActivateTabItem treats
        // as the last tab; for example, Ctrl+9 activates the last normal tab.
        var tabItemIndex = e.Key switch
        {
          Key.D1 => 0,
          Key.D2 => 1,
          Key.D3 => 2,
          Key.D4 => 3,
          Key.D5 => 4,
          Key.D6 => 5,
          Key.D7 => 6,
          Key.D8 => 7,
          Key.D9 => int.MaxValue,
          _ => -1,
        };

        if (tabItemIndex != -1)
        {
          TabLayoutKind? preferredKind = null;
          // The modifiers must match exactly. With the defaults, Ctrl selects normal tabs,
          // Ctrl+Alt pinned tabs and Ctrl+Shift preview tabs; any other combination leaves the key
          // unhandled.
          if (e.KeyModifiers == ActivateNormalTabKeyModifiers)
            preferredKind = TabLayoutKind.Normal;
          else if (e.KeyModifiers == ActivatePinnedTabKeyModifiers)
            preferredKind = TabLayoutKind.Pinned;
          else if (e.KeyModifiers == ActivatePreviewTabKeyModifiers)
            preferredKind = TabLayoutKind.Preview;

          if (preferredKind.HasValue)
            e.Handled = ActivateTabItem(tabItemIndex, preferredKind.Value);
        }
      }
    }

    // The base TabControl sees the key only when nothing above handled it.
    if (!e.Handled)
    {
      base.OnKeyDown(e);
    }
  }

  /// <inheritdoc/>
  protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
  {
    // The highlight brush default depends on the selected tab, so it is re-coerced on every
    // selection change.
    CoerceValue(HighlightBrushProperty);

    object? selectedItem = SelectedItem;
    if (selectedItem is not null)
    {
      // Deferred to Input priority so the new container exists before scrolling. It is skipped if
      // the selection has moved on by the time it runs.
      Dispatcher.UIThread.InvokeAsync(() =>
      {
        if (selectedItem == SelectedItem)
          BringItemIntoView(selectedItem);
      }, DispatcherPriority.Input);
    }
  }

  /// <inheritdoc/>
  protected override void OnSizeChanged(SizeChangedEventArgs e)
  {
    base.OnSizeChanged(e);

    // Only an overflowed strip can hide the selected tab. Only shrinking along the tab axis
    // triggers a scroll: width for top and bottom placement, height for left and right.
    if (!IsOverflowed)
      return;

    var selectedTab = SelectedTabItem;
    if (selectedTab is null)
      return;

    // Keep the selected tab visible when the available extent shrinks
    if (GetTabOrientation() != Orientation.Horizontal)
    {
      if (e.NewSize.Height < e.PreviousSize.Height)
        BringTabIntoView(selectedTab);
    }
    else
    {
      if (e.NewSize.Width < e.PreviousSize.Width)
        BringTabIntoView(selectedTab);
    }
  }

  /// <summary>
  /// Gets or sets the <see cref="IDataTemplate"/> used display the content of the the overflow menu button.
  /// </summary>
  public IDataTemplate? OverflowMenuButtonContentTemplate
  {
    get => GetValue(OverflowMenuButtonContentTemplateProperty);
    set => SetValue(OverflowMenuButtonContentTemplateProperty, value);
  }

  /// <inheritdoc/>
  protected override void PrepareContainerForItemOverride(Control element, object? item, int index)
  {
    base.PrepareContainerForItemOverride(element, item, index);

    // An item that is its own container keeps its DataContext; any other container gets the item
    // as its DataContext.
    if (!ReferenceEquals(element, item))
      element.DataContext = item;

    if (element is AdvancedTabItem tabItem)
    {
      // Rebinding is skipped for a self-container tab that is mid-reorder, mirroring the early
      // return in ClearContainerForItemOverride.
      if (ReferenceEquals(tabItem, item) && tabItem.GetSuppressHighlight())
        return;

      tabItem.UpdateCloseButtonVisibility();
      tabItem.UpdateIconVisibility();

      // Load animation is only switched on here. ApplyReorder switches it off for a tab it moves.
      if (IsAnimationEnabled)
        tabItem.IsLoadAnimationEnabled = true;

      // One-way bindings from this control to each tab. ClearContainerForItemOverride clears them
      // when the container is released.
      tabItem.BindToProperty(AdvancedTabItem.AreEmbeddedButtonsAlwaysVisibleProperty, this, AreTabEmbeddedButtonsAlwaysVisibleProperty, BindingMode.OneWay);
      tabItem.BindToProperty(AdvancedTabItem.CanHighlightOnPointerOverWhenInactiveProperty, this, CanTabsHighlightOnPointerOverWhenInactiveProperty, BindingMode.OneWay);
      tabItem.BindToProperty(AdvancedTabItem.CanPinProperty, this, CanTabsPinProperty, BindingMode.OneWay);
      tabItem.BindToProperty(AdvancedTabItem.CanPromoteProperty, this, CanTabsPromoteProperty, BindingMode.OneWay);
      tabItem.BindToProperty(global::Avalonia.Controls.Primitives.TemplatedControl.CornerRadiusProperty, this, TabCornerRadiusProperty, BindingMode.OneWay);
      tabItem.BindToProperty(AdvancedTabItem.IsContentHorizontalProperty, this, IsTabContentHorizontalProperty, BindingMode.OneWay);
      tabItem.BindToProperty(global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty, this, TabPaddingProperty, BindingMode.OneWay);
      tabItem.BindToProperty(AdvancedTabItem.FarSlantExtentProperty, this, TabFarSlantExtentProperty, BindingMode.OneWay);
      tabItem.BindToProperty(AdvancedTabItem.NearSlantExtentProperty, this, TabNearSlantExtentProperty, BindingMode.OneWay);

      // We need the DataContext to bind to things within the tab item, i.e. context menu
      if (item is StyledElement styledElement)
      {
        tabItem.BindToProperty(AdvancedTabItem.ContextContentProperty, styledElement, StyledElement.DataContextProperty, BindingMode.OneWay, new NonVisualConverter(), null);
      }
      else if (item is ContentControl contentControl)
      {
        tabItem.BindToProperty(AdvancedTabItem.ContextContentProperty, contentControl, ContentControl.ContentProperty, BindingMode.OneWay, new NonVisualConverter(), null);
      }

      // A container created after the selection was set is marked selected here.
      if (ReferenceEquals(SelectedItem, item))
        tabItem.IsSelected = true;
    }
  }

  /// <inheritdoc/>
  protected override bool RegisterContentPresenter(ContentPresenter presenter)
  {
    // Returning true for the selected content presenter keeps the base implementation from
    // handling it.
    if (presenter.Name == "PART_SelectedContentPresenter")
      return true;

    return base.RegisterContentPresenter(presenter);
  }

  private ICommand? _requestNewTabCommand;

  /// <summary>
  /// Gets the command invoked when a new tab is requested.
  /// </summary>
  /// <remarks>
  /// The command is always available even if no associated button exists in the visual tree.
  /// </remarks>
  public ICommand RequestNewTabCommand => _requestNewTabCommand ??= new DelegateCommand<object?>(e => DoNewTabButtonClick());

  /// <summary>
  /// Gets or sets the <see cref="IDataTemplate"/> used display the content of the backward scroll button.
  /// </summary>
  public IDataTemplate? ScrollBackwardButtonContentTemplate
  {
    get => GetValue(ScrollBackwardButtonContentTemplateProperty);
    set => SetValue(ScrollBackwardButtonContentTemplateProperty, value);
  }

  /// <summary>
  /// Gets or sets the <see cref="IDataTemplate"/> used display the content of the forward scroll button.
  /// </summary>
  public IDataTemplate? ScrollForwardButtonContentTemplate
  {
    get => GetValue(ScrollForwardButtonContentTemplateProperty);
    set => SetValue(ScrollForwardButtonContentTemplateProperty, value);
  }

  /// <summary>
  /// Gets or sets the corner radius of tab items.
  /// </summary>
  public CornerRadius TabCornerRadius
  {
    get => GetValue(TabCornerRadiusProperty);
    set => SetValue(TabCornerRadiusProperty, value);
  }

  /// <summary>
  /// Gets the amount that the far side of the tab control will slant (0 for no slant).
  /// The far side is on the top when the tab control is on the left.
  /// </summary>
  public double TabFarSlantExtent
  {
    get => GetValue(TabFarSlantExtentProperty);
    set => SetValue(TabFarSlantExtentProperty, value);
  }

  /// <summary>
  /// Gets the amount that the near side of the tab control will slant (0 for no slant).
  /// The near side is on the bottom when the tab control is on the left.
  /// </summary>
  public double TabNearSlantExtent
  {
    get => GetValue(TabNearSlantExtentProperty);
    set => SetValue(TabNearSlantExtentProperty, value);
  }

  /// <summary>
  /// Gets or sets how tabs overflow when the <see cref="AdvancedTabControl"/> is not large enough to display all tabs.
  /// </summary>
  public TabOverflowBehavior TabOverflowBehavior
  {
    get => GetValue(TabOverflowBehaviorProperty);
    set => SetValue(TabOverflowBehaviorProperty, value);
  }

  /// <summary>
  /// Gets or sets the padding that appears within tabs.
  /// </summary>
  public Thickness TabPadding
  {
    get => GetValue(TabPaddingProperty);
    set => SetValue(TabPaddingProperty, value);
  }

  /// <summary>
  /// Gets or sets the spacing that appears between tabs.
  /// </summary>
  public double TabSpacing
  {
    get => GetValue(TabSpacingProperty);
    set => SetValue(TabSpacingProperty, value);
  }

  /// <summary>
  /// Gets the template settings.
  /// </summary>
  public AdvancedTabControlTemplateSettings TemplateSettings
  {
    get
    {
      // Created on first use and bound to this control for the control's lifetime.
      return _templateSettings ??= new AdvancedTabControlTemplateSettings(this);
    }
  }

  private AdvancedTabControlTemplateSettings? _templateSettings;

  private ICommand? _selectItemCommand;

  /// <summary>
  /// Gets the command invoked when the <see cref="AdvancedTabControl"/> item menu item is clicked.
  /// </summary>
  public ICommand SelectItemCommand => _selectItemCommand ??= new DelegateCommand<object?>(e => DoItemMenuItemClick(e));

  internal AdvancedTabItem? SelectedTabItem
  {
    get
    {
      var selected = SelectedItem;
      // Null when nothing is selected or the selected item has no realized AdvancedTabItem
      // container.
      return selected is null ? null : ContainerFromItem(selected) as AdvancedTabItem;
    }
  }

  internal TabDragController? DragController => _dragController;

  internal Panel? ButtonsPanel
  {
    get => _buttonsPanel;
    private set => _buttonsPanel = value;
  }

  internal AdvancedTabPanel? TabPanel
  {
    get => _tabPanel;
    set
    {
      // The old panel's orientation binding is cleared before the new panel is bound to
      // TabStripPlacement through the panel variant of the converter.
      if (_tabPanel == value)
        return;

      _tabPanel?.ClearValue(AdvancedTabPanel.OrientationProperty);

      _tabPanel = value;

      if (_tabPanel is not null)
      {
        var converter = new TabPlacementOrientationConverter();
        converter.SetIsForTabPanel(true);
        _tabPanel.BindToProperty(AdvancedTabPanel.OrientationProperty, this, TabStripPlacementProperty, BindingMode.OneWay, converter, null);
      }
    }
  }

  internal static KeyGesture GetDefaultNextTabKeyGesture()
  {
    // In a browser, the defaults are Ctrl+Alt+PageDown and Ctrl+Alt+PageUp; elsewhere they are
    // Ctrl+Tab and Ctrl+Shift+Tab. The value is read once, at property registration.
    if (OperatingSystem.IsBrowser())
      return new KeyGesture(Key.PageDown, KeyModifiers.Control | KeyModifiers.Alt);

    return new KeyGesture(Key.Tab, KeyModifiers.Control);
  }

  internal static KeyGesture GetDefaultPreviousTabKeyGesture()
  {
    if (OperatingSystem.IsBrowser())
      return new KeyGesture(Key.PageUp, KeyModifiers.Control | KeyModifiers.Alt);

    return new KeyGesture(Key.Tab, KeyModifiers.Control | KeyModifiers.Shift);
  }

  /// <summary>
  /// An explicit non-null brush always wins. Otherwise, the last gradient stop of the selected
  /// tab's effective border brush is used. The result stays null when there is no selection or no
  /// tab container.
  /// </summary>
  private static IBrush? GetDefaultHighlightBrush(AvaloniaObject obj, IBrush? value)
  {
    if (value is not null || obj is not AdvancedTabControl tabControl)
      return value;

    var selectedItem = tabControl.SelectedItem;
    if (selectedItem is null)
      return value;

    // The selected item may itself be the tab, so the container lookup is only the fallback.
    var tabItem = selectedItem as AdvancedTabItem ?? tabControl.ContainerFromItem(selectedItem) as AdvancedTabItem;
    if (tabItem is null)
      return value;

    return BrushTinter.GetLastStopBrush(tabItem.EffectiveBorderBrush);
  }

  internal Orientation GetTabOrientation()
  {
    // Top and Bottom mean horizontal tabs; Left, Right and any other value mean vertical.
    if (TabStripPlacement == Dock.Top ||
        TabStripPlacement == Dock.Bottom)
    {
      return Orientation.Horizontal;
    }
    else
      return Orientation.Vertical;
  }

  internal void UpdatePseudoClasses()
  {
    PseudoClasses.Set(":overflowed", IsOverflowed);
    PseudoClasses.Set(":active", IsActive);

    // Exactly one placement pseudo-class is set at a time.
    switch (TabStripPlacement)
    {
      case Dock.Left:
        PseudoClasses.Set(":top", false);
        PseudoClasses.Set(":left", true);
        PseudoClasses.Set(":bottom", false);
        PseudoClasses.Set(":right", false);
        break;
      case Dock.Top:
        PseudoClasses.Set(":top", true);
        PseudoClasses.Set(":left", false);
        PseudoClasses.Set(":bottom", false);
        PseudoClasses.Set(":right", false);
        break;
      case Dock.Right:
        PseudoClasses.Set(":top", false);
        PseudoClasses.Set(":left", false);
        PseudoClasses.Set(":bottom", false);
        PseudoClasses.Set(":right", true);
        break;
      case Dock.Bottom:
        PseudoClasses.Set(":top", false);
        PseudoClasses.Set(":left", false);
        PseudoClasses.Set(":bottom", true);
        PseudoClasses.Set(":right", false);
        break;
    }
  }

  private void SetupRotatedSettings()
  {
    // The converter captures the placement at call time, which is why placement changes call this
    // method again.
    var converter = new RotatedValueConverter() { TabStripPlacement = TabStripPlacement };

    TemplateSettings.BindToProperty(AdvancedTabControlTemplateSettings.RotatedPaddingProperty,
      this,
      global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty,
      BindingMode.OneWay,
      converter,
      null);

    TemplateSettings.BindToProperty(AdvancedTabControlTemplateSettings.RotatedBorderThicknessProperty,
      this,
      global::Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty,
      BindingMode.OneWay,
      converter,
      null);

    // The corner radius is bound without the converter; the coerce callback of RotatedCornerRadius
    // adjusts it instead.
    TemplateSettings.BindToProperty(AdvancedTabControlTemplateSettings.RotatedCornerRadiusProperty,
      this,
      global::Avalonia.Controls.Primitives.TemplatedControl.CornerRadiusProperty,
      BindingMode.OneWay);

    TemplateSettings.BindToProperty(AdvancedTabControlTemplateSettings.RotatedHighlightThicknessProperty,
      this,
      HighlightThicknessProperty,
      BindingMode.OneWay,
      converter,
      null);
  }

  /// <summary>
  /// Updates whether the first and last tabs require square corners where they meet the ends of the tab strip.
  /// </summary>
  internal void UpdateTemplateSettings()
  {
    // Both flags fall back to false unless the strip is visible, both parts exist and a transform
    // between them is available.
    var requiresNearTabSquareCorner = false;
    var requiresFarTabSquareCorner = false;

    if (IsTabStripVisible && (_headerPresenter is not null) && (_tabPanel is not null))
    {
      var transform = _tabPanel.TransformToVisual(_headerPresenter);
      if (transform.HasValue)
      {
        var matrix = transform.Value;

        var firstTabItem = _tabPanel.GetTabItemElements(null).FirstOrDefault();
        if (firstTabItem is not null)
        {
          var firstTopLeft = matrix.Transform(QuaneniaSoftware.UI.Avalonia.Controls.Primitives.AnimatedPanelBase.GetArrangeBounds(firstTabItem).TopLeft);
          // The first tab is at the near edge when its leading coordinate minus the control's
          // corner radius on that side is at most 0. For example, with top placement, a tab at x 3
          // and a TopLeft radius of 4 gives -1, which counts.
          var isAtNearEdge = TabStripPlacement switch
          {
            Dock.Left => firstTopLeft.Y - CornerRadius.TopLeft <= 0,
            Dock.Right => firstTopLeft.Y - CornerRadius.TopRight <= 0,
            Dock.Top => firstTopLeft.X - CornerRadius.TopLeft <= 0,
            _ => firstTopLeft.X - CornerRadius.BottomLeft <= 0,
          };
          requiresNearTabSquareCorner = isAtNearEdge && firstTabItem.HasVisibleBackground();
        }

        var overflowBehavior = TabOverflowBehavior;
        // The far edge is checked only without a new tab button and with Shrink, or the default,
        // overflow.
        if (!HasNewTabButton &&
            ((overflowBehavior == default(TabOverflowBehavior)) || (overflowBehavior == TabOverflowBehavior.Shrink)))
        {
          var lastTabItem = _tabPanel.GetTabItemElements(null).LastOrDefault();
          if (lastTabItem is not null)
          {
            // The panel's far corner is expressed in presenter coordinates. For example, with top
            // placement, a last tab ending at x 200 plus a TopRight radius of 4 reaches 204, which
            // is at least a panel extent of 202, so the far corner becomes square.
            var panelExtent = matrix.Transform(new Point(_tabPanel.Bounds.Size.Width, _tabPanel.Bounds.Size.Height));
            var lastBottomRight = matrix.Transform(QuaneniaSoftware.UI.Avalonia.Controls.Primitives.AnimatedPanelBase.GetArrangeBounds(lastTabItem).BottomRight);
            var isAtFarEdge = TabStripPlacement switch
            {
              Dock.Left => lastBottomRight.Y + CornerRadius.BottomLeft >= panelExtent.Y,
              Dock.Right => lastBottomRight.Y + CornerRadius.BottomRight >= panelExtent.Y,
              Dock.Top => lastBottomRight.X + CornerRadius.TopRight >= panelExtent.X,
              _ => lastBottomRight.X + CornerRadius.BottomRight >= panelExtent.X,
            };
            requiresFarTabSquareCorner = isAtFarEdge && lastTabItem.HasVisibleBackground();
          }
        }
      }
    }

    // Both flags are written every time, so a tab that has moved away from an edge gets its
    // rounded corner back.
    TemplateSettings.RequiresNearTabSquareCorner = requiresNearTabSquareCorner;
    TemplateSettings.RequiresFarTabSquareCorner = requiresFarTabSquareCorner;
  }

  #region Private Methods

  /// <summary>
  /// Attempts to activate a tab based on the specified direction.
  /// </summary>
  /// <param name="isNext">A value indicating whether to get the tab after the currently active one (otherwise, prior).</param>
  /// <returns>True if the tab found is visible; otherwise, false.</returns>
  private bool ActivateTab(bool isNext)
  {
    // (steps in the order the strip shows the tabs, as ActivateTabItem takes the index)
    if (SelectedTabItem is { } tabItem && TabPanel?.GetTabItemElements(null).ToList() is { } tabItems)
    {
      // The index wraps around: with 5 tabs, Next from index 4 goes to 0 and Previous from 0 goes
      // to 4. A selected tab missing from the panel gives false.
      var tabItemIndex = tabItems.IndexOf(tabItem);
      if (tabItemIndex != -1)
      {
        var nextIndex = tabItemIndex + (isNext ? 1 : -1);
        if (nextIndex >= tabItems.Count)
          nextIndex = 0;
        else if (nextIndex < 0)
          nextIndex = tabItems.Count - 1;

        return ActivateTabItem(nextIndex);
      }
    }

    return false;
  }

  /// <summary>
  /// Activates the tab item at the specified index within the tabs of the specified layout kind.
  /// </summary>
  /// <param name="tabItemIndex">The index of the tab item to activate.</param>
  /// <param name="preferredKind">The layout kind of the tabs to examine, or <see langword="null"/> for all tabs.</param>
  /// <returns><see langword="true"/> if a tab was activated; otherwise, <see langword="false"/>.</returns>
  private bool ActivateTabItem(int tabItemIndex, TabLayoutKind? preferredKind = null)
  {
    // A null kind means all tabs. Having no tabs of the kind returns false, which leaves the key
    // unhandled.
    if (TabPanel?.GetTabItemElements(preferredKind)?.ToArray() is { Length: > 0 } arr)
    {
      AdvancedTabItem? tabItem = null;

      // Out-of-range indexes clamp. A negative index or int.MaxValue picks the last tab, and any
      // other too-large index picks the first. For example, index 4 with 3 pinned tabs picks the
      // first pinned tab.
      if ((tabItemIndex >= 0) &&
          (tabItemIndex < arr.Length))
      {
        tabItem = arr[tabItemIndex];
      }
      else if ((tabItemIndex < 0) || (tabItemIndex == int.MaxValue))
        tabItem = arr[^1];
      else
        tabItem = arr[0];

      // A hidden tab is never activated, and false is returned instead.
      if (tabItem.IsVisible)
      {
        tabItem.Activate();
        return true;
      }
    }

    return false;
  }

  private void SetNewTabButtonOpacity(double opacity)
  {
    var newTabButton = NewTabButton;
    if (newTabButton is null)
      return;

    // Animates from the button's current opacity to the target, which is clamped to 0 to 1.
    var oldSetter = new Setter(Visual.OpacityProperty, newTabButton.Opacity);
    var setter = new Setter(Visual.OpacityProperty, opacity.ClampToRange(0, 1));

    _animationRunner.AnimateSetters(newTabButton, new SingleItemList<Setter>(oldSetter), new SingleItemList<Setter>(setter), AnimationSettings.Instance.StandardEnterDuration, AnimationSettings.Instance.StandardEnterEasing, null);
  }
  #endregion

  /// <summary>
  /// Forcefully redraws the <see cref="AdvancedTabControl"/>.
  /// </summary>
  private void Repaint(bool updateLayout = false)
  {
    var panel = TabPanel;
    if (panel is null)
      return;

    // Only the arrangement is invalidated. The optional UpdateLayout runs the pass at once, so
    // positions are current before a tab is brought into view.
    panel.InvalidateArrange();
    if (updateLayout)
      panel.UpdateLayout();
  }

  private void RepaintMeasure()
  {
    var panel = TabPanel;
    if (panel is null)
      return;

    panel.InvalidateMeasure();
  }

  private ScrollableOverflowPresenter? HeaderPresenterPart
  {
    get => _headerPresenter;
    set
    {
      if (_headerPresenter == value)
        return;

      // IsOverflowed is cleared before the presenter changes, so it never keeps the old
      // presenter's value. It is rebound only when a new presenter exists.
      ClearValue(IsOverflowedProperty);

      if (_headerPresenter is not null)
      {
        // The scroll handler is detached from the old presenter so it stops driving template
        // settings.
        _headerPresenter.ScrollOffsetChanged -= OnHeaderPresenterScrollOffsetChanged;
      }

      _headerPresenter = value;

      if (_headerPresenter is not null)
      {
        this.BindToProperty(IsOverflowedProperty, _headerPresenter, ScrollableOverflowPresenter.IsOverflowedProperty, BindingMode.OneWay);
        _headerPresenter.ScrollOffsetChanged += OnHeaderPresenterScrollOffsetChanged;
      }
    }
  }

  private Button? MenuButtonPart
  {
    get => _menuButton;
    set
    {
      // The old flyout's Opening handler is detached before the button is replaced.
      if (_menuButton?.Flyout is MenuFlyout oldMenu)
      {
        oldMenu.Opening -= OnMenuFlyoutOpening;
      }

      _menuButton = value;

      if (_menuButton is not null)
      {
        // The single placeholder item never shows. OnMenuFlyoutOpening clears the items and
        // rebuilds them from the tabs each time the menu opens.
        var menu = MenuFactory.Current.CreateMenuFlyout(new MenuFactoryCreateMenuFlyoutOptions
        {
          MenuItems = new SingleItemList<Control>(MenuFactory.Current.CreateMenuItem(new MenuFactoryCreateMenuItemOptions { Name = "TEMPORARY" })),
        });

        menu.Opening += OnMenuFlyoutOpening;
        _menuButton.Flyout = menu;
      }
    }
  }

  /// <summary>
  /// Attempts to bring the tab of the specified item into view.
  /// </summary>
  /// <param name="item">The item to use.</param>
  internal void BringItemIntoView(object? item)
  {
    if (item is null)
      return;

    // An item not in Items is ignored.
    var itemIndex = Items.IndexOf(item);
    if (itemIndex == -1)
      return;

    var tabItem = GetTabItemAt(itemIndex);
    if (tabItem is not null)
      BringTabIntoView(tabItem);
  }

  /// <summary>
  /// Attempts to bring the associated tab into view.
  /// </summary>
  /// <param name="tabItem">The tab item to use.</param>
  internal void BringTabIntoView(AdvancedTabItem? tabItem)
  {
    if (tabItem is null)
      return;
    tabItem.BringIntoView();
  }

  internal void FocusSelectedTab()
  {
    var presenter = SelectedContentPresenterPart;
    if (presenter is null)
      return;

    // The tab's remembered input element gets focus only if it is still inside the selected
    // content and accepts focus. Otherwise, the content presenter is focused.
    var inputElement = SelectedTabItem?.GetWeakInputElement() as InputElement;
    if ((inputElement is not null) && presenter.IsVisualAncestorOf(inputElement) && inputElement.Focus())
      return;

    FocusHelper.Focus(presenter);
  }

  internal AdvancedTabItem? GetTabItemAt(int index)
  {
    // An item may be its own tab; otherwise, the realized container is used. Null is returned out
    // of range or for an unrealized container.
    if ((index >= 0) && (index < Items.Count))
      return Items[index] as AdvancedTabItem ?? ContainerFromIndex(index) as AdvancedTabItem;

    return null;
  }

  internal void ShowTabContextMenu(AdvancedTabItem tabItem, Point? pointerLocation)
  {
    var flyout = tabItem.ContextFlyout;
    var menu = flyout as MenuFlyout;
    // A context flyout that is not a MenuFlyout is left alone, and MenuOpening is not raised.
    if ((flyout is not null) && (menu is null))
      return;

    var args = new AdvancedTabControlMenuEventArgs() { Menu = menu, TabItem = tabItem };
    RaiseMenuOpening(args);

    // A MenuOpening handler may replace or remove the menu. A menu with no items is not shown.
    menu = args.Menu;
    if ((menu is not null) && (menu.Items.Count > 0))
    {
      // Opens at the pointer when a pointer location was given; otherwise, below the tab.
      menu.Placement = pointerLocation.HasValue ? PlacementMode.Pointer : PlacementMode.Bottom;
      menu.ShowAt(tabItem);
    }
  }

  internal static void BeginTabDrag(AdvancedTabItem tabItem, PointerPressedEventArgs e)
  {
    // StartDrag stores the controller on the owning tab control itself, so nothing is kept here.
    TabDragController.StartDrag(tabItem, e);
  }

  internal void RefreshHighlightBrush()
  {
    CoerceValue(HighlightBrushProperty);
  }

  internal void ShowTabMenu()
  {
    var menu = MenuButtonPart?.Flyout as MenuFlyout;
    if ((menu is not null) && !menu.IsOpen)
      menu.ShowAt(MenuButtonPart!);
  }

  private void DoNewTabButtonClick()
  {
    // Focus moves into the selected tab first, unless it is already inside this control, so
    // NewTabRequested handlers start with focus in the control.
    if (!IsKeyboardFocusWithin)
      FocusSelectedTab();

    RaiseNewTabRequested();
  }

  private void DoItemMenuItemClick(object? item)
  {
    // Check if this is a valid value
    if (Items.IndexOf(item) == -1)
      return;

    // Selecting a different item brings it into view through OnSelectionChanged; choosing the
    // already selected item only scrolls to it.
    if (SelectedItem != item)
      SelectedItem = item;
    else if (item is not null)
      BringItemIntoView(item);

    FocusSelectedTab();
  }

  private TabDragEventArgs? RaiseTabDragStarting(PointerPressedEventArgs? e, AdvancedTabItem tabItem, Vector moveVector, PixelPoint? pressPoint)
  {
    // With no handler, null is returned and the drag is never handed off out of the strip.
    var handler = TabDragStarting;
    if (handler is not null)
    {
      var args = new TabDragEventArgs { TabItem = tabItem };
      args.DragOffset = moveVector;
      args.PressPoint = pressPoint;
      args.PointerPressedArgs = e;
      handler(this, args);
      return args;
    }

    return null;
  }

  internal bool RaiseTabClosing(AdvancedTabItem tabItem)
  {
    var handler = TabClosing;
    if (handler is null)
      return false;

    var args = new AdvancedTabItemEventArgs() { TabItem = tabItem };
    handler(this, args);
    // True means a handler cancelled the close. With no handlers, the result is false.
    return args.Cancel;
  }

  private void RaiseTabDragReordered(AdvancedTabItem tabItem)
  {
    if (TabDragReordered is null)
      return;

    TabDragReordered(this, new AdvancedTabItemEventArgs() { TabItem = tabItem });
  }

  private void UpdateTabOverflowResults()
  {
    // Mapping: Scroll gives scroll buttons only; ScrollWithMenu gives buttons and menu; Menu and
    // ShrinkWithMenu give the menu only; Shrink and any other value give neither.
    switch (TabOverflowBehavior)
    {
      // Overflow by scroll
      case TabOverflowBehavior.Scroll:
      case TabOverflowBehavior.ScrollWithMenu:
        AreScrollButtonsVisible = true;
        break;
      default:
        AreScrollButtonsVisible = false;
        break;
    }

    switch (TabOverflowBehavior)
    {
      // Overflow by menu
      case TabOverflowBehavior.Menu:
      case TabOverflowBehavior.ShrinkWithMenu:
      case TabOverflowBehavior.ScrollWithMenu:
        IsMenuButtonVisible = true;
        break;
      default:
        IsMenuButtonVisible = false;
        break;
    }
  }

  private void OnHeaderPresenterScrollOffsetChanged(object? sender, RoutedEventArgs e)
  {
    UpdateTemplateSettings();
  }

  private void OnTabMeasurePropertyChanged()
  {
    RepaintMeasure();
  }

  private void OnHasTabCloseButtonsPropertyChanged()
  {
    // Only realized tabs are updated here. Containers realized later pick up the setting in
    // PrepareContainerForItemOverride.
    for (var i = Items.Count - 1; i >= 0; i--)
      GetTabItemAt(i)?.UpdateCloseButtonVisibility();
  }

  private void OnHasTabIconsPropertyChanged()
  {
    for (var i = Items.Count - 1; i >= 0; i--)
      GetTabItemAt(i)?.UpdateIconVisibility();
  }

  private void OnIsActivePropertyChanged()
  {
    var selectedItem = SelectedItem;
    // Only the selected tab's highlight depends on IsActive.
    if ((selectedItem is not null) && (ContainerFromItem(selectedItem) is AdvancedTabItem tabItem))
      tabItem.RequestHighlightUpdate();

    UpdatePseudoClasses();
  }

  private void OnTabOverflowBehaviorPropertyChanged()
  {
    UpdateTabOverflowResults();
    UpdateTemplateSettings();
    RepaintMeasure();
  }

  private void OnTabStripPlacementPropertyChanged()
  {
    UpdatePseudoClasses();
    SetupRotatedSettings();
    UpdateTabOverflowResults();
    RepaintMeasure();
  }

  private void OnMenuFlyoutOpening(object? sender, EventArgs e)
  {
    if (sender is not MenuFlyout menu)
      return;

    // The menu is rebuilt from the current Items on every open. Items without a realized tab are
    // skipped.
    menu.Items.Clear();

    for (var i = 0; i < Items.Count; i++)
    {
      var tabItem = GetTabItemAt(i);
      if (tabItem is null)
        continue;

      // Names are 1-based: the third item is named SelectItem3DockingMenuItem.
      var name = $"SelectItem{i + 1}DockingMenuItem";

      // CommandParameter is the item, not the tab, matching the Items.IndexOf check in
      // DoItemMenuItemClick.
      var menuItem = MenuFactory.Current.CreateMenuItem(new MenuFactoryCreateMenuItemOptions
      {
        Name = name,
        Text = tabItem.Header?.ToString(),
        AllowAccessKey = false,
        Icon = tabItem.Icon,
        IconTemplate = tabItem.IconTemplate,
        Command = SelectItemCommand,
        CommandParameter = Items[i],
        IsChecked = tabItem.IsSelected,
        Owner = tabItem,
      });

      menu.Items.Add(menuItem);
    }

    var menuEventArgs = new AdvancedTabControlMenuEventArgs() { Menu = menu };
    RaiseMenuOpening(menuEventArgs);

    // When a handler supplies a different menu, show it in place of the default one
    if (menuEventArgs.Menu == menu)
      return;

    var menuButton = MenuButtonPart;
    if (menuButton is null)
      return;

    // If the opening cannot be cancelled, the default menu opens and the replacement is not shown.
    if (e is not CancelEventArgs cancelEventArgs)
      return;

    // The default menu is cancelled and the handler's menu is shown at the menu button instead. A
    // null replacement leaves no menu showing.
    cancelEventArgs.Cancel = true;
    menuEventArgs.Menu?.ShowAt(menuButton);
  }

  private void RaiseMenuOpening(AdvancedTabControlMenuEventArgs e)
  {
    MenuOpening?.Invoke(this, e);
  }

  private void RaiseNewTabRequested()
  {
    NewTabRequested?.Invoke(this, EventArgs.Empty);
  }

  private void OnSelectionChangedInternal(object? sender, SelectionChangedEventArgs e)
  {
    OnSelectionChanged(e);
  }

  /// <summary>
  /// Tracks a pointer drag of a tab so that tabs can be reordered.
  /// </summary>
  internal class TabDragController
  {
    private IPointer? pointer;
    private PointerPressedEventArgs? pressedArgs;
    private PixelPoint? screenPressPoint;
    private AdvancedTabItem? draggedTabItem;
    private double dragOffset;
    private Point startPoint;
    private Point pointerOffset;
    private bool isDragging;
    private bool hasRaisedDragStarting;
    private Visual? positionRoot;
    private InputElement? captureTarget;
    private readonly AdvancedTabControl tabControl;
    private readonly AdvancedTabPanel tabPanel;

    /// <summary>
    /// Instances are created only by StartDrag, which supplies a non-null control, panel and tab.
    /// </summary>
    private TabDragController(AdvancedTabControl tabControl, AdvancedTabPanel tabPanel, AdvancedTabItem draggedTabItem)
    {
      this.tabControl = tabControl ?? throw new ArgumentNullException(nameof(tabControl));
      this.tabPanel = tabPanel ?? throw new ArgumentNullException(nameof(tabPanel));
      this.draggedTabItem = draggedTabItem ?? throw new ArgumentNullException(nameof(draggedTabItem));
    }

    /// <summary>
    /// A reorder requires CanTabsDrag. With ItemsSource set, it must also be a resizable, writable
    /// IList, because ApplyReorder removes and inserts into it. Without ItemsSource, Items is
    /// always reordered.
    /// </summary>
    private bool IsReorderSupported
    {
      get
      {
        if (!tabControl.CanTabsDrag)
          return false;

        if (tabControl.ItemsSource is null)
          return true;

        return tabControl.ItemsSource is IList list && !list.IsFixedSize && !list.IsReadOnly;
      }
    }

    private void AttachPointer(PointerPressedEventArgs e)
    {
      pressedArgs = e;

      // The pointer is captured on the top level when there is one, so moves and the release still
      // arrive after the pointer leaves the tab strip.
      InputElement target = (InputElement?)TopLevel.GetTopLevel(tabControl) ?? tabControl;

      if (e.Source is Visual source)
      {
        var topLevel = TopLevel.GetTopLevel(source);
        if (topLevel is not null)
        {
          // The screen press point is taken only when the source is a visual inside a top level;
          // otherwise, it stays null.
          var position = e.GetPosition(null);
          screenPressPoint = topLevel.PointToScreen(position);
        }
      }

      pointer = e.Pointer;
      captureTarget = target;
      pointer.Capture(target);

      target.PointerCaptureLost += OnPointerCaptureLost;
      target.PointerMoved += OnPointerMoved;
      target.PointerReleased += OnPointerReleased;
    }

    /// <summary>
    /// The tab's new place is right after the tab that now precedes it in the panel, or first if
    /// none does. For example, with [A,B,C,D] and tabs shown as [B,C,A,D], A goes after C: the new
    /// index is 3, reduced to 2 because 2 is above the old index 0, giving [B,C,A,D].
    /// </summary>
    private void ApplyReorder(IList<AdvancedTabItem> tabItems, AdvancedTabItem tabItem)
    {
      var tabIndex = tabItems.IndexOf(tabItem);
      if (tabIndex == -1)
        return;

      var itemsSource = tabControl.ItemsSource;
      if (itemsSource is not null)
      {
        if (itemsSource is IList list)
        {
          var previousItem = tabIndex > 0 ? tabControl.ItemFromContainer(tabItems[tabIndex - 1]) : null;
          var item = tabControl.ItemFromContainer(tabItem);
          if (item is not null)
          {
            var oldIndex = list.IndexOf(item);
            var newIndex = previousItem is not null ? list.IndexOf(previousItem) + 1 : 0;
            if ((oldIndex != -1) && (newIndex != -1) && (oldIndex != newIndex))
            {
              // The moved tab's load animation is turned off before it is removed and reinserted.
              tabItem.IsLoadAnimationEnabled = false;
              if (newIndex > oldIndex)
                newIndex--;

              list.RemoveAt(oldIndex);
              list.Insert(newIndex, item);

              // The container now at the new index inherits the dragged tab's drag sort order.
              if (tabControl.ContainerFromIndex(newIndex) is AdvancedTabItem newContainer)
                newContainer.DragSortOrder = tabItem.DragSortOrder;

              tabControl.SelectedItem = item;
              tabControl.FocusSelectedTab();
            }
          }
        }
      }
      else if (tabControl.Items.Count > 0)
      {
        var previousItem = tabIndex > 0 ? tabControl.ItemFromContainer(tabItems[tabIndex - 1]) : null;
        var item = tabControl.ItemFromContainer(tabItem);
        if (item is not null)
        {
          var oldIndex = tabControl.Items.IndexOf(item);
          var newIndex = previousItem is not null ? tabControl.Items.IndexOf(previousItem) + 1 : 0;
          if ((oldIndex != -1) && (newIndex != -1) && (oldIndex != newIndex))
          {
            // Highlight suppression brackets the remove and insert, so
            // ClearContainerForItemOverride and PrepareContainerForItemOverride leave this tab's
            // bindings alone.
            tabItem.SetSuppressHighlight(true);
            tabItem.IsLoadAnimationEnabled = false;
            if (newIndex > oldIndex)
              newIndex--;

            tabControl.Items.RemoveAt(oldIndex);
            tabControl.Items.Insert(newIndex, item);

            if (tabControl.ContainerFromIndex(newIndex) is AdvancedTabItem newContainer)
              newContainer.DragSortOrder = tabItem.DragSortOrder;

            tabControl.SelectedItem = item;
            tabControl.FocusSelectedTab();
            tabItem.SetSuppressHighlight(false);
          }
        }
      }
    }

    private void Cancel()
    {
      // Always restores the new tab button to full opacity and detaches the controller from the
      // tab control.
      DetachPointer(true);
      tabControl.SetNewTabButtonOpacity(1);
      tabControl._dragController = null;
    }

    private void OnPointerCaptureLost(object? sender, PointerCaptureLostEventArgs e)
    {
      // Losing capture ends the drag without cancelling it, so a reorder already shown is still
      // applied.
      EndDrag(false, true);
    }

    private void OnPointerMoved(object? sender, PointerEventArgs e)
    {
      OnPointerMovedCore(e);
    }

    private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
      EndDrag(false, true);
    }

    private void OnPointerMovedCore(PointerEventArgs e)
    {
      if (draggedTabItem is null)
        return;

      // Positions are read against the same root as startPoint, so the delta compares like with
      // like.
      var position = e.GetPosition(positionRoot ?? tabPanel);
      var delta = position - startPoint;

      // The drag starts after 10 pixels of movement on either axis, and only if reordering is
      // supported. Below that threshold, a release is just a click.
      if (!isDragging && IsReorderSupported && ((Math.Abs(delta.X) > 10) || (Math.Abs(delta.Y) > 10)))
      {
        isDragging = true;
        tabControl.SetNewTabButtonOpacity(0);
      }

      if (!isDragging || (tabPanel is null))
        return;

      // Past the threshold, positions are taken in panel coordinates to match the arranged tab
      // bounds.
      if (positionRoot != tabPanel)
        position = e.GetPosition(tabPanel);

      if (!hasRaisedDragStarting)
      {
        // A drag out of the tab strip may be handed off to an outside drag operation
        var isOutside = tabControl.Items.Count == 1;
        // A single tab always counts as outside. Otherwise, the panel bounds grow by 10 on every
        // side; for example, a 300 by 30 panel accepts points within (-10, -10, 320, 50).
        if (!isOutside)
        {
          var bounds = new Rect(-10, -10, tabPanel.Bounds.Width + 20, tabPanel.Bounds.Height + 20);
          isOutside = !bounds.Contains(position);
        }

        if (isOutside)
        {
          hasRaisedDragStarting = true;
          var args = tabControl.RaiseTabDragStarting(pressedArgs, draggedTabItem, (Vector)delta, screenPressPoint);
          // The local drag stops only when a handler cancels it and also supplies a completion
          // callback. A cancel without a callback keeps the drag going locally.
          if ((args is not null) && args.Cancel)
          {
            var callback = args.CompletedCallback;
            if (callback is not null)
            {
              // The local drag is ended as cancelled before the callback runs. IsArmed decides
              // whether capture is released.
              EndDrag(true, args.IsArmed);
              callback();
              return;
            }
          }
        }
      }

      var orientation = tabControl.GetTabOrientation();
      // The offset is the dragged tab's leading edge. For example, a pointer at 150 that grabbed
      // the tab 20 in gives 130.
      dragOffset = orientation == Orientation.Horizontal ? position.X - pointerOffset.X : position.Y - pointerOffset.Y;

      var range = tabPanel.GetDragRange(draggedTabItem.LayoutKind);
      var draggedExtent = orientation != Orientation.Horizontal ? draggedTabItem.Bounds.Height : draggedTabItem.Bounds.Width;
      // The offset is clamped so the whole tab stays in its kind's range. For example, a range of
      // 0 to 400 with a 100-wide tab allows 0 to 300.
      dragOffset = Math.Max(range.Item1, Math.Min(range.Item2 - draggedExtent, dragOffset));

      var tabItems = tabPanel.GetTabItemElements(draggedTabItem.LayoutKind).ToArray();
      for (var i = 0; i < tabItems.Length; i++)
      {
        var tabItem = tabItems[i];
        if (tabItem == draggedTabItem)
          continue;

        var tabBounds = QuaneniaSoftware.UI.Avalonia.Controls.Primitives.AnimatedPanelBase.GetArrangeBounds(tabItem);
        bool isOver;
        bool isBeforeThreshold;
        if (orientation != Orientation.Horizontal)
        {
          // Against tabs ordered before it, the dragged tab's leading edge is tested at 40 percent
          // of their extent. Against tabs after it, its trailing edge is tested at 60 percent.
          if (draggedTabItem.DragSortOrder >= tabItem.DragSortOrder)
          {
            position = position.WithY(dragOffset);
            isOver = tabBounds.Contains(position);
            isBeforeThreshold = position.Y < tabBounds.Y + tabBounds.Height * 0.4;
          }
          else
          {
            position = position.WithY(dragOffset + draggedTabItem.Bounds.Height);
            isOver = tabBounds.Contains(position);
            isBeforeThreshold = position.Y < tabBounds.Y + tabBounds.Height * 0.6;
          }
        }
        else
        {
          if (draggedTabItem.DragSortOrder >= tabItem.DragSortOrder)
          {
            position = position.WithX(dragOffset);
            isOver = tabBounds.Contains(position);
            isBeforeThreshold = position.X < tabBounds.X + tabBounds.Width * 0.4;
          }
          else
          {
            position = position.WithX(dragOffset + draggedTabItem.Bounds.Width);
            isOver = tabBounds.Contains(position);
            isBeforeThreshold = position.X < tabBounds.X + tabBounds.Width * 0.6;
          }
        }

        if (!isOver)
          continue;

        var oldOrder = draggedTabItem.DragSortOrder;
        var isMovingForward = oldOrder < tabItem.DragSortOrder;
        // For example, with the dragged order 1 over a tab of order 3, a trailing edge short of 60
        // percent gives a new order of 2, and past it gives 3.
        var newOrder = tabItem.DragSortOrder + (isMovingForward ? (isBeforeThreshold ? -1 : 0) : (!isBeforeThreshold ? 1 : 0));
        if (oldOrder == newOrder)
          continue;

        // Shift the sort orders of the tabs between the old and new positions
        for (var j = 0; j < tabItems.Length; j++)
        {
          // Entries are picked by their position j in the array. For example, moving from 1 to 3
          // gives entry 1 the order 3 and lowers entries 2 and 3 by one.
          if (j == oldOrder)
            tabItems[j].DragSortOrder = newOrder;
          else if (isMovingForward)
          {
            if ((j > oldOrder) && (j <= newOrder))
              tabItems[j].DragSortOrder--;
          }
          else
          {
            if ((j >= newOrder) && (j < oldOrder))
              tabItems[j].DragSortOrder++;
          }
        }

        // Only the first tab under the drag is handled per move.
        break;
      }

      tabControl.Repaint(false);
    }

    private void DetachPointer(bool releaseCapture = true)
    {
      // Press data is cleared even when no pointer was attached.
      pressedArgs = null;
      screenPressPoint = null;

      if (pointer is null)
        return;

      var captured = captureTarget;
      captureTarget = null;
      if (captured is not null)
      {
        if (captured is InputElement inputElement)
          inputElement.PointerCaptureLost -= OnPointerCaptureLost;

        captured.PointerMoved -= OnPointerMoved;
        captured.PointerReleased -= OnPointerReleased;
      }

      // Capture is released only when asked to; the handlers are detached either way.
      if (releaseCapture)
        pointer.Capture(null);

      pointer = null;
    }

    private void EndDrag(bool isCanceled, bool releaseCapture = true)
    {
      AdvancedTabItem? reorderedTabItem = null;

      if (draggedTabItem is not null)
      {
        // The active tab is read before isDragging is reset. It is null when the movement
        // threshold was never passed, so a plain click never reorders.
        var activeTabItem = ActiveDraggedTab;
        // The dragged tab's own group, as the panel orders each group by the items' order: dropped first, it goes first
        var tabItems = tabPanel.GetTabItemElements(activeTabItem?.LayoutKind).ToArray();

        draggedTabItem = null;
        startPoint = default;
        isDragging = false;
        positionRoot = null;

        if (activeTabItem is not null)
        {
          if (!isCanceled)
          {
            ApplyReorder(tabItems, activeTabItem);
            reorderedTabItem = activeTabItem;
          }

          // The layout runs immediately so the tab is brought into view at its final position.
          tabControl.Repaint(true);
          tabControl.BringTabIntoView(activeTabItem);
        }

        DetachPointer(releaseCapture);
      }

      // Cancel runs on every path, including when no tab was being dragged.
      Cancel();

      // TabDragReordered is raised only after the controller is detached and the items are
      // reordered.
      if (reorderedTabItem is not null)
        tabControl.RaiseTabDragReordered(reorderedTabItem);
    }

    /// <summary>
    /// Gets the tab that is being dragged, if a drag is in progress.
    /// </summary>
    public AdvancedTabItem? ActiveDraggedTab
    {
      get
      {
        if (!isDragging)
          return null;

        return draggedTabItem;
      }
    }

    public double GetDragOffset() => dragOffset;

    public bool IsDragInProgress() => isDragging;

    public static TabDragController? StartDrag(AdvancedTabItem tabItem, PointerPressedEventArgs e)
    {
      var tabControl = tabItem.GetOwnerTabControl();
      if (tabControl is null)
        return null;

      // Any drag already in progress on this control is cancelled first, so at most one controller
      // exists per tab control.
      tabControl._dragController?.Cancel();

      var tabPanel = tabControl.TabPanel;
      if (tabPanel is null)
        return null;

      var controller = new TabDragController(tabControl, tabPanel, tabItem);
      // The visual root serves as the coordinate origin, falling back to the panel when the panel
      // has no visual root.
      controller.positionRoot = tabPanel.GetVisualRoot() as Visual ?? tabPanel;
      controller.startPoint = e.GetPosition(controller.positionRoot);
      // The pointer's offset within the grabbed tab keeps the tab from jumping to the pointer when
      // the drag starts.
      controller.pointerOffset = e.GetPosition(tabItem);
      controller.AttachPointer(e);

      tabControl._dragController = controller;
      return null;
    }
  }

  /// <summary>
  /// Provides template settings that can be used to change the tab control appearance.
  /// </summary>
  public class AdvancedTabControlTemplateSettings : AvaloniaObject
  {
    internal static readonly StyledProperty<bool> RequiresFarTabSquareCornerProperty = AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, bool>(nameof(RequiresFarTabSquareCorner), false);

    internal static readonly StyledProperty<bool> RequiresNearTabSquareCornerProperty = AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, bool>(nameof(RequiresNearTabSquareCorner), false);

    /// <summary>
    /// The RotatedBorderThickness <see cref="StyledProperty{TValue}"/>.
    /// </summary>
    public static readonly StyledProperty<Thickness> RotatedBorderThicknessProperty = AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, Thickness>(nameof(RotatedBorderThickness), default);

    /// <summary>
    /// The RotatedCornerRadius <see cref="StyledProperty{TValue}"/>.
    /// </summary>
    public static readonly StyledProperty<CornerRadius> RotatedCornerRadiusProperty = AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, CornerRadius>(
        nameof(RotatedCornerRadius),
        default,
        coerce: GetDefaultTabControlRotatedCornerRadius);

    /// <summary>
    /// The RotatedHighlightThickness <see cref="StyledProperty{TValue}"/>.
    /// </summary>
    public static readonly StyledProperty<Thickness> RotatedHighlightThicknessProperty = AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, Thickness>(nameof(RotatedHighlightThickness), default);

    /// <summary>
    /// The RotatedPadding <see cref="StyledProperty{TValue}"/>.
    /// </summary>
    public static readonly StyledProperty<Thickness> RotatedPaddingProperty = AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, Thickness>(nameof(RotatedPadding), default);

    private readonly AdvancedTabControl tabControl;

    static AdvancedTabControlTemplateSettings()
    {
      // The rotated corner radius depends on both square-corner flags and the highlight thickness,
      // so a change to any of them re-coerces it.
      RequiresFarTabSquareCornerProperty.Changed.AddClassHandler<AdvancedTabControlTemplateSettings>((x, e) =>
      {
        x.CoerceValue(RotatedCornerRadiusProperty);
      });

      RequiresNearTabSquareCornerProperty.Changed.AddClassHandler<AdvancedTabControlTemplateSettings>((x, e) =>
      {
        x.CoerceValue(RotatedCornerRadiusProperty);
      });

      RotatedHighlightThicknessProperty.Changed.AddClassHandler<AdvancedTabControlTemplateSettings>((x, e) =>
      {
        x.CoerceValue(RotatedCornerRadiusProperty);
      });
    }

    internal AdvancedTabControlTemplateSettings(AdvancedTabControl tabControl)
    {
      this.tabControl = tabControl;
    }

    /// <summary>
    /// Square-corner flags zero corners by placement: Top near TopLeft and far TopRight; Left near
    /// TopLeft and far BottomLeft; Right near TopRight and far BottomRight; Bottom near BottomLeft
    /// and far BottomRight.
    /// </summary>
    private static CornerRadius GetDefaultTabControlRotatedCornerRadius(AvaloniaObject obj, CornerRadius value)
    {
      if (obj is not AdvancedTabControlTemplateSettings s)
        return value;

      // Zero-out appropriate radii based on flags
      switch (s.Owner.TabStripPlacement)
      {
        case Dock.Left:
          if (s.RequiresNearTabSquareCorner)
            value = new CornerRadius(0, value.TopRight, value.BottomRight, value.BottomLeft);
          if (s.RequiresFarTabSquareCorner)
            value = new CornerRadius(value.TopLeft, value.TopRight, value.BottomRight, 0);
          break;
        case Dock.Top:
          if (s.RequiresNearTabSquareCorner)
            value = new CornerRadius(0, value.TopRight, value.BottomRight, value.BottomLeft);
          if (s.RequiresFarTabSquareCorner)
            value = new CornerRadius(value.TopLeft, 0, value.BottomRight, value.BottomLeft);
          break;
        case Dock.Right:
          if (s.RequiresNearTabSquareCorner)
            value = new CornerRadius(value.TopLeft, 0, value.BottomRight, value.BottomLeft);
          if (s.RequiresFarTabSquareCorner)
            value = new CornerRadius(value.TopLeft, value.TopRight, 0, value.BottomLeft);
          break;
        case Dock.Bottom:
        default:
          if (s.RequiresNearTabSquareCorner)
            value = new CornerRadius(value.TopLeft, value.TopRight, value.BottomRight, 0);
          if (s.RequiresFarTabSquareCorner)
            value = new CornerRadius(value.TopLeft, value.TopRight, 0, value.BottomLeft);
          break;
      }

      // Zero-out appropriate radii if a border is present
      var highlightThickness = s.RotatedHighlightThickness;
      // A highlight on a side zeroes both corners on that side. For example, a radius of (4,4,4,4)
      // with a top highlight of 2 becomes (0,0,4,4).
      if (highlightThickness.Left > 0)
        value = new CornerRadius(0, value.TopRight, value.BottomRight, 0);
      if (highlightThickness.Top > 0)
        value = new CornerRadius(0, 0, value.BottomRight, value.BottomLeft);
      if (highlightThickness.Right > 0)
        value = new CornerRadius(value.TopLeft, 0, 0, value.BottomLeft);
      if (highlightThickness.Bottom > 0)
        value = new CornerRadius(value.TopLeft, value.TopRight, 0, 0);

      return value;
    }

    /// <summary>
    /// Gets or sets whether the tab should require a square corner when located further from the tab control.
    /// </summary>
    internal bool RequiresFarTabSquareCorner
    {
      get => GetValue(RequiresFarTabSquareCornerProperty);
      set => SetValue(RequiresFarTabSquareCornerProperty, value);
    }

    /// <summary>
    /// Gets or sets whether the tab should require a square corner when located near the tab control.
    /// </summary>
    internal bool RequiresNearTabSquareCorner
    {
      get => GetValue(RequiresNearTabSquareCornerProperty);
      set => SetValue(RequiresNearTabSquareCornerProperty, value);
    }

    private AdvancedTabControl Owner => tabControl;

    /// <summary>
    /// Gets the rotated border thickness.
    /// </summary>
    public Thickness RotatedBorderThickness
    {
      get => GetValue(RotatedBorderThicknessProperty);
      set => SetValue(RotatedBorderThicknessProperty, value);
    }

    /// <summary>
    /// Gets the rotated corner radius.
    /// </summary>
    public CornerRadius RotatedCornerRadius
    {
      get => GetValue(RotatedCornerRadiusProperty);
      set => SetValue(RotatedCornerRadiusProperty, value);
    }

    /// <summary>
    /// Gets the rotated highlight thickness.
    /// </summary>
    public Thickness RotatedHighlightThickness
    {
      get => GetValue(RotatedHighlightThicknessProperty);
      set => SetValue(RotatedHighlightThicknessProperty, value);
    }

    /// <summary>
    /// Gets the rotated padding.
    /// </summary>
    public Thickness RotatedPadding
    {
      get => GetValue(RotatedPaddingProperty);
      set => SetValue(RotatedPaddingProperty, value);
    }
  }
}
