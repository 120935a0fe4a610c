using System;

using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Diagnostics;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Primitives.PopupPositioning;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Provides bar-related screen tip services.
/// </summary>
public class ScreenTipService
{
    /// <summary>
    /// The top level that currently holds the KeyDown handler. It is kept so the handler can be
    /// removed when the tip moves to another top level.
    /// </summary>
    private TopLevel? topLevel;

    /// <summary>
    /// Each thread gets its own service, current screen tip and provider. A ThreadStatic field is
    /// not initialized per thread, so Current creates the instance lazily.
    /// </summary>
    [ThreadStatic]
    private static ScreenTipService? current;

    private ScreenTipProvider? screenTipProvider;

    /// <summary>
    /// Identifies the <c>ScreenTipFooter</c> attached property.
    /// </summary>
    public static readonly AttachedProperty<object?> ScreenTipFooterProperty =
        AvaloniaProperty.RegisterAttached<Visual, object?>(
            "ScreenTipFooter",
            typeof(ScreenTipService));

    /// <summary>
    /// Identifies the <c>ScreenTipHeader</c> attached property.
    /// </summary>
    public static readonly AttachedProperty<object?> ScreenTipHeaderProperty =
        AvaloniaProperty.RegisterAttached<Visual, object?>(
            "ScreenTipHeader",
            typeof(ScreenTipService));

    /// <summary>
    /// Occurs while a screen tip is opening.
    /// </summary>
    public event EventHandler<CancelRoutedEventArgs>? ScreenTipOpening;

    /// <summary>
    /// Configures the specified control type to use screen tip properties and settings.
    /// </summary>
    internal static void ConfigureScreenTipProperties<T>()
        where T : Control
    {
        // Menu items wait 2000 ms before showing a tip and other controls wait 900 ms; the
        // between-show delay is 1000 ms for both. Tips also show on disabled controls.
        var isMenuItem = typeof(MenuItem).IsAssignableFrom(typeof(T));
        ToolTip.BetweenShowDelayProperty.OverrideMetadata<T>(new StyledPropertyMetadata<int>(1000));
        ToolTip.ShowDelayProperty.OverrideMetadata<T>(new StyledPropertyMetadata<int>(isMenuItem ? 2000 : 900));
        ToolTip.ShowOnDisabledProperty.OverrideMetadata<T>(new StyledPropertyMetadata<bool>(true));
        // Every Tip value set on T passes through CoerceToolTipPropertyValue. That call can wrap
        // the value in a ScreenTip or coerce it to null.
        ToolTip.TipProperty.OverrideMetadata<T>(new StyledPropertyMetadata<object?>(default, BindingMode.Default, CoerceToolTipPropertyValue));
        // PlaceScreenTip is only consulted with Custom placement, so these two defaults must stay
        // together.
        ToolTip.CustomPopupPlacementCallbackProperty.OverrideDefaultValue<T>(PlaceScreenTip);
        ToolTip.PlacementProperty.OverrideDefaultValue<T>(PlacementMode.Custom);

        // Values read during coercion can change once the template is applied, so coercion runs
        // again at that point.
        TemplatedControl.TemplateAppliedEvent.AddClassHandler<T>((s, _) => RequestCoerceToolTipPropertyValue(s));
    }

    /// <summary>
    /// Coerces the <see cref="ToolTip.TipProperty"/> property.
    /// </summary>
    internal static object? CoerceToolTipPropertyValue(AvaloniaObject obj, object? value)
    {
        // Convert the content to a new screen tip instance unless it already is a tool tip
        if (value is not ToolTip)
        {
            // Existing ToolTip instances are kept as they are. Any other value, including null,
            // goes to the provider; if the provider returns null, the original value is kept.
            if (Current.ScreenTipProvider.CreateScreenTipUsingContent(obj, value) is { } screenTip)
                value = screenTip;
        }

        // Check if the control supports screen tips
        if (Current.ScreenTipProvider.IsToolTipEnabled(obj, value))
            return value;

        // Only the effective value becomes null. The value that was set stays as the base value
        // and is evaluated again on the next coercion.
        return null;
    }

