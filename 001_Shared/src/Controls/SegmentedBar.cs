/*
 * Implements a single-selection bar of SegmentedBarItem containers with a separate indicator
 * control that is moved and resized onto the selected item. Every event that can shift the
 * selected item feeds PopulateAnimations: selection changes, load, scrolling of the overflow
 * presenter, item size changes, orientation changes and container theme changes. That method reads
 * the selected container's offset and size relative to the items presenter and hands start and end
 * setters to an AnimationRunner. Only a user-visible selection change animates; layout-driven
 * updates snap the indicator with the instant duration. Keyboard input moves the selection with
 * arrow keys and selects the source item on Space or Enter.
 */
using System;
using System.Runtime.Versioning;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Mixins;
using Avalonia.Controls.Platform;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.LogicalTree;
using Avalonia.Interactivity;
using Avalonia.Controls.Metadata;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Utilities;
using Avalonia.VisualTree;
using Avalonia.Threading;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Animation;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Themes;

#nullable enable

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// The overflow part is tracked so its scrolling repositions the indicator, and the selection part
/// is the indicator itself. If either the selection part or the items presenter is absent,
/// PopulateAnimations returns without doing anything.
/// </summary>
[PseudoClasses(new string[] { ":horizontal", ":vertical" })]
[TemplatePart(Name = "PART_ItemsPresenter", Type = typeof (ItemsPresenter))]
[TemplatePart(Name = "PART_OverflowPresenter", Type = typeof (ScrollableOverflowPresenter))]
[TemplatePart(Name = "PART_SelectionPresenter", Type = typeof (ContentPresenter))]
public class SegmentedBar : SelectingItemsControl, IOrientedElement
{
  // AddOwner reuses the ThemeProperties registration, so this is the same property identity as the
  // theme-level one rather than a new property.
  public static readonly StyledProperty<bool> IsAnimationEnabledProperty = ThemeProperties.IsAnimationEnabledProperty.AddOwner<SegmentedBar>();

  public static readonly StyledProperty<global::Avalonia.Layout.Orientation> OrientationProperty;

  public static readonly StyledProperty<global::Avalonia.Styling.ControlTheme?> ScrollButtonThemeProperty;

  public static readonly StyledProperty<IDataTemplate?> SelectionTemplateProperty;

  public static readonly StyledProperty<double> SpacingProperty;

  // Only one runner exists per bar, and every indicator move, animated or instant, goes through
  // it.
  private readonly AnimationRunner animationRunner = new AnimationRunner();

  // Set while a deferred indicator update from an item size change is queued, so a burst of size
  // changes schedules only one update.
  private bool isSizeChangeUpdatePending;

  // Set only inside SetSelectionWithoutTransition, so OnSelectionChanged snaps the indicator
  // instead of animating it.
  private bool isSelectingWithoutTransition;

  private ScrollableOverflowPresenter? overflowPresenter;

  private Control? selectionPresenter;

