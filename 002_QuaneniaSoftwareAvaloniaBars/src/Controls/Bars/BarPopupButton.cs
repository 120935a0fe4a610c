using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using System;
using static QuaneniaSoftware.UI.Avalonia.Controls.Bars.BarControlService;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
    /// <summary>
    /// Represents an item similar to a button that expands to contain <see cref="BarMenuItemBase"/> items.
    /// </summary>
    [PseudoClasses(":variant-small", ":variant-medium", ":variant-large")]
    [PseudoClasses(":layout-orientation-vertical")]
    [PseudoClasses(":image-only", ":label-only", ":image-and-label")]
    public class BarPopupButton : Primitives.BarPopupButtonBase, IVariantSizeItem,
        Primitives.ISupportsCoerceKeyTipText,
        Primitives.ISupportsCoerceLabel
    {
        // Dependency Properties
        public static readonly StyledProperty<bool> CanCloneToRibbonQuickAccessToolBarProperty
            = BarControlService.CanCloneToRibbonQuickAccessToolBarProperty.AddOwner<BarPopupButton>(
                new StyledPropertyMetadata<bool>(true));
        /// <summary>
        /// The public setter is private. It is one of the inputs that refresh the variant
        /// pseudo-classes.
        /// </summary>
        public static readonly StyledProperty<object?> IconResolvedProperty
            = BarControlService.IconResolvedProperty.AddOwner<BarPopupButton>();
        public static readonly StyledProperty<KeyGesture?> InputGestureProperty
            = BarControlService.InputGestureProperty.AddOwner<BarPopupButton>();
        public static readonly StyledProperty<bool> IsInputGestureTextVisibleProperty
            = BarControlService.IsInputGestureTextVisibleProperty.AddOwner<BarPopupButton>();
        public static readonly StyledProperty<string?> KeyProperty
            = BarControlService.KeyProperty.AddOwner<BarPopupButton>();
        public static readonly StyledProperty<object?> LargeIconProperty
            = BarControlService.LargeIconProperty.AddOwner<BarPopupButton>();
        public static readonly StyledProperty<object?> MediumIconProperty
            = BarControlService.MediumIconProperty.AddOwner<BarPopupButton>();
        public static readonly StyledProperty<object?> ScreenTipFooterProperty
            = ScreenTipService.ScreenTipFooterProperty.AddOwner<BarPopupButton>();
        public static readonly StyledProperty<object?> ScreenTipHeaderProperty
            = ScreenTipService.ScreenTipHeaderProperty.AddOwner<BarPopupButton>();
        public static readonly StyledProperty<object?> SmallIconProperty
            = BarControlService.SmallIconProperty.AddOwner<BarPopupButton>();
        public static readonly StyledProperty<string?> TitleProperty
            = BarControlService.TitleProperty.AddOwner<BarPopupButton>();
        public static readonly StyledProperty<ItemCollapseBehavior> ToolBarItemCollapseBehaviorProperty
            = BarControlService.ToolBarItemCollapseBehaviorProperty.AddOwner<BarPopupButton>();
        public static readonly StyledProperty<ItemVariantBehavior> ToolBarItemVariantBehaviorProperty
            = BarControlService.ToolBarItemVariantBehaviorProperty.AddOwner<BarPopupButton>();
        /// <summary>
        /// Drives both the IsVisible coercion and the :variant-* pseudo-classes.
        /// </summary>
        public static readonly StyledProperty<VariantSize> VariantSizeProperty
            = BarControlService.VariantSizeProperty.AddOwner<BarPopupButton>();

        /// <summary>
        /// Initializes layout dependency-based and property value inheritance-based properties.
        /// </summary>
        static BarPopupButton()
        {
            // Mark that resolve icons request can be handled
            BarControlService.CanResolveIconsProperty.OverrideMetadata<BarPopupButton>(
                new StyledPropertyMetadata<bool>(defaultValue: true));
            // Lets this button take a vertical item layout orientation.
            BarControlService.IsVerticalLayoutOrientationSupportedProperty.OverrideDefaultValue<BarPopupButton>(true);

            // Collapsed always hides the button. Otherwise the requested value passes through.
            // Example: IsVisible true with VariantSize Collapsed gives false.
            Visual.IsVisibleProperty.OverrideMetadata<BarPopupButton>(
                new StyledPropertyMetadata<bool>(defaultValue: true, coerce: (b, v) => (((BarPopupButton)b).VariantSize != VariantSize.Collapsed) && v));

            // The handlers from here on fire only on changes; the constructor sets the initial
            // pseudo-classes.
            HasLabelProperty.Changed.AddClassHandler<BarPopupButton>((x, e) => x.OnVariantRelatedPropertyChanged());
            IconResolvedProperty.Changed.AddClassHandler<BarPopupButton>((x, e) => x.OnVariantRelatedPropertyChanged());
            VariantSizeProperty.Changed.AddClassHandler<BarPopupButton>((x, e) => x.OnVariantRelatedPropertyChanged());
            BarControlService.ItemLayoutOrientationProperty.Changed.AddClassHandler<BarPopupButton>(
                (x, e) => x.OnVariantRelatedPropertyChanged());
            // A layout mode switch can call for a different icon, so re-resolution is requested
            // without forcing it.
            Ribbon.LayoutModeProperty.Changed.AddClassHandler<BarPopupButton>((x, e) => {
                 BarControlService.RequestCoerceIconResolvedPropertyValue(x, force: false);
            });

            ScreenTipService.ConfigureScreenTipProperties<BarPopupButton>();
        }

        public BarPopupButton()
        {
            // Runs the Key coercion once so the coerced value is in place before anything sets
            // Key.
            this.CoerceValue(KeyProperty);

            // Class handlers run only on changes, so the pseudo-classes are set here for the
            // default values.
            OnVariantRelatedPropertyChanged();
        }

        /// <summary>
        /// Gets the number of steps that can be made toward variant size transitions.
        /// </summary>
        /// <param name="variantSize">The variant size to ask for.</param>
        /// <returns>The number of variant size transition steps supported.</returns>
        int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize)
            => 1;

        /// <summary>
        /// Gets a value indicating whether the specified variant size is supported.
        /// </summary>
        /// <param name="container">The container asking for the variant size information.</param>
        /// <param name="variantSize">The variant size to ask about.</param>
        /// <returns>
        /// <c>true</c> if the <paramref name="variantSize">variant size</paramref> is supported; otherwise, <c>false</c>
        /// .
        /// </returns>
        bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize)
        {
            // Outside the Simplified layout mode, including when the container is null or not an
            // AvaloniaObject, any size above Collapsed is accepted. This relies on Collapsed
            // ordering below the real sizes.
            if (!((container as AvaloniaObject) is { } containerBase && Ribbon.GetLayoutMode(containerBase) == RibbonLayoutMode.Simplified)) {
                return variantSize > VariantSize.Collapsed;
            }

            // Handle ToolBar item...
            return BarControlService.IsToolBarVariantSizeSupportedByBehavior(
                this.ToolBarItemCollapseBehavior, this.ToolBarItemVariantBehavior, variantSize);
        }

        /// <summary>
        /// Returns the desired size of the item if it were in the specified <see cref="VariantSize">variant size</see>
        /// .
        /// </summary>
        /// <param name="container">The container asking for the variant size information.</param>
        /// <param name="availableSize">The available size that the parent can give to the child.</param>
        /// <returns>The desired size of the item.</returns>
        Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize)
        {
            // Unlike IsVariantSizeSupported, this path requires a container, because it builds the
            // measure size.
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            // Measure now
            this.Measure(container.CreateSize(double.PositiveInfinity,
                container.GetSizeAscent(availableSize)));
            // The measure used unlimited length and the container's ascent, so this is the natural
            // length. The item keeps this measure until layout measures it again.
            return this.DesiredSize;
        }

        /// <summary>
        /// Gets or sets the index of the current variant size step for this item.
        /// </summary>
        /// <value>The index of the current variant size step for this item.</value>
        int IVariantSizeItem.VariantStepIndex
        {
            // With one step the index is always 0, and assignments are ignored.
            get => 0;
            set { }
        }

        private void OnVariantRelatedPropertyChanged()
        {
            VariantSize variantSize = this.VariantSize;
            this.PseudoClasses.SetWorkaround(":variant-small", variantSize == VariantSize.Small);
            this.PseudoClasses.SetWorkaround(":variant-medium", variantSize == VariantSize.Medium);
            this.PseudoClasses.SetWorkaround(":variant-large", variantSize == VariantSize.Large);

            bool hasResolvedIconWithValue = (this.IconResolved != null);
            // In the Small variant the label is hidden when an icon is available. Example: label
            // and icon with Small gives :image-only; with Large it gives :image-and-label; with no
            // icon and Small it gives :label-only.
            bool hasVisibleLabel = (this.HasLabel) && ((!hasResolvedIconWithValue) || (variantSize != VariantSize.Small));

            this.PseudoClasses.SetWorkaround(":image-and-label", hasResolvedIconWithValue && hasVisibleLabel);
            // Set whenever no label shows, even when IconResolved is null.
            this.PseudoClasses.SetWorkaround(":image-only", !hasVisibleLabel);
            this.PseudoClasses.SetWorkaround(":label-only", !hasResolvedIconWithValue && hasVisibleLabel);
            this.PseudoClasses.SetWorkaround(":layout-orientation-vertical",
                BarControlService.GetItemLayoutOrientation(this) == global::Avalonia.Layout.Orientation.Vertical);
        }

        /// <summary>
        /// Gets or sets whether this <see cref="BarPopupButton"/> should be clonable into the
        /// <see cref="RibbonQuickAccessToolBar"/> if its <see cref="Ribbon"/>'s
        /// <see cref="Ribbon.UpdateQuickAccessToolBarOnCustomization"/> is <c>true</c> and this button is contained in
        /// either a <see cref="Ribbon"/>'s <see cref="Ribbon.StatusBar"/> or a <see cref="Ribbon"/>'s
        /// <see cref="BarTabItem.ContextualGroups"/> collection.
        /// </summary>
        /// <value>
        /// <c>true</c> if this <see cref="BarPopupButton"/> should be clonable into the
        /// <see cref="RibbonQuickAccessToolBar"/>; otherwise, <c>false</c>.
        /// </value>
        public bool CanCloneToRibbonQuickAccessToolBar
        {
            get => this.GetValue<bool>(CanCloneToRibbonQuickAccessToolBarProperty);
            set => this.SetValue<bool>(CanCloneToRibbonQuickAccessToolBarProperty, value);
        }

        /// <summary>
        /// Gets the resolved icon for the <see cref="BarItemBase"/>; for example
        /// <see cref="BarItemBase.LargeIcon"/>, <see cref="BarItemBase.MediumIcon"/>,
        /// <see cref="BarItemBase.SmallIcon"/> or <see cref="BarItemBase.Icon"/> corresponding to the
        /// container's/environment's current <see cref="VariantSize"/>.
        /// </summary>
        public object? IconResolved
        {
            get => this.GetValue<object?>(IconResolvedProperty);
            private set => this.SetValue<object?>(IconResolvedProperty, value);
        }

        /// <summary>
        /// Gets or sets the keyboard gesture used to invoke the <see cref="BarButton"/>.
        /// </summary>
        public KeyGesture? InputGesture
        {
            get => this.GetValue<KeyGesture?>(InputGestureProperty);
            set => this.SetValue<KeyGesture?>(InputGestureProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the <see cref="InputGesture"/> text is to be displayed.
        /// </summary>
        /// <value>
        /// <c>true</c> if the gesture is to be displayed for menu items that have a matching <see cref="BarButton"/>;
        /// otherwise, <c>false</c>.
        /// </value>
        public bool IsInputGestureTextVisible
        {
            get => ((bool)(this.GetValue<bool>(IsInputGestureTextVisibleProperty)));
            set => this.SetValue<bool>(IsInputGestureTextVisibleProperty, value);
        }

        /// <summary>
        /// Gets or sets an optional key that identifies this instance.
        /// </summary>
        /// <remarks>
        /// Keys are used to uniquely identify items for storage in tool bars, etc. This property is required only if a
        /// key is needed for such storage, etc.
        /// </remarks>
        public string? Key
        {
            get => this.GetValue<string?>(KeyProperty);
            set => this.SetValue<string?>(KeyProperty, value);
        }

        /// <summary>
        /// Gets or sets the large icon that is a UI object used to represent the item on a button.
        /// </summary>
        /// <value>The large icon that is a UI object used to represent the item on a button.</value>
        public object? LargeIcon
        {
            get => this.GetValue<object?>(LargeIconProperty);
            set => this.SetValue<object?>(LargeIconProperty, value);
        }

        /// <summary>
        /// Gets or sets the medium icon that is a UI object used to represent the item on a button.
        /// </summary>
        /// <value>The medium icon that is a UI object used to represent the item on a button.</value>
        public object? MediumIcon
        {
            get => this.GetValue<object?>(MediumIconProperty);
            set => this.SetValue<object?>(MediumIconProperty, value);
        }

        /// <inheritdoc/>
        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            // The base call runs first so the template is applied before the icon is re-resolved.
            base.OnApplyTemplate(e);

            // During load we just want to refresh our icon, which will have updated to the current layout mode.
            if ((this.IconResolved == null) && (!this.HasLabel)) {
                // Asks only when there is neither icon nor label, so the button picks up the icon
                // for the current layout mode. It does not force a change.
                BarControlService.RequestCoerceIconResolvedPropertyValue(this, force: false);
            }
        }

        /// <summary>
        /// Returns class-specific <see cref="AutomationPeer"/> implementations for the automation infrastructure.
        /// </summary>
        /// <returns>The class-specific <see cref="AutomationPeer"/> subclass to return.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new Automation.Peers.BarPopupButtonAutomationPeer(this);
        }

        /// <summary>
        /// Gets or sets the footer for the <see cref="BarItemBase.ScreenTip"/>.
        /// </summary>
        /// <value>The footer for the <see cref="BarItemBase.ScreenTip"/>; otherwise, <c>null</c>.</value>
        public object? ScreenTipFooter
        {
            get => this.GetValue<object?>(ScreenTipFooterProperty);
            set => this.SetValue<object?>(ScreenTipFooterProperty, value);
        }

        /// <summary>
        /// Gets or sets the header for the <see cref="BarItemBase.ScreenTip"/>.
        /// </summary>
        /// <value>The header for the <see cref="BarItemBase.ScreenTip"/>; otherwise, <c>null</c>.</value>
        public object? ScreenTipHeader
        {
            get => this.GetValue<object?>(ScreenTipHeaderProperty);
            set => this.SetValue<object?>(ScreenTipHeaderProperty, value);
        }

        /// <summary>
        /// Gets or sets the small icon that is a UI object used to represent the item on a button.
        /// </summary>
        /// <value>The small icon that is a UI object used to represent the item on a button.</value>
        public object? SmallIcon
        {
            get => this.GetValue<object?>(SmallIconProperty);
            set => this.SetValue<object?>(SmallIconProperty, value);
        }

        /// <summary>
        /// Gets or sets the title of the item.
        /// </summary>
        /// <value>
        /// The title of the item.
        /// </value>
        public string? Title
        {
            get => this.GetValue<string?>(TitleProperty);
            set => this.SetValue<string?>(TitleProperty, value);
        }

        /// <summary>
        /// Gets or sets the behavior that determines how this item is collapsed when its parent tool bar
        /// collapses.
        /// </summary>
        /// <value>The behavior that determines how this item is collapsed when its parent tool bar collapses.</value>
        public ItemCollapseBehavior ToolBarItemCollapseBehavior
        {
            get => this.GetValue<ItemCollapseBehavior>(ToolBarItemCollapseBehaviorProperty);
            set => this.SetValue<ItemCollapseBehavior>(ToolBarItemCollapseBehaviorProperty, value);
        }

        /// <summary>
        /// Gets or sets the behavior that determines how this item varies in size when its parent tool bar
        /// varies size.
        /// </summary>
        /// <value>The behavior that determines how this item varies in size when its parent tool bar varies size.</value>
        public ItemVariantBehavior ToolBarItemVariantBehavior
        {
            get => this.GetValue<ItemVariantBehavior>(ToolBarItemVariantBehaviorProperty);
            set => this.SetValue<ItemVariantBehavior>(ToolBarItemVariantBehaviorProperty, value);
        }

        /// <summary>
        /// Returns a <see langword="string"/> that represents the current <see cref="object"/>.
        /// </summary>
        /// <returns>A <see langword="string"/> that represents the current <see cref="object"/>.</returns>
        public override string? ToString()
            => this.GetType().FullName + $"[Label='{this.Label}']";

        /// <summary>
        /// Gets or sets the variant size for this item.
        /// </summary>
        public VariantSize VariantSize
        {
            get => this.GetValue<VariantSize>(VariantSizeProperty);
            set => this.SetValue<VariantSize>(VariantSizeProperty, value);
        }
    }
}