    /// <summary>
    /// Returns the host control for the screen tip from the specified target.
    /// </summary>
    private static Visual? GetAnchoringControl(Visual target)
    {
        // Quick access toolbar items keep only the target's own anchor rectangle.
        if (BarControlService.GetIsInRibbonQuickAccessToolBar(target))
            return null;

        // Inside a root bar control the whole bar becomes the anchor. Ribbon controls that are not
        // within a RibbonTabItem get no extended anchor.
        var visualOwner = BarsHelper.GetRootBarControlVisualAncestor(target);
        if (visualOwner != null)
        {
            // Controls in a ribbon are only anchored when they are within a tab
            if (visualOwner is Ribbon && target.FindAncestorOfType<RibbonTabItem>() == null)
                return null;

            return visualOwner as Visual;
        }

        // Gallery items and controls outside any root bar control get no extended anchor.
        // Otherwise the nearest ShadowChrome ancestor is used, which may be null.
        if (target is BarGalleryItem || BarControlService.GetRootBarControl(target) == null)
            return null;

        return target.FindAncestorOfType<ShadowChrome>();
    }

    /// <summary>
    /// Occurs when the value of the <see cref="ScreenTipHeaderProperty"/> or <see cref="ScreenTipFooterProperty"/> attached property is modified on an object derived from <see cref="Visual"/>.
    /// </summary>
    private static void OnScreenTipPropertyValueChanged(AvaloniaObject d, AvaloniaPropertyChangedEventArgs e)
        => RequestCoerceToolTipPropertyValue(d);

    /// <summary>
    /// Occurs when a tool tip is opening.
    /// </summary>
    private void OnToolTipOpening(CancelRoutedEventArgs e)
    {
        // Check if the object is a screen tip
        if (e.Source is not Control control || ToolTip.GetTip(control) is not ScreenTip)
            return;

        // Raise the ScreenTipOpening event for the service
        ScreenTipOpening?.Invoke(control, e);
    }