  static SegmentedBar()
  {
    OrientationProperty = AvaloniaProperty.Register<SegmentedBar, global::Avalonia.Layout.Orientation>("Orientation", global::Avalonia.Layout.Orientation.Horizontal, false, BindingMode.OneWay, (Func<global::Avalonia.Layout.Orientation, bool>?) null, (Func<AvaloniaObject, global::Avalonia.Layout.Orientation, global::Avalonia.Layout.Orientation>?) null, false);
    ScrollButtonThemeProperty = AvaloniaProperty.Register<SegmentedBar, global::Avalonia.Styling.ControlTheme?>("ScrollButtonTheme", (global::Avalonia.Styling.ControlTheme?) null, false, BindingMode.OneWay, (Func<global::Avalonia.Styling.ControlTheme?, bool>?) null, (Func<AvaloniaObject, global::Avalonia.Styling.ControlTheme?, global::Avalonia.Styling.ControlTheme?>?) null, false);
    SelectionTemplateProperty = AvaloniaProperty.Register<SegmentedBar, IDataTemplate?>("SelectionTemplate", (IDataTemplate?) null, false, BindingMode.OneWay, (Func<IDataTemplate?, bool>?) null, (Func<AvaloniaObject, IDataTemplate?, IDataTemplate?>?) null, false);
    SpacingProperty = AvaloniaProperty.Register<SegmentedBar, double>("Spacing", 0.0, false, BindingMode.OneWay, (Func<double, bool>?) null, (Func<AvaloniaObject, double, double>?) null, false);
    // AlwaysSelected keeps one item selected whenever items exist, so the indicator normally has a
    // target.
    SelectingItemsControl.SelectionModeProperty.OverrideDefaultValue(typeof (SegmentedBar), SelectionMode.AlwaysSelected);
    // With Once, Tab enters and leaves the bar as a single stop, and arrow keys move within it
    // through OnKeyDown.
    KeyboardNavigation.TabNavigationProperty.OverrideDefaultValue(typeof (SegmentedBar), KeyboardNavigationMode.Once);
    ItemsControl.ItemContainerThemeProperty.Changed.AddClassHandler<SegmentedBar>((Action<SegmentedBar, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.OnItemContainerThemePropertyChanged(e)));
    SegmentedBar.OrientationProperty.Changed.AddClassHandler<SegmentedBar>((Action<SegmentedBar, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.OnOrientationPropertyChanged(e)));
  }

  public SegmentedBar()
  {
    AssemblyInfo.Instance.ValidateLicense((object) this);
    // The bar listens to its own selection changes, which is how the indicator follows both user
    // and programmatic selection.
    this.SelectionChanged += new EventHandler<SelectionChangedEventArgs>(this.OnSelectionChanged);
    this.UpdatePseudoClasses();
  }

  private void PopulateAnimations(bool useAnimation)
  {
    // Called before the template is applied, or without an items presenter, there is nothing to
    // position.
    if (this.selectionPresenter == null || base.Presenter == null)
      return;
    object? selectedItem = base.SelectedItem;
    // The indicator is hidden when nothing is selected, when the selected item's container is not
    // a SegmentedBarItem, or when that container is not a logical descendant of this bar.
    if (selectedItem == null || !(base.ContainerFromItem(selectedItem) is SegmentedBarItem container) || !this.IsLogicalAncestorOf((ILogical) container))
    {
      this.selectionPresenter.Opacity = 0.0;
    }
    else
    {
      double offsetX = 0.0;
      double offsetY = 0.0;
      // The target position is the container's top-left corner expressed in the items presenter's
      // coordinates. If no transform exists, the target stays at 0,0.
      Matrix? transform = container.TransformToVisual(base.Presenter);
      if (transform.HasValue)
      {
        Matrix matrix = transform.GetValueOrDefault();
        // Transforming the origin yields the translation part of the matrix. For example, an item
        // laid out 120 pixels along gives offsetX 120.
        offsetX += matrix.Transform(new Point()).X;
        offsetY += matrix.Transform(new Point()).Y;
      }
      this.selectionPresenter.Opacity = 1.0;
      // The start position is read from the indicator's current render transform, where M31 and
      // M32 hold the translation. With no transform set, the animation starts from 0,0.
      ITransform? renderTransform = this.selectionPresenter.RenderTransform;
      // The indicator is animated from its current translation and size to the container's offset
      // and Bounds size. Without animation the instant duration is used with no easing.
      this.animationRunner.RunAsync(this.selectionPresenter, new Setter[4]
      {
        new Setter((AvaloniaProperty) TranslateTransform.XProperty, (object) (renderTransform == null ? 0.0 : renderTransform.Value.M31)),
        new Setter((AvaloniaProperty) TranslateTransform.YProperty, (object) (renderTransform == null ? 0.0 : renderTransform.Value.M32)),
        new Setter((AvaloniaProperty) Layoutable.HeightProperty, (object) this.selectionPresenter.Height),
        new Setter((AvaloniaProperty) Layoutable.WidthProperty, (object) this.selectionPresenter.Width)
      }, new Setter[4]
      {
        new Setter((AvaloniaProperty) TranslateTransform.XProperty, (object) offsetX),
        new Setter((AvaloniaProperty) TranslateTransform.YProperty, (object) offsetY),
        new Setter((AvaloniaProperty) Layoutable.HeightProperty, (object) container.Bounds.Height),
        new Setter((AvaloniaProperty) Layoutable.WidthProperty, (object) container.Bounds.Width)
      }, new TimeSpan?(useAnimation ? AnimationSettings.Instance.StandardMoveDuration : AnimationSettings.Instance.InstantDuration), useAnimation ? AnimationSettings.Instance.StandardMoveEasing : null);
    }
  }

