using System;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Avalonia.Controls.Presenters;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
  /// <summary>
  /// Represents a <see cref="ContentControl"/> whose content is an item contained within a <see cref="BarGalleryPopup"/>.
  /// </summary>
  [global::Avalonia.Controls.Metadata.PseudoClassesAttribute(new string[] {":pressed"})]
  [global::Avalonia.Controls.Metadata.PseudoClassesAttribute(new string[] {":selected"})]
  [global::Avalonia.Controls.Metadata.PseudoClassesAttribute(new string[] {":highlighted"})]
  [global::System.ComponentModel.ToolboxItem(false)]
  [global::Avalonia.Controls.Metadata.PseudoClassesAttribute(new string[] {":label-visible"})]
  public class BarGalleryItem : ContentControl
  {
    // HasHighlight
    /// <summary>
    /// Identifies the <see cref="HasHighlight"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> HasHighlightProperty = AvaloniaProperty.Register<BarGalleryItem, bool>(
      nameof(HasHighlight), 
      defaultValue: false);

    // IsHighlighted
    /// <summary>
    /// Identifies the <see cref="IsHighlighted"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> IsHighlightedProperty = AvaloniaProperty.Register<BarGalleryItem, bool>(
      nameof(IsHighlighted), 
      defaultValue: false, 
      coerce: (b, bValue) => ((BarGalleryItem)b).HasHighlight ? true : bValue);

    // IsPressed
    /// <summary>
    /// Identifies the <see cref="IsPressed"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> IsPressedProperty = AvaloniaProperty.Register<BarGalleryItem, bool>(
      nameof(IsPressed), 
      defaultValue: false);

    // IsSelected
    /// <summary>
    /// Identifies the <see cref="IsSelected"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> IsSelectedProperty = global::Avalonia.Controls.Primitives.SelectingItemsControl.IsSelectedProperty.AddOwner<BarGalleryItem>();

    // KeyTipText
    /// <summary>
    /// Identifies the <see cref="KeyTipText"/> property.
    /// </summary>
    public static readonly StyledProperty<string?> KeyTipTextProperty = KeyTipService.KeyTipTextProperty.AddOwner<BarGalleryItem>();

    // Label
    /// <summary>
    /// Identifies the <see cref="Label"/> property.
    /// </summary>
    public static readonly StyledProperty<string?> LabelProperty = BarControlService.LabelProperty.AddOwner<BarGalleryItem>();

    // LayoutBehavior
    /// <summary>
    /// Identifies the <see cref="LayoutBehavior"/> property.
    /// </summary>
    public static readonly StyledProperty<BarGalleryItemLayoutBehavior> LayoutBehaviorProperty = AvaloniaProperty.Register<BarGalleryItem, BarGalleryItemLayoutBehavior>(
      nameof(LayoutBehavior), 
      defaultValue: BarGalleryItemLayoutBehavior.Default);

    // ScreenTipFooter
    public static readonly StyledProperty<object?> ScreenTipFooterProperty = ScreenTipService.ScreenTipFooterProperty.AddOwner<BarGalleryItem>();

    // ScreenTipHeader
    public static readonly StyledProperty<object?> ScreenTipHeaderProperty = ScreenTipService.ScreenTipHeaderProperty.AddOwner<BarGalleryItem>();

    // UseAccentedBorder
    /// <summary>
    /// Identifies the <see cref="UseAccentedBorder"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> UseAccentedBorderProperty = AvaloniaProperty.Register<BarGalleryItem, bool>(
      nameof(UseAccentedBorder), 
      defaultValue: false, 
      coerce: (b, value) => (((BarGalleryItem)b).LayoutBehavior != BarGalleryItemLayoutBehavior.MenuItem) ? value : false);

    // UseMenuItemAppearance
    /// <summary>
    /// Identifies the <see cref="UseMenuItemAppearance"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> UseMenuItemAppearanceProperty = AvaloniaProperty.Register<BarGalleryItem, bool>(
      nameof(UseMenuItemAppearance), 
      defaultValue: false, 
      coerce: (b, value) => (((BarGalleryItem)b).LayoutBehavior == BarGalleryItemLayoutBehavior.MenuItem) ? true : value);

    // Runs once for the type. The class handlers below keep the pseudo-classes and the coerced
    // properties in step with the properties they depend on.
    static BarGalleryItem()
    {
      // Items are focusable by default, so keyboard focus can drive HasHighlight through
      // OnGotFocus and OnLostFocus.
      InputElement.FocusableProperty.OverrideDefaultValue(typeof(BarGalleryItem), true);
      // Switching between stand-alone, menu-item and grouped layouts can change the desired size,
      // so a change triggers a new measure.
      Layoutable.AffectsMeasure<BarGalleryItem>(LayoutBehaviorProperty);

      // HasHighlight feeds the coercion of IsHighlighted, which is forced to true while
      // HasHighlight is true.
      HasHighlightProperty.Changed.AddClassHandler<BarGalleryItem>((BarGalleryItem x, global::Avalonia.AvaloniaPropertyChangedEventArgs e) => x.OnHasHighlightChanged(e));
      IsHighlightedProperty.Changed.AddClassHandler<BarGalleryItem>((BarGalleryItem x, global::Avalonia.AvaloniaPropertyChangedEventArgs e) => x.UpdatePseudoClasses(e));
      IsPressedProperty.Changed.AddClassHandler<BarGalleryItem>((BarGalleryItem x, global::Avalonia.AvaloniaPropertyChangedEventArgs e) => x.UpdatePseudoClasses(e));
      IsSelectedProperty.Changed.AddClassHandler<BarGalleryItem>((BarGalleryItem x, global::Avalonia.AvaloniaPropertyChangedEventArgs e) => x.UpdatePseudoClasses(e));
      // The coerce callbacks of UseAccentedBorder and UseMenuItemAppearance read LayoutBehavior.
      // They must be re-run whenever it changes, or the two values go stale.
      LayoutBehaviorProperty.Changed.AddClassHandler<BarGalleryItem>((BarGalleryItem x, global::Avalonia.AvaloniaPropertyChangedEventArgs e) => x.OnStylingPropertyChanged(e));
      UseMenuItemAppearanceProperty.Changed.AddClassHandler<BarGalleryItem>((BarGalleryItem x, global::Avalonia.AvaloniaPropertyChangedEventArgs e) => x.UpdatePseudoClasses(e));
      // The attached label visibility is one of the inputs of the :label-visible pseudo-class.
      BarControlService.IsLabelVisibleProperty.Changed.AddClassHandler<BarGalleryItem>((BarGalleryItem x, global::Avalonia.AvaloniaPropertyChangedEventArgs e) => x.UpdatePseudoClasses(e));
      ScreenTipService.ConfigureScreenTipProperties<BarGalleryItem>();
      KeyTipService.KeyTipInvokedEvent.AddClassHandler<BarGalleryItem>((x, e) => x.OnKeyTipInvoked(e));
      KeyTipService.KeyTipOpeningEvent.AddClassHandler<BarGalleryItem>((x, e) => x.OnKeyTipOpening(e));
    }
    
    // Returns the combo box only when the chain is complete: owning BarMenuGallery, an
    // ItemsPresenter ancestor, a BarComboBoxDropDownButton as its templated parent, and a
    // BarComboBox as that button's templated parent. Any missing link gives null.
    private BarComboBox? FindComboBox()
    {
      if (this.GetItemsOwner() is BarMenuGallery gallery)
      {
        var itemsPresenter = gallery.FindAncestorOfType<ItemsPresenter>();
        if (itemsPresenter != null)
        {
          if (itemsPresenter.TemplatedParent is BarComboBoxDropDownButton dropDownButton)
            return dropDownButton.TemplatedParent as BarComboBox;
        }
      }
      return null;
    }

    // HasHighlight
    /// <summary>
    /// Gets or sets a value indicating whether this item has focus or the pointer is over it.
    /// </summary>
    public bool HasHighlight
    {
      get => GetValue(HasHighlightProperty);
      internal set => SetValue(HasHighlightProperty, value);
    }

    // IsHighlighted
    /// <summary>
    /// Gets or sets a value indicating whether this item is highlighted.
    /// </summary>
    public bool IsHighlighted
    {
      get => GetValue(IsHighlightedProperty);
      set => SetValue(IsHighlightedProperty, value);
    }

    // IsPressed
    /// <summary>
    /// Gets a value indicating whether this item is in a pressed state.
    /// </summary>
    public bool IsPressed
    {
      get => GetValue(IsPressedProperty);
      private set => SetValue(IsPressedProperty, value);
    }

    // IsSelected
    /// <summary>
    /// Gets or sets a value that indicates whether the item is selected.
    /// </summary>
    public bool IsSelected
    {
      get => GetValue(IsSelectedProperty);
      set => SetValue(IsSelectedProperty, value);
    }

    // KeyTipText
    /// <summary>
    /// Gets or sets the text associated with the key tip.
    /// </summary>
    public string? KeyTipText
    {
      get => GetValue(KeyTipTextProperty);
      set => SetValue(KeyTipTextProperty, value);
    }

    // Label
    /// <summary>
    /// Gets or sets the text label displayed on the control.
    /// </summary>
    public string? Label
    {
      get => GetValue(LabelProperty);
      set => SetValue(LabelProperty, value);
    }

    // LayoutBehavior
    /// <summary>
    /// Gets or sets the layout behavior.
    /// </summary>
    public BarGalleryItemLayoutBehavior LayoutBehavior
    {
      get => GetValue(LayoutBehaviorProperty);
      set => SetValue(LayoutBehaviorProperty, value);
    }

    /// <inheritdoc/>
    protected override AutomationPeer OnCreateAutomationPeer() => new BarGalleryItemAutomationPeer(this);

    // Null when this container was not generated by a BarGalleryBase, for example an item hosted
    // directly.
    private BarGalleryBase? GetItemsOwner() => ItemsControl.ItemsControlFromItemContainer(this) as BarGalleryBase;
    
    /// <inheritdoc />
    protected override void OnGotFocus(GotFocusEventArgs e)
    {
      base.OnGotFocus(e);
      HasHighlight = true;
    }

    /// <inheritdoc />
    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Only keys aimed at this item are handled, not keys bubbling up from its content.
      if (!e.Handled && e.Source == this)
      {
        switch (e.Key)
        {
          case Key.Enter:
            e.Handled = true;
            ExecuteClick();
            break;
          // Space only marks the item pressed. The click fires on key up, as with a button.
          case Key.Space:
            // With Alt held, Space is left unhandled and does not press the item.
            if ((e.KeyModifiers & KeyModifiers.Alt) != KeyModifiers.Alt)
            {
              IsPressed = true;
              e.Handled = true;
            }
            break;
        }
      }
      base.OnKeyDown(e);
    }

    protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e)
    {
      if (e.Source == this)
      {
        e.Handled = true;
        // Allows focus to be restored after the key tip invokes this item.
        e.CanRestoreFocus = true;
        ExecuteClick();
      }
    }

    protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e)
    {
      if (e.Source == this)
      {
        e.HorizontalAlignment = KeyTipHorizontalAlignment.KeyTipLeftAtTargetLeft;
        // The key tip is placed 16 units right of the item's left edge, with its bottom aligned to
        // the item's bottom.
        e.HorizontalOffset = 16;
        e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipBottomAtTargetBottom;
      }
    }
    
    /// <inheritdoc />
    protected override void OnKeyUp(KeyEventArgs e)
    {
      // The pressed state is cleared even when Alt is held; only the click is suppressed.
      if (e.Source == this && e.Key == Key.Space)
      {
        IsPressed = false;
        if (!e.KeyModifiers.HasFlag(KeyModifiers.Alt))
        {
          e.Handled = true;
          ExecuteClick();
        }
      }
      base.OnKeyUp(e);
    }

    /// <inheritdoc />
    protected override void OnLostFocus(RoutedEventArgs e)
    {
      base.OnLostFocus(e);
      // LostFocus also arrives from descendants. Only a loss of focus by the item itself clears
      // the highlight.
      if (e?.Source == this)
        HasHighlight = false;
    }

    /// <inheritdoc />
    protected override void OnPointerCaptureLost(global::Avalonia.Input.PointerCaptureLostEventArgs e)
    {
      base.OnPointerCaptureLost(e);
      if (e.Source == this)
        HasHighlight = false;
    }

    /// <inheritdoc />
    protected override void OnPointerExited(global::Avalonia.Input.PointerEventArgs e)
    {
      // Leaving the item cancels a pending press, so releasing the pointer outside it does not
      // click.
      HasHighlight = false;
      IsPressed = false;
      base.OnPointerExited(e);
    }

    /// <inheritdoc />
    protected override void OnPointerMoved(global::Avalonia.Input.PointerEventArgs e)
    {
      // Move events can arrive while the pointer is outside the item, so the highlight is set only
      // when it is actually over it.
      if (e.IsPointerOver(this))
        HasHighlight = true;
      base.OnPointerMoved(e);
    }

    /// <inheritdoc />
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
      // A press is claimed only for items inside a gallery. Otherwise the event is left for other
      // handlers.
      if (!e.Handled)
      {
        var itemsOwner = GetItemsOwner();
        if (itemsOwner is not null)
        {
          IsPressed = true;
          e.Handled = true;
        }
      }
      base.OnPointerPressed(e);
    }

    /// <inheritdoc />
    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
      // A click needs both a press that started on this item and an unhandled release. IsPressed
      // is cleared in every case.
      if (!e.Handled && IsPressed)
      {
        e.Handled = true;
        ExecuteClick();
      }
      IsPressed = false;
      base.OnPointerReleased(e);
    }

    // When the owner stays open on click and the item sits in an open combo box popup, focus goes
    // to the combo box and its popup is closed. Otherwise focus returns to the main focus scope.
    // The owner is notified last.
    private void ExecuteClick()
    {
      var itemsOwner = GetItemsOwner();
      if (itemsOwner is not null && itemsOwner.StaysOpenOnClick)
      {
        var comboBox = FindComboBox();
        if (comboBox is not null && comboBox.IsPopupOpen)
        {
          comboBox.Focus(NavigationMethod.Pointer);
          comboBox.SetCurrentValue(BarComboBox.IsPopupOpenProperty, false);
        }
      }
      else
      {
        BarsFocusManager.RestoreFocusToMainFocusScope(this);
      }

      // The owner is looked up again after the focus and popup changes above. The click is
      // reported only if the item still has one.
      itemsOwner = GetItemsOwner();
      if (itemsOwner is not null)
        itemsOwner.NotifyItemClick(this);
    }

    private void OnHasHighlightChanged(AvaloniaPropertyChangedEventArgs e)
    {
      // Make sure highlighting and the has highlight property are in-sync
      CoerceValue(IsHighlightedProperty);
      // true.Equals makes a null or non-bool NewValue count as losing the highlight.
      var owner = GetItemsOwner();
      if (owner != null)
        owner.UpdateHighlightedItem(this, true.Equals(e.NewValue));
    }

    private void OnStylingPropertyChanged(AvaloniaPropertyChangedEventArgs e)
    {
      CoerceValue(UseAccentedBorderProperty);
      CoerceValue(UseMenuItemAppearanceProperty);
    }

    private void UpdatePseudoClasses(AvaloniaPropertyChangedEventArgs e)
    {
      PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":highlighted", IsHighlighted);
      PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":selected", IsSelected);
      PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":pressed", IsPressed);
      // The label shows when the menu-item appearance applies, which LayoutBehavior.MenuItem
      // forces, or when label visibility is set.
      PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":label-visible", UseMenuItemAppearance || BarControlService.GetIsLabelVisible(this));
    }

    #region ScreenTip

    // ScreenTipFooter
    /// <summary>
    /// Gets or sets an object to use as the screen tip footer.
    /// </summary>
    public object? ScreenTipFooter
    {
      get => GetValue(ScreenTipFooterProperty);
      set => SetValue(ScreenTipFooterProperty, value);
    }

    // ScreenTipHeader
    /// <summary>
    /// Gets or sets an object to use as the screen tip header.
    /// </summary>
    public object? ScreenTipHeader
    {
      get => GetValue(ScreenTipHeaderProperty);
      set => SetValue(ScreenTipHeaderProperty, value);
    }

    #endregion

    /// <inheritdoc />
    public override string? ToString() => base.GetType().FullName + $"[Label='{Label}']";

    // UseAccentedBorder
    /// <summary>
    /// Gets or sets a value indicating whether to use an accented border in the default theme.
    /// </summary>
    public bool UseAccentedBorder
    {
      get => GetValue(UseAccentedBorderProperty);
      set => SetValue(UseAccentedBorderProperty, value);
    }

    // UseMenuItemAppearance
    /// <summary>
    /// Gets or sets a value indicating whether the control uses the appearance of a menu item.
    /// </summary>
    public bool UseMenuItemAppearance
    {
      get => GetValue(UseMenuItemAppearanceProperty);
      set => SetValue(UseMenuItemAppearanceProperty, value);
    }
  }
}
