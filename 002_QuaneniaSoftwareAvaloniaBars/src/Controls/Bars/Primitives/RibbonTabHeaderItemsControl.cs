using Avalonia;

using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Animation;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using System;
using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
   /// <summary>
   /// Represents an <see cref="ItemsControl" /> for ribbon tab headers.
   /// </summary>
   [TemplatePart("PART_MinimizedPopup", typeof(Popup))]
   [TemplatePart("PART_TabSelectionElement", typeof(Control))]
   [TemplatePart("PART_OverflowPresenter", typeof(ScrollableOverflowPresenter))]
   [ToolboxItem(false)]
   public class RibbonTabHeaderItemsControl : ItemsControl
   {
      /// <summary>
      /// Backing field; assign it through OverflowPresenter so the scroll subscription moves with
      /// it.
      /// </summary>
      private ScrollableOverflowPresenter overflowPresenter;

      #pragma warning disable SA1401
      /// <summary>
      /// One runner is shared by every indicator move for this control.
      /// </summary>
      private readonly AnimationRunner runner = new AnimationRunner();
      #pragma warning restore SA1401

      #region IsTabContentVisible

      /// <summary>
      /// Identifies the <c>IsTabContentVisible</c> attached property.
      /// </summary>
      public static readonly AttachedProperty<bool> IsTabContentVisibleProperty = AvaloniaProperty.RegisterAttached<Visual, bool>(
         "IsTabContentVisible",
         typeof(RibbonTabHeaderItemsControl),
         true);

      /// <summary>
      /// Gets or sets whether the tab content is visible.
      /// </summary>
      public bool IsTabContentVisible
      {
         get => base.GetValue(IsTabContentVisibleProperty);
         set => base.SetValue(IsTabContentVisibleProperty, value);
      }

      /// <summary>
      /// Gets the value of the <c>IsTabContentVisible</c> attached property for a specified <see cref="AvaloniaObject" />.
      /// </summary>
      /// <param name="obj">The <see cref="AvaloniaObject" /> from which to read the property value.</param>
      /// <returns>The <c>IsTabContentVisible</c> property value.</returns>
      public static bool GetIsTabContentVisible(AvaloniaObject obj) => obj.GetValue(IsTabContentVisibleProperty);

      /// <summary>
      /// Sets the value of the <c>IsTabContentVisible</c> attached property for a specified <see cref="AvaloniaObject" />.
      /// </summary>
      /// <param name="obj">The <see cref="AvaloniaObject" /> to which to write the property value.</param>
      /// <param name="value">The property value to set.</param>
      public static void SetIsTabContentVisible(AvaloniaObject obj, bool value) => obj.SetValue(IsTabContentVisibleProperty, value);
      #endregion

      /// <summary>
      /// Moves the selection indicator under the selected tab header, animated or instantly. It
      /// does nothing until the template parts exist, and hides the indicator when there is no
      /// selected tab or its container is not a logical descendant.
      /// </summary>
      internal void ArrangeSelectionElement(bool animate)
      {
         if (Presenter == null)
            return;

         if (overflowPresenter == null || TabSelectionElement == null)
            return;

         // If the templated parent is not a Ribbon there is no selected tab, and the indicator is
         // hidden.
         var selectedTabItem = (this.TemplatedParent as Ribbon)?.SelectedTabItem;

         var tabContainer = selectedTabItem != null ? ContainerFromItem(selectedTabItem) as RibbonTabHeader : null;
         if (tabContainer == null || !this.IsLogicalAncestorOf(tabContainer))
         {
            TabSelectionElement.Opacity = 0;
            return;
         }

         // Calculate new x relative to the presenter
         double x = 0;
         // Null when the two elements share no visual tree, in which case x stays at zero.
         var transform = tabContainer.TransformToVisual(Presenter);
         if (transform.HasValue)
         {
            var point = transform.Value.Transform(default(Point));
            x += point.X;
         }

         var selectionElement = tabContainer.SelectionElement;
         // Offsets the indicator up by the bottom margin of the tab's own selection element; a
         // bottom margin of 2 gives y = -2.
         var y = selectionElement != null ? -selectionElement.Margin.Bottom : 0;

         // Use the actual width of the tab
         var width = tabContainer.Bounds.Width;

         // A hovered tab uses its full width. Otherwise border and padding are inset: width 80,
         // border 1 and padding 8 on each side give x += 9 and width 62. The clamp keeps very
         // narrow tabs from giving a negative width.
         if (!tabContainer.IsPointerOver)
         {
            // Exclude the border and padding of the tab
            x += tabContainer.BorderThickness.Left + tabContainer.Padding.Left;
            width = width - tabContainer.BorderThickness.Left - tabContainer.Padding.Left - tabContainer.Padding.Right - tabContainer.BorderThickness.Right;
            width = Math.Max(0, width);
         }

         var tabSelectionElement = TabSelectionElement;
         tabSelectionElement.Opacity = 1;

         // The current translation is read from the matrix offsets M31 and M32, so an animation
         // starts from where the indicator now sits rather than jumping.
         var oldTransform = tabSelectionElement.RenderTransform;
         var oldX = oldTransform != null ? oldTransform.Value.M31 : 0;
         var oldY = oldTransform != null ? oldTransform.Value.M32 : 0;

         // Without animation the instant duration is used with no easing.
         runner.RunAsync(
            tabSelectionElement,
            new Setter[]
            {
               new Setter(TranslateTransform.XProperty, oldX),
               new Setter(TranslateTransform.YProperty, oldY),
               new Setter(Layoutable.WidthProperty, tabSelectionElement.Width),
            },
            new Setter[]
            {
               new Setter(TranslateTransform.XProperty, x),
               new Setter(TranslateTransform.YProperty, y),
               new Setter(Layoutable.WidthProperty, width),
            },
            animate ? AnimationSettings.Instance.StandardMoveDuration : AnimationSettings.Instance.InstantDuration,
            animate ? AnimationSettings.Instance.StandardMoveEasing : null);
      }

      internal ScrollableOverflowPresenter OverflowPresenter
      {
         get => overflowPresenter;
         private set
         {
            // Reassigning the same presenter returns early, so the handler is never subscribed
            // twice.
            if (overflowPresenter == value)
               return;

            // The old presenter is unhooked before the new one is hooked, so only the current
            // presenter can move the indicator.
            if (overflowPresenter != null)
               overflowPresenter.ScrollOffsetChanged -= OnOverflowPresenterScrollOffsetChanged;

            overflowPresenter = value;

            if (overflowPresenter != null)
               overflowPresenter.ScrollOffsetChanged += OnOverflowPresenterScrollOffsetChanged;
         }
      }

      private void OnOverflowPresenterScrollOffsetChanged(object sender, RoutedEventArgs e)
      {
         // Scrolling shifts the tab headers, so the indicator follows them with animation.
         ArrangeSelectionElement(true);
      }

      /// <summary>
      /// Clears any items containers that are not used when generating child elements.
      /// </summary>
      /// <param name="container">An item container that is being cleared.</param>
      protected override void ClearContainerForItemOverride(Control container)
      {
         // Undoes every value and binding set in PrepareContainerForItemOverride, so a recycled
         // header keeps nothing from its previous tab item. Both lists must be kept in step.
         var ribbonTabHeader = container as RibbonTabHeader;
         if (ribbonTabHeader != null)
         {
            ribbonTabHeader.ClearValue(AutomationProperties.AutomationIdProperty);
            ribbonTabHeader.ClearValue(RibbonTabHeader.KeyTipTextProperty);
            ribbonTabHeader.ClearValue(RibbonTabHeader.KeyProperty);
            ribbonTabHeader.ClearValue(RibbonTabHeader.ContextualTabGroupProperty);
            ribbonTabHeader.ClearValue(RibbonTabHeader.IsFirstTabInContextualTabGroupProperty);
            ribbonTabHeader.ClearValue(RibbonTabHeader.IsLastTabInContextualTabGroupProperty);
            ribbonTabHeader.ClearValue(ToolTip.TipProperty);
            ribbonTabHeader.ClearValue(StyledElement.DataContextProperty);
            // These property lists must match the ones bound in PrepareContainerForItemOverride.
            BarsHelper.ClearCommonParentElementPropertyBindings(ribbonTabHeader, BarControlService.LabelProperty, BarControlService.TitleProperty, SelectingItemsControl.IsSelectedProperty, Control.IsEnabledProperty, Visual.IsVisibleProperty);
            BarsHelper.ClearCommonParentElementPropertyBindings(ribbonTabHeader, IsTabContentVisibleProperty);
         }

         base.ClearContainerForItemOverride(container);
      }

      /// <summary>
      /// Creates a new <see cref="RibbonTabHeader" /> to use as a container for the specified item.
      /// </summary>
      /// <param name="item">The item for which to create a container.</param>
      /// <param name="index">The index of the item.</param>
      /// <param name="recycleKey">The recycle key for the item.</param>
      /// <returns>A new <see cref="RibbonTabHeader" /> object that will be used to visually represent the item.</returns>
      protected override Control CreateContainerForItemOverride(object item, int index, object recycleKey) => new RibbonTabHeader();

      /// <summary>
      /// Determines if the specified item is (or is eligible to be) its own container.
      /// </summary>
      /// <param name="item">The item to check.</param>
      /// <param name="index">The index of the item.</param>
      /// <param name="recycleKey">When this method returns true, contains a value that can be used to determine whether the container can be recycled.</param>
      /// <returns>true if the item is (or is eligible to be) its own container, otherwise false.</returns>
      protected override bool NeedsContainerOverride(object item, int index, out object recycleKey)
      {
         // A RibbonTabHeader item is its own container and is not recycled; any other item gets a
         // new RibbonTabHeader under the default recycle key.
         if (!(item is RibbonTabHeader))
         {
            recycleKey = DefaultRecycleKey;
            return true;
         }
         else
         {
            recycleKey = null;
            return false;
         }
      }

      /// <summary>
      /// Called when the <see cref="TemplatedControl.Template" /> is applied to this instance.
      /// </summary>
      /// <param name="e">
      /// A <see cref="TemplateAppliedEventArgs" /> that provides information about the <see cref="TemplatedControl.TemplateApplied" />
      /// event.
      /// </param>
      protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
      {
         base.OnApplyTemplate(e);
         MinimizedPopup = e.NameScope.Get<Popup>("PART_MinimizedPopup");
         // Assigned through the property setter so the scroll subscription follows template
         // changes.
         OverflowPresenter = e.NameScope.Get<ScrollableOverflowPresenter>("PART_OverflowPresenter");

         // ArrangeSelectionElement needs both this element and the overflow presenter before it
         // does anything.
         TabSelectionElement = e.NameScope.Get<Control>("PART_TabSelectionElement");
      }

      /// <summary>
      /// Returns a class-specific <see cref="AutomationPeer" /> implementation for the current instance.
      /// </summary>
      /// <returns>The class-specific <see cref="AutomationPeer" /> subclass to return.</returns>
      protected override AutomationPeer OnCreateAutomationPeer() => new RibbonTabHeaderItemsControlAutomationPeer(this);

      /// <summary>
      /// Called when the <c>Loaded</c> event occurs.
      /// </summary>
      /// <param name="e">A <see cref="RoutedEventArgs" /> that contains event data.</param>
      protected override void OnLoaded(RoutedEventArgs e)
      {
         base.OnLoaded(e);
         // The first placement is instant so the indicator does not slide in on load.
         ArrangeSelectionElement(false);
      }

      /// <summary>
      /// Prepares the specified element to display the specified item.
      /// </summary>
      /// <param name="container">Element used to display the specified item.</param>
      /// <param name="item">Specified item to display.</param>
      /// <param name="index">Where the container is located in the <see cref="ItemsControl.ItemContainerGenerator" />.</param>
      protected override void PrepareContainerForItemOverride(Control container, object item, int index)
      {
         // Remote tab item properties from group item, if specified
         // Make sure any IList properties or other settable bindings are
         // bound to the group element BEFORE assigning the DataContext,
         // otherwise the DataContext will inherit from the Parent.
         var ribbonTabHeader = container as RibbonTabHeader;
         // Only RibbonTabItem items are bound; any other item goes straight to the base method.
         if (ribbonTabHeader is { } && item is RibbonTabItem ribbonTabItem && ribbonTabItem is { })
         {
            BarsHelper.BindToCommonPropertiesFromParentElement(ribbonTabHeader, ribbonTabItem, BarControlService.LabelProperty, BarControlService.TitleProperty, SelectingItemsControl.IsSelectedProperty, Control.IsEnabledProperty, Visual.IsVisibleProperty);
            // Every header inherits IsTabContentVisible from this control.
            BarsHelper.BindToPropertiesFromParentElement(ribbonTabHeader, this, IsTabContentVisibleProperty);
            // Set only after the bindings above, as the note above requires.
            ribbonTabHeader.SetCurrentValue(StyledElement.DataContextProperty, item);
            ribbonTabHeader.BindToProperty(AutomationProperties.AutomationIdProperty, ribbonTabItem, AutomationProperties.AutomationIdProperty);
            ribbonTabHeader.BindToProperty(RibbonTabHeader.KeyTipTextProperty, ribbonTabItem, RibbonTabItem.KeyTipTextProperty);
            ribbonTabHeader.BindToProperty(RibbonTabHeader.KeyProperty, ribbonTabItem, RibbonTabItem.KeyProperty);
            ribbonTabHeader.BindToProperty(RibbonTabHeader.ContextualTabGroupProperty, ribbonTabItem, RibbonTabItem.ContextualTabGroupProperty);
            ribbonTabHeader.BindToProperty(RibbonTabHeader.IsFirstTabInContextualTabGroupProperty, ribbonTabItem, RibbonTabItem.IsFirstTabInContextualTabGroupProperty);
            ribbonTabHeader.BindToProperty(RibbonTabHeader.IsLastTabInContextualTabGroupProperty, ribbonTabItem, RibbonTabItem.IsLastTabInContextualTabGroupProperty);
            ribbonTabHeader.BindToProperty(ToolTip.TipProperty, ribbonTabItem, RibbonTabItem.HeaderToolTipProperty);
         }
         base.PrepareContainerForItemOverride(container, item, index);
      }

      /// <summary>
      /// Returns a <see cref="string" /> that represents the current object.
      /// </summary>
      /// <returns>A <see cref="string" /> that represents the current object.</returns>
      public override string ToString() => $"{this.GetType().FullName}[{Items.Count} tabs]";

      /// <summary>
      /// A property definition that determines whether the minimized popup menu is open.
      /// </summary>
      public static readonly StyledProperty<bool> IsMinimizedPopupOpenProperty;

      /// <summary>
      /// Null until the template is applied.
      /// </summary>
      private Control TabSelectionElement { get; set; }

      /// <summary>
      /// A property definition that determines the <see cref="IBrush" /> to apply to the popup menu background.
      /// </summary>
      public static readonly StyledProperty<IBrush> MinimizedPopupBackgroundProperty;

      /// <summary>
      /// A property definition that determines the content to display in the minimized popup of the ribbon group.
      /// </summary>
      public static readonly StyledProperty<object> MinimizedPopupContentProperty;

      /// <summary>
      /// A property definition that determines the corner radius of the popup menu.
      /// </summary>
      public static readonly StyledProperty<CornerRadius> MinimizedPopupCornerRadiusProperty;

      /// <summary>
      /// A property definition that determines the <see cref="IBrush" /> to apply to the popup menu foreground.
      /// </summary>
      public static readonly StyledProperty<IBrush> MinimizedPopupForegroundProperty;

      static RibbonTabHeaderItemsControl()
      {
         #region IsMinimizedPopupOpen

         // Identifies the IsMinimizedPopupOpen styled property.
         IsMinimizedPopupOpenProperty = AvaloniaProperty.Register<RibbonTabHeaderItemsControl, bool>(
            nameof(IsMinimizedPopupOpen),
            defaultValue: false);

         // Must run after IsMinimizedPopupOpenProperty is assigned, because the handler is
         // attached to that property's Changed observable.
         AddClassHandlers();
         #endregion

         #region MinimizedPopupBackground

         // Identifies the MinimizedPopupBackground styled property.
         MinimizedPopupBackgroundProperty = AvaloniaProperty.Register<RibbonTabHeaderItemsControl, IBrush>(
            nameof(MinimizedPopupBackground));
         #endregion

         #region MinimizedPopupContent

         // Identifies the MinimizedPopupContent styled property.
         MinimizedPopupContentProperty = AvaloniaProperty.Register<RibbonTabHeaderItemsControl, object>(
            nameof(MinimizedPopupContent));
         #endregion

         #region MinimizedPopupCornerRadius

         // Identifies the MinimizedPopupCornerRadius styled property.
         MinimizedPopupCornerRadiusProperty = AvaloniaProperty.Register<RibbonTabHeaderItemsControl, CornerRadius>(
            nameof(MinimizedPopupCornerRadius));
         #endregion

         #region MinimizedPopupForeground

         // Identifies the MinimizedPopupForeground styled property.
         MinimizedPopupForegroundProperty = AvaloniaProperty.Register<RibbonTabHeaderItemsControl, IBrush>(
            nameof(MinimizedPopupForeground));
         #endregion
      }

      private static void AddClassHandlers()
      {
         // Runs for every instance whenever IsMinimizedPopupOpen changes.
         IsMinimizedPopupOpenProperty.Changed.AddClassHandler<RibbonTabHeaderItemsControl>((x, e) => x.OnIsMinimizedPopupOpenChanged());
      }

      private void FocusMinimizedPopup()
      {
         FocusFirstMinimizedPopupElement();
      }

      /// <summary>
      /// Returns the element only if it actually took focus. Returns null when there is no popup,
      /// no child, no focusable descendant, or focus was refused.
      /// </summary>
      private InputElement FocusFirstMinimizedPopupElement()
      {
         var childControl = MinimizedPopup?.Child;

         InputElement inputElement = null;
         if (childControl is { })
            inputElement = childControl.GetFirstFocusableVisualDescendant();

         if (inputElement?.Focus() == true)
            return inputElement;

         return null;
      }

      private Popup MinimizedPopup { get; set; }

      private static readonly Logging.Logger logger = Logging.LoggerFactory.DefaultInstance.CreateLogger<RibbonTabHeaderItemsControl>();

      private void OnIsMinimizedPopupOpenChanged()
      {
         // The logger may be null; the scope ends when the method returns.
         using var _ = logger?.BeginScope();
         if (IsMinimizedPopupOpen)
         {
            // Width is set before the popup opens so it opens at its final size.
            UpdateMinimizedPopupLayout();
            MinimizedPopup?.Open();
            // Focus is deferred to Loaded priority so the popup content is in place before a child
            // is focused.
            Dispatcher.UIThread.InvokeAsync(new Action(FocusMinimizedPopup), DispatcherPriority.Loaded);
         }
         else
            MinimizedPopup?.Close();
      }

      private void UpdateMinimizedPopupLayout()
      {
         using var _ = logger?.BeginScope();
         var popup = MinimizedPopup;
         if (popup == null)
            return;

         // Needs a Panel parent to size against; without one the popup layout is left as it is.
         var sitePanel = this.Parent as Panel;
         if (sitePanel == null)
            return;

         // Margin stays zero and the placement target unchanged unless the panel is templated by a
         // Ribbon.
         Thickness margin = default;
         if (sitePanel.TemplatedParent is Ribbon ribbon)
         {
            margin = new Thickness(ribbon.Margin.Left, 0, ribbon.Margin.Right, 0);
            popup.PlacementTarget = ribbon;
         }

         var child = popup.Child;

         // The popup spans the panel plus the Ribbon's side margins; margins of 4 and 4 on an
         // 800-wide panel give a width of 808.
         if (child is { })
            child.Width = margin.Left + sitePanel.Bounds.Width + margin.Right;
      }

      internal bool WasPopupOpenedWithKeyboard
      {
         get => wasPopupOpenedWithKeyboard;
         set => wasPopupOpenedWithKeyboard = value;
      }

      private bool wasPopupOpenedWithKeyboard;

      /// <summary>
      /// Gets or sets a value that determines whether the minimized popup menu is open.
      /// </summary>
      public bool IsMinimizedPopupOpen
      {
         get => base.GetValue(IsMinimizedPopupOpenProperty);
         set => base.SetValue(IsMinimizedPopupOpenProperty, value);
      }

      /// <summary>
      /// Gets or sets the <see cref="IBrush" /> to apply to the popup menu background.
      /// </summary>
      public IBrush MinimizedPopupBackground
      {
         get => base.GetValue(MinimizedPopupBackgroundProperty);
         set => base.SetValue(MinimizedPopupBackgroundProperty, value);
      }

      /// <summary>
      /// Gets or sets the content to display in the minimized popup of the ribbon group.
      /// </summary>
      public object MinimizedPopupContent
      {
         get => base.GetValue(MinimizedPopupContentProperty);
         set => base.SetValue(MinimizedPopupContentProperty, value);
      }

      /// <summary>
      /// Gets or sets the corner radius of the popup menu.
      /// </summary>
      public CornerRadius MinimizedPopupCornerRadius
      {
         get => base.GetValue(MinimizedPopupCornerRadiusProperty);
         set => base.SetValue(MinimizedPopupCornerRadiusProperty, value);
      }

      /// <summary>
      /// Gets or sets the <see cref="IBrush" /> to apply to the popup menu foreground.
      /// </summary>
      public IBrush MinimizedPopupForeground
      {
         get => base.GetValue(MinimizedPopupForegroundProperty);
         set => base.SetValue(MinimizedPopupForegroundProperty, value);
      }
   }
}