  internal void NotifySegmentedBarItemSizeChanged()
  {
    // A pending update will read the latest sizes when it runs, so further notifications can be
    // dropped.
    if (this.isSizeChangeUpdatePending)
      return;
    this.isSizeChangeUpdatePending = true;
    Dispatcher.UIThread.InvokeAsync((Action) (() =>
    {
      // The flag is cleared before repositioning, so a size change caused by this pass queues a
      // fresh update.
      this.isSizeChangeUpdatePending = false;
      this.PopulateAnimations(this.IsAnimationEnabled);
    }));
  }

  // Deferred to the dispatcher so the new container theme can take effect first; the indicator
  // then snaps without animation.
  private void OnItemContainerThemePropertyChanged(AvaloniaPropertyChangedEventArgs _) => Dispatcher.UIThread.InvokeAsync((Action) (() => this.PopulateAnimations(false)));

  private void OnOrientationPropertyChanged(AvaloniaPropertyChangedEventArgs _)
  {
    // Pseudo-classes switch immediately. Scrolling the selection into view and repositioning the
    // indicator wait for the dispatcher, after the orientation change has been processed.
    this.UpdatePseudoClasses();
    Dispatcher.UIThread.InvokeAsync((Action) (() =>
    {
      object? selectedItem = base.SelectedItem;
      // If the item is itself a control it is brought into view directly; otherwise its generated
      // container is, when one exists.
      if (selectedItem is Control control)
        control.BringIntoView();
      else if (selectedItem != null)
        base.ContainerFromItem(selectedItem)?.BringIntoView();
      this.PopulateAnimations(false);
    }));
  }

  // Scrolling moves items relative to the indicator's frame, so the indicator follows instantly
  // rather than animating.
  private void OnScrollOffsetChanged(object? sender, RoutedEventArgs e) => this.PopulateAnimations(false);

