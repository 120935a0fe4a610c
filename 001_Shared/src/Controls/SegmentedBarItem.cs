using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a single item in a <see cref="SegmentedBar"/> container.
/// </summary>
[PseudoClasses(PC_Selected)]
public class SegmentedBarItem : ContentControl, ISelectable {
  private const string PC_Selected = ":selected";

  private Point? _pressedPoint;

  /// <summary>
  /// Identifies the <see cref="IsSelected"/> styled property.
  /// </summary>
  public static readonly StyledProperty<bool> IsSelectedProperty = SelectingItemsControl.IsSelectedProperty.AddOwner<SegmentedBarItem>();

  /// <summary>
  /// Static constructor to register event handlers.
  /// </summary>
  static SegmentedBarItem() {
    // The pseudo-class follows IsSelected on every change.
    IsSelectedProperty.Changed.AddClassHandler<SegmentedBarItem>((x, e) => x.UpdatePseudoClasses());
    // Focusable by default so that keyboard navigation can reach items.
    FocusableProperty.OverrideDefaultValue<SegmentedBarItem>(true);
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="SegmentedBarItem"/> class.
  /// </summary>
  public SegmentedBarItem() {
    UpdatePseudoClasses();
  }

  /// <summary>
  /// Gets or sets whether the item is selected.
  /// </summary>
  public bool IsSelected {
    get { return GetValue(IsSelectedProperty); }
    set { SetValue(IsSelectedProperty, value); }
  }

  /// <summary>
  /// Updates the pseudo-classes to reflect the current state.
  /// </summary>
  private void UpdatePseudoClasses() {
    PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, PC_Selected, IsSelected);
  }

  /// <summary>
  /// Returns a platform-specific <see cref="global::Avalonia.Automation.Peers.AutomationPeer"/> implementation that works with an assistive technology to access the getters and setters in a UI-element-agnostic way.
  /// </summary>
  /// <returns>A platform-specific <see cref="global::Avalonia.Automation.Peers.AutomationPeer"/> implementation if automation functionality is available; otherwise, <c>null</c>.</returns>
  protected override global::Avalonia.Automation.Peers.AutomationPeer OnCreateAutomationPeer() {
    return new Automation.Peers.SegmentedBarItemAutomationPeer(this);
  }

  /// <summary>
  /// Invoked when an unhandled <see cref="global::Avalonia.Input.InputElement.PointerPressed"/> routed event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
  /// </summary>
  /// <param name="e">The <see cref="global::Avalonia.Input.PointerPressedEventArgs"/> that contains the event data.</param>
  protected override void OnPointerPressed(global::Avalonia.Input.PointerPressedEventArgs e) {
    base.OnPointerPressed(e);

    // Cleared on every press so that a point from an earlier press never confirms a later release.
    _pressedPoint = null;

    if (!e.Handled) {
      // Get source segmented bar
      var segmentedBar = ItemsControl.ItemsControlFromItemContainer(this) as SegmentedBar;
      if (segmentedBar != null) {
        var point = e.GetCurrentPoint(this);
        var updateKind = point.Properties.PointerUpdateKind;

        if (updateKind == PointerUpdateKind.LeftButtonPressed || updateKind == PointerUpdateKind.RightButtonPressed) {
          // A mouse selects on press. Touch and pen select only on release, inside the tap area,
          // so a drag does not select.
          if (point.Pointer.Type == PointerType.Mouse) {
            // Mouse presses select the item right away
            e.Handled = segmentedBar.UpdateSelectionFromPointerEvent(this, e);
          }
          else {
            // Otherwise save the pressed point and wait for confirmation
            _pressedPoint = point.Position;
          }
        }
      }
    }
  }

  /// <summary>
  /// Invoked when an unhandled <see cref="global::Avalonia.Input.InputElement.PointerReleased"/> attached routed event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
  /// </summary>
  /// <param name="e">The <see cref="global::Avalonia.Input.PointerReleasedEventArgs"/> that contains the event data.</param>
  protected override void OnPointerReleased(global::Avalonia.Input.PointerReleasedEventArgs e) {
    base.OnPointerReleased(e);

    // Cache pressed point
    var pressedPoint = _pressedPoint;
    _pressedPoint = null;

    // Only presses that began with the left or right button may select.
    var isSelectionButton = e.InitialPressMouseButton == MouseButton.Left || e.InitialPressMouseButton == MouseButton.Right;
    if (!e.Handled && pressedPoint != null && isSelectionButton) {
      var point = e.GetCurrentPoint(this);

      // Compute rectangle of point down
      var topLevel = TopLevel.GetTopLevel(e.Source as Visual);
      // Falls back to 4 by 4 when there is no top level or platform setting.
      var tapSize = topLevel?.PlatformSettings?.GetTapSize(point.Pointer.Type) ?? new Size(4, 4);

      // Create rectangle for pointer pressed point
      var rect = new Rect(pressedPoint.Value, new Size());
      // Inflated on every side. A press at (10,10) with a 4 by 4 tap size accepts releases
      // strictly inside (6,6) to (14,14).
      var tapRect = rect.Inflate(new Thickness(tapSize.Width, tapSize.Height));

      // Get bounds
      rect = Bounds;
      // Moved to the origin because the release point is in local coordinates.
      rect = new Rect(rect.Size);

      // The release must fall inside the item and within the tap area of the press.
      if (rect.ContainsExclusive(point.Position) && tapRect.ContainsExclusive(point.Position)) {
        var segmentedBar = ItemsControl.ItemsControlFromItemContainer(this) as SegmentedBar;
        if (segmentedBar != null && segmentedBar.UpdateSelectionFromPointerEvent(this, e)) {
          // Forward non-mouse releases to the segmented bar
          if (e.Pointer.Type != PointerType.Mouse)
            segmentedBar.RaiseEvent(e);

          // Handle
          e.Handled = true;
        }
      }
    }
  }

  /// <summary>
  /// Raised when the size changes.
  /// </summary>
  /// <param name="e">The event.</param>
  protected override void OnSizeChanged(SizeChangedEventArgs e) {
    base.OnSizeChanged(e);

    // Does nothing while the item is not under a SegmentedBar in the visual tree.
    var segmentedBar = this.FindAncestorOfType<SegmentedBar>();
    if (segmentedBar == null)
      return;

    segmentedBar.NotifySegmentedBarItemSizeChanged();
  }

  /// <summary>
  /// Returns a string representation of the item.
  /// </summary>
  /// <returns>
  /// A string that represents the current item.
  /// </returns>
  public override string ToString() {
    return GetType().FullName ?? "";
  }
}