    /// <summary>
    /// Occurs when a key is pressed.
    /// </summary>
    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        // Any key press while a screen tip is current hides its popup host. Tunnel routing
        // delivers the key here before the focused element sees it.
        if (CurrentScreenTip is IPopupHostProvider { PopupHost: { } popupHost })
            popupHost.Hide();
    }

    /// <summary>
    /// Registers the <see cref="TopLevel"/> to enable receiving key events from any element in the tree.
    /// </summary>
    private void RegisterInputEventsHandler(TopLevel? newTopLevel)
    {
        // The old top level is unregistered before the new one is registered, so at most one
        // registration exists. Passing null only unregisters.
        if (topLevel == newTopLevel)
            return;

        if (topLevel != null)
            topLevel.RemoveHandler(InputElement.KeyDownEvent, OnKeyDown);

        topLevel = newTopLevel;

        if (topLevel != null)
            topLevel.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
    }

    /// <summary>
    /// Requests that the <see cref="ToolTip.TipProperty"/> property value be coerced.
    /// </summary>
    internal static void RequestCoerceToolTipPropertyValue(AvaloniaObject obj)
        => obj.CoerceValue(ToolTip.TipProperty);

    /// <summary>
    /// Gets or sets the provider used to create screen tips.
    /// </summary>
    internal ScreenTipProvider ScreenTipProvider
    {
        // Setting null makes the next read create a new default provider.
        get => screenTipProvider ??= new ScreenTipProvider();
        set => screenTipProvider = value;
    }

    /// <summary>
    /// Updates the screen tip that is currently displayed.
    /// </summary>
    internal void UpdateCurrentScreenTip(ScreenTip? screenTip = null, Control? targetControl = null)
    {
        // A null target gives a null top level, which unregisters the key handler.
        RegisterInputEventsHandler(TopLevel.GetTopLevel(targetControl));
        CurrentScreenTip = screenTip;
    }

    /// <summary>
    /// Gets the current service instance.
    /// </summary>
    public static ScreenTipService Current
        => current ??= new ScreenTipService();

    /// <summary>
    /// Gets the screen tip that is currently displayed.
    /// </summary>
    public ScreenTip? CurrentScreenTip { get; private set; }

    /// <summary>
    /// Performs the tool tip placement logic.
    /// </summary>
    public static void PlaceScreenTip(CustomPopupPlacement placement)
    {
        // Used to detect if open for menu item and how so to move the screen tip.
        var menuItemOwner = placement.Target as MenuItem;

        // Gap in unscaled units between target and tip; it is scaled by the layout settings before
        // use.
        const double gap = 0.5;

        if (menuItemOwner != null)
        {
            // A menu item with a submenu gets its tip at its left, growing down-left; other menu
            // items get it at the right. FlipX swaps the side at a screen edge, and the sign of
            // the gap follows the side.
            placement.Anchor = menuItemOwner.HasSubMenu ? PopupAnchor.TopLeft : PopupAnchor.TopRight;
            placement.Gravity = menuItemOwner.HasSubMenu ? PopupGravity.BottomLeft : PopupGravity.BottomRight;
            placement.ConstraintAdjustment = PopupPositionerConstraintAdjustment.FlipX;
            placement.Offset = new Point((menuItemOwner.HasSubMenu ? -1 : 1) * LayoutSettings.Instance.ScaleDouble(gap), 0);
            return;
        }

        // Default placement is below the target's bottom-left, growing right and down, and
        // flipping above when there is no room below.
        placement.Anchor = PopupAnchor.BottomLeft;
        placement.ConstraintAdjustment = PopupPositionerConstraintAdjustment.FlipY;
        placement.Gravity = PopupGravity.BottomRight;

        // If any step yields null (no anchoring control, no top level or no transform), the
        // target's own rectangle stays the anchor.
        if (GetAnchoringControl(placement.Target) is { } anchoringControl
            && TopLevel.GetTopLevel(anchoringControl) is { } anchoringTopLevel
            && anchoringControl.TransformToVisual(anchoringTopLevel) is { } anchorTransform)
        {
            // Calculate the full anchor size (anchoring control + tool tip)
            var anchorRect = new Rect(anchoringControl.Bounds.Size).TransformToAABB(anchorTransform);
            // Example: a button spanning y 10..30 inside a bar spanning y 0..40 gives a union of
            // 0..40, so the tip drops below the whole bar rather than the button.
            var fullAnchorRect = placement.AnchorRectangle.Union(anchorRect);

            // Vertical bars take the union's horizontal extent and place the tip to the right,
            // flipping left. Horizontal bars take its vertical extent, so the tip sits below the
            // bar.
            if (anchoringControl is IOrientedElement { Orientation: Orientation.Vertical })
            {
                placement.AnchorRectangle = new Rect(
                    fullAnchorRect.X,
                    placement.AnchorRectangle.Y,
                    fullAnchorRect.Width,
                    placement.AnchorRectangle.Height);
                placement.Anchor = PopupAnchor.TopRight;
                placement.ConstraintAdjustment = PopupPositionerConstraintAdjustment.FlipX;
            }
            else
            {
                placement.AnchorRectangle = new Rect(
                    placement.AnchorRectangle.X,
                    fullAnchorRect.Y,
                    placement.AnchorRectangle.Width,
                    fullAnchorRect.Height);
            }
        }

        // Calculate shadow thickness to adjust placements
        var shadowThickness = ShadowChrome.GetShadowThickness(270.0, 4);
        // The tip is shifted left by the shadow's left thickness and down by the scaled gap.
        placement.Offset = new Point(-shadowThickness.Left, LayoutSettings.Instance.ScaleDouble(gap));
    }

    /// <summary>
    /// Gets the value of the <see cref="ScreenTipFooterProperty"/> attached property for an <see cref="AvaloniaObject"/>.
    /// </summary>
    public static object? GetScreenTipFooter(AvaloniaObject obj)
        => obj.GetValue(ScreenTipFooterProperty);

    /// <summary>
    /// Sets the value of the <see cref="ScreenTipFooterProperty"/> attached property to an <see cref="AvaloniaObject"/>.
    /// </summary>
    public static void SetScreenTipFooter(AvaloniaObject obj, object? value)
        => obj.SetValue(ScreenTipFooterProperty, value);

    /// <summary>
    /// Gets the value of the <see cref="ScreenTipHeaderProperty"/> attached property for an <see cref="AvaloniaObject"/>.
    /// </summary>
    public static object? GetScreenTipHeader(AvaloniaObject obj)
        => obj.GetValue(ScreenTipHeaderProperty);

    /// <summary>
    /// Sets the value of the <see cref="ScreenTipHeaderProperty"/> attached property to an <see cref="AvaloniaObject"/>.
    /// </summary>
    public static void SetScreenTipHeader(AvaloniaObject obj, object? value)
        => obj.SetValue(ScreenTipHeaderProperty, value);

    /// <summary>
    /// Initializes static members of the <c>ScreenTipService</c> class.
    /// </summary>
    static ScreenTipService()
    {
        // Changing a header or footer runs Tip coercion again, so the generated screen tip picks
        // up the new value.
        ScreenTipHeaderProperty.Changed.AddClassHandler<Visual>(OnScreenTipPropertyValueChanged);
        ScreenTipFooterProperty.Changed.AddClassHandler<Visual>(OnScreenTipPropertyValueChanged);

        // This handler covers every Control and forwards to the current thread's service, which
        // raises ScreenTipOpening only when the tip is a ScreenTip.
        ToolTip.ToolTipOpeningEvent.AddClassHandler<Control>((sender, e) => Current.OnToolTipOpening(e));
    }
}