  // Animation happens only when it is enabled and the selection did not come from
  // SetSelectionWithoutTransition.
  private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e) => this.PopulateAnimations(!this.isSelectingWithoutTransition && this.IsAnimationEnabled);

  private ScrollableOverflowPresenter? OverflowPresenter
  {
    get => this.overflowPresenter;
    set
    {
      // The equality check prevents subscribing twice to the same presenter; the old presenter is
      // always unsubscribed before the field changes.
      if (this.overflowPresenter == value)
        return;
      if (this.overflowPresenter != null)
        this.overflowPresenter.ScrollOffsetChanged -= new EventHandler<RoutedEventArgs>(this.OnScrollOffsetChanged);
      this.overflowPresenter = value;
      if (value == null)
        return;
      value.ScrollOffsetChanged += new EventHandler<RoutedEventArgs>(this.OnScrollOffsetChanged);
    }
  }

  private void SetSelectionWithoutTransition(int index)
  {
    // Only an in-range index that differs from the current one is set under the flag. The finally
    // block clears the flag even if setting the selection throws.
    if (base.SelectedIndex != index && 0 <= index && index < base.ItemCount)
    {
      try
      {
        this.isSelectingWithoutTransition = true;
        base.SelectedIndex = index;
      }
      finally
      {
        this.isSelectingWithoutTransition = false;
      }
    }
    // This second assignment runs unconditionally, so an index that failed the check is still
    // handed to the base SelectedIndex, outside the flagged section.
    base.SelectedIndex = index;
  }

  private Control? SelectionPresenter
  {
    get => this.selectionPresenter;
    set
    {
      if (this.selectionPresenter == value)
        return;
      this.selectionPresenter = value;
    }
  }

  private void UpdatePseudoClasses()
  {
    // Exactly one of the two orientation pseudo-classes is set for either orientation value.
    this.PseudoClasses.SetWorkaround(":vertical", this.Orientation == global::Avalonia.Layout.Orientation.Vertical);
    this.PseudoClasses.SetWorkaround(":horizontal", this.Orientation == global::Avalonia.Layout.Orientation.Horizontal);
  }

  /// <summary>Updates the selection for an event source.</summary>
  /// <param name="source">The source control.</param>
  /// <param name="e">The event args.</param>
  /// <returns>
  /// True if the selection was updated; otherwise, false.
  /// </returns>
  internal bool UpdateSelectionFromPointerEvent(Control source, PointerEventArgs e) => this.UpdateSelectionFromEventSource(source, true, false, false, e.GetCurrentPoint(source).Properties.IsRightButtonPressed, false);

  /// <summary>
  /// Creates the container that is used to display the item.
  /// </summary>
  /// <param name="item">The data item.</param>
  /// <param name="index">The item index.</param>
  /// <param name="recycleKey">The item recycle key.</param>
  /// <returns>The control.</returns>
  protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) => (Control) new SegmentedBarItem();

  /// <summary>
  /// Gets or sets a value indicating whether animation is enabled.
  /// </summary>
  public bool IsAnimationEnabled
  {
    get => this.GetValue<bool>(SegmentedBar.IsAnimationEnabledProperty);
    set => this.SetValue<bool>(SegmentedBar.IsAnimationEnabledProperty, value, BindingPriority.LocalValue);
  }

  /// <summary>
  /// Called when the <see cref="P:Avalonia.Controls.ItemsControl.Template" /> property changes.
  /// </summary>
  protected override void OnTemplateChanged(AvaloniaPropertyChangedEventArgs e)
  {
    // The index is captured before the base call and reapplied later on the dispatcher without
    // transition, so the indicator snaps to the restored selection in the new template.
    int selectedIndex = this.SelectedIndex;
    base.OnTemplateChanged(e);
    Dispatcher.UIThread.InvokeAsync((Action) (() => this.SetSelectionWithoutTransition(selectedIndex)));
  }

  /// <summary>
  /// Determines whether the specified item is (or is eligible to be) its own container.
  /// </summary>
  /// <param name="item">The item to check.</param>
  /// <returns>
  /// True if the item is (or is eligible to be) its own container; otherwise, false.
  /// </returns>
  protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) => this.NeedsContainer<SegmentedBarItem>(item, out recycleKey);

  /// <summary>Invoked when a control is loaded.</summary>
  /// <param name="e">The event args.</param>
  protected override void OnLoaded(RoutedEventArgs e)
  {
    base.OnLoaded(e);
    // The first positioning after load snaps the indicator, so it does not animate in from the
    // origin.
    this.PopulateAnimations(false);
  }

  /// <summary>
  /// This provides a handler for the TemplateApplied event when it originates from a directly
  /// registered instance of a control in visual tree. OnApplyTemplete will manually deliver these messages
  /// in a controlled order
  /// </summary>
  /// <param name="e">The Templated.TemplateAppliedEventArgs instance containing the event data.</param>
  protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
  {
    base.OnApplyTemplate(e);
    // Find yields null for a missing part, and both property setters accept null.
    this.OverflowPresenter = e.NameScope.Find<ScrollableOverflowPresenter>("PART_OverflowPresenter");
    this.SelectionPresenter = e.NameScope.Find<Control>("PART_SelectionPresenter");
  }

  /// <inheritdoc />
  protected override AutomationPeer OnCreateAutomationPeer() => (AutomationPeer) new SegmentedBarAutomationPeer(this);

  /// <summary>
  /// Called when then element receives a KeyDown event from the AvaloniaUI platform.
  /// </summary>
  /// <param name="e">The KeyEventArgs instance containing the event data.</param>
  protected override void OnKeyDown(KeyEventArgs e)
  {
    // If there is no platform hotkey configuration, no command modifier is considered pressed.
    PlatformHotkeyConfiguration? hotkeyConfiguration = global::Avalonia.Application.Current!.PlatformSettings?.HotkeyConfiguration;
    bool isCommandModifierPressed = hotkeyConfiguration != null && e.KeyModifiers.HasFlag(hotkeyConfiguration.CommandModifiers);
    if (!isCommandModifierPressed)
    {
      Key key = e.Key;
      // Only keys that map to a directional navigation direction, such as arrow keys, move the
      // selection. The direction follows the key, and wrapping at the ends follows WrapSelection.
      NavigationDirection? navigationDirection = key.ToNavigationDirection();
      if (navigationDirection.HasValue && navigationDirection.GetValueOrDefault().IsDirectional())
      {
        // Handled is combined with OR so a key already handled upstream stays handled. Returning
        // here skips the Space and Enter check below.
        e.Handled |= this.MoveSelection(navigationDirection.GetValueOrDefault(), this.WrapSelection, false);
        base.OnKeyDown(e);
        return;
      }
    }
    // Space and Enter select the item that raised the key event, typically the focused
    // SegmentedBarItem.
    if (e.Key == Key.Space || e.Key == Key.Enter)
      this.UpdateSelectionFromEventSource(e.Source, true, false, false, false, false);
    base.OnKeyDown(e);
  }

  /// <summary>Gets or sets the orientation of the control.</summary>
  public global::Avalonia.Layout.Orientation Orientation
  {
    get => this.GetValue<global::Avalonia.Layout.Orientation>(SegmentedBar.OrientationProperty);
    set => this.SetValue<global::Avalonia.Layout.Orientation>(SegmentedBar.OrientationProperty, value, BindingPriority.LocalValue);
  }

  /// <summary>Gets or sets the theme to apply to the scroll buttons.</summary>
  public global::Avalonia.Styling.ControlTheme? ScrollButtonTheme
  {
    get => this.GetValue<global::Avalonia.Styling.ControlTheme?>(SegmentedBar.ScrollButtonThemeProperty);
    set => this.SetValue<global::Avalonia.Styling.ControlTheme?>(SegmentedBar.ScrollButtonThemeProperty, value, BindingPriority.LocalValue);
  }

  /// <summary>
  /// Gets or sets the template for the indicator in the selected item.
  /// </summary>
  public IDataTemplate? SelectionTemplate
  {
    get => this.GetValue<IDataTemplate?>(SegmentedBar.SelectionTemplateProperty);
    set => this.SetValue<IDataTemplate?>(SegmentedBar.SelectionTemplateProperty, value, BindingPriority.LocalValue);
  }

  /// <summary>
  /// Gets or sets the spacing amount between the segmented bar items.
  /// </summary>
  public double Spacing
  {
    get => this.GetValue<double>(SegmentedBar.SpacingProperty);
    set => this.SetValue<double>(SegmentedBar.SpacingProperty, value, BindingPriority.LocalValue);
  }

  /// <summary>Returns a string representation of the object.</summary>
  /// <returns>A representation of the object.</returns>
  public override string ToString() => this.GetType().FullName ?? "";
}
