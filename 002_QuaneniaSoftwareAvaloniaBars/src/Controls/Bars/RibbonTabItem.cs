using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Input;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {

	/// <summary>
	/// Represents an item within a <see cref="Ribbon"/> that hosts one or more <see cref="RibbonGroup"/> items.
	/// </summary>
	[TemplatePart(Name = "PART_OverflowPresenter", Type = typeof(ScrollableOverflowPresenter))]
	[TemplatePart(Name = "PART_OverflowButton", Type = typeof(RibbonTabItemOverflowButton))]
	public class RibbonTabItem : ItemsControl, IVariantSizeItemContainer, IOrientedElement, ISupportsCoerceLabel {

		/// <summary>
		/// Provides the backing store for the <see cref="ContextualTabGroup"/> property.
		/// </summary>
		public static readonly StyledProperty<RibbonContextualTabGroup> ContextualTabGroupProperty = AvaloniaProperty.Register<RibbonTabItem, RibbonContextualTabGroup>(nameof(ContextualTabGroup));

		/// <summary>
		/// Provides the backing store for the <see cref="ContextualTabGroupKey"/> property.
		/// </summary>
		public static readonly StyledProperty<string> ContextualTabGroupKeyProperty = AvaloniaProperty.Register<RibbonTabItem, string>(nameof(ContextualTabGroupKey));

		/// <summary>
		/// Provides the backing store for the <see cref="ControlVariants"/> property.
		/// </summary>
		public static readonly StyledProperty<VariantCollection> ControlVariantsProperty = AvaloniaProperty.Register<RibbonTabItem, VariantCollection>(nameof(ControlVariants));

		/// <summary>
		/// Provides the backing store for the <see cref="GroupLabelMode"/> property.
		/// </summary>
		public static readonly StyledProperty<RibbonGroupLabelMode> GroupLabelModeProperty = Ribbon.GroupLabelModeProperty.AddOwner<RibbonTabItem>();

		/// <summary>
		/// Provides the backing store for the <see cref="GroupVariants"/> property.
		/// </summary>
		public static readonly StyledProperty<VariantCollection> GroupVariantsProperty = AvaloniaProperty.Register<RibbonTabItem, VariantCollection>(nameof(GroupVariants));

		/// <summary>
		/// Provides the backing store for the <see cref="HeaderToolTip"/> property.
		/// </summary>
		public static readonly StyledProperty<object> HeaderToolTipProperty = AvaloniaProperty.Register<RibbonTabItem, object>(nameof(HeaderToolTip));

		/// <summary>
		/// Provides the backing store for the <see cref="IsFirstTabInContextualTabGroup"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> IsFirstTabInContextualTabGroupProperty = AvaloniaProperty.Register<RibbonTabItem, bool>(nameof(IsFirstTabInContextualTabGroup));

		/// <summary>
		/// Provides the backing store for the <see cref="IsLastTabInContextualTabGroup"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> IsLastTabInContextualTabGroupProperty = AvaloniaProperty.Register<RibbonTabItem, bool>(nameof(IsLastTabInContextualTabGroup));

		/// <summary>
		/// Provides the backing store for the <see cref="IsOverflowButtonVisible"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> IsOverflowButtonVisibleProperty = AvaloniaProperty.Register<RibbonTabItem, bool>(nameof(IsOverflowButtonVisible));

		/// <summary>
		/// Provides the backing store for the <see cref="IsSelected"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> IsSelectedProperty = SelectingItemsControl.IsSelectedProperty.AddOwner<RibbonTabItem>();

		/// <summary>
		/// Provides the backing store for the <see cref="Key"/> property.
		/// </summary>
		public static readonly StyledProperty<string> KeyProperty = BarControlService.KeyProperty.AddOwner<RibbonTabItem>();

		/// <summary>
		/// Provides the backing store for the <see cref="KeyTipText"/> property.
		/// </summary>
		public static readonly StyledProperty<string> KeyTipTextProperty = AvaloniaProperty.Register<RibbonTabItem, string>(nameof(KeyTipText), validate: KeyTipService.ValidateKeyTipTextPropertyValue);

		/// <summary>
		/// Provides the backing store for the <see cref="Label"/> property.
		/// </summary>
		public static readonly StyledProperty<string> LabelProperty = BarControlService.LabelProperty.AddOwner<RibbonTabItem>();

		/// <summary>
		/// Provides the backing store for the <see cref="LayoutMode"/> property.
		/// </summary>
		public static readonly StyledProperty<RibbonLayoutMode> LayoutModeProperty = Ribbon.LayoutModeProperty.AddOwner<RibbonTabItem>();

		/// <summary>
		/// Provides the backing store for the <see cref="OverflowButtonToolTip"/> property.
		/// </summary>
		public static readonly StyledProperty<object> OverflowButtonToolTipProperty = AvaloniaProperty.Register<RibbonTabItem, object>(nameof(OverflowButtonToolTip), SR.GetString(SRName.UIRibbonTabItemOverflowButtonText));

		/// <summary>
		/// Provides the backing store for the <see cref="Ribbon"/> property.
		/// </summary>
		public static readonly StyledProperty<IRootBarControl> RibbonProperty = BarControlService.RootBarControlProperty.AddOwner<RibbonTabItem>();

		/// <summary>
		/// Provides the backing store for the <see cref="Title"/> property.
		/// </summary>
		public static readonly StyledProperty<string> TitleProperty = BarControlService.TitleProperty.AddOwner<RibbonTabItem>();

		/// <summary>
		/// A helper class for maintaining variant size item container state.
		/// </summary>
		private VariantSizeItemContainerHelper? variantSizeItemContainerHelper;

		/// <summary>
		/// A value indicating the control has been loaded.
		/// </summary>
		private bool isLoaded;

		/// <summary>
		/// The overflow button for the tab item.
		/// </summary>
		private RibbonTabItemOverflowButton? overflowButton;

		/// <summary>
		/// The overflow presenter for the tab item.
		/// </summary>
		private ScrollableOverflowPresenter? overflowPresenter;

		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonTabItem"/> class.
		/// </summary>
		public RibbonTabItem() {
			// Runs in the constructor, so every instance, including derived types, goes through
			// this check when it is created.
			AssemblyInfo.Instance.ValidateLicense(this);
		}

		/// <summary>
		/// Initializes static members of the <see cref="RibbonTabItem"/> class.
		/// </summary>
		static RibbonTabItem() {
			// Class handlers are registered once per type. Each one forwards the change to the
			// instance that raised it.
			ContextualTabGroupKeyProperty.Changed.AddClassHandler<RibbonTabItem>((x, e) => x.OnContextualTabGroupKeyChanged());
			ContextualTabGroupProperty.Changed.AddClassHandler<RibbonTabItem>((x, e) => x.OnContextualTabGroupChanged());
			ControlVariantsProperty.Changed.AddClassHandler<RibbonTabItem>((x, e) => x.InvalidateVariantsIfLoaded());
			GroupVariantsProperty.Changed.AddClassHandler<RibbonTabItem>((x, e) => x.InvalidateVariantsIfLoaded());
			IsSelectedProperty.Changed.AddClassHandler<RibbonTabItem>((x, e) => x.OnIsSelectedChanged());
			// A tab that belongs to a contextual tab group takes its visibility from that group,
			// whatever value was set locally. A tab with no group keeps the base value. Changing
			// ContextualTabGroup therefore has to re-coerce this property.
			IsVisibleProperty.OverrideMetadata<RibbonTabItem>(new StyledPropertyMetadata<bool>(coerce: OnCoerceIsVisible));
			IsVisibleProperty.Changed.AddClassHandler<RibbonTabItem>((x, e) => x.OnIsVisibleChanged());
			// Each tab defaults to being a key tip boundary, so its key tips are scoped separately
			// from the rest of the ribbon.
			KeyTipService.IsKeyTipBoundaryProperty.OverrideDefaultValue<RibbonTabItem>(true);
			LayoutModeProperty.Changed.AddClassHandler<RibbonTabItem>((x, e) => x.InvalidateVariantsIfLoaded());
			// The ribbon is needed to resolve ContextualTabGroupKey. When the tab moves to another
			// ribbon, the group is looked up again.
			RibbonProperty.Changed.AddClassHandler<RibbonTabItem>((x, e) => x.OnRibbonChanged());
		}

		#region Non-Public members

		/// <summary>
		/// Tab content always lays out horizontally.
		/// </summary>
		Orientation IOrientedElement.Orientation => Orientation.Horizontal;

		/// <summary>
		/// <see cref="IVariantSizeItemContainer"/>
		/// </summary>
		bool IVariantSizeItemContainer.HasOverflowedItems {
			// The variant sizing helper reports overflow through this property, which drives the
			// overflow button's visibility.
			get => IsOverflowButtonVisible;
			set => IsOverflowButtonVisible = value;
		}

		/// <summary>
		/// <see cref="IVariantSizeItemContainer"/>
		/// </summary>
		IEnumerable<IVariantSizeItem> IVariantSizeItemContainer.Items {
			get {
				// In Simplified mode each group is followed by its contained sizable items, so
				// control variants can size individual controls. In other modes only the groups
				// are yielded. Indexes whose container is not a RibbonGroup, and null contained
				// items, are skipped.
				var isSimplified = (LayoutMode == RibbonLayoutMode.Simplified);
				for (var index = 0; index < Items.Count; index++) {
					if (ContainerFromIndex(index) is RibbonGroup ribbonGroup) {
						yield return ribbonGroup;

						if (isSimplified) {
							foreach (IVariantSizeItem containedItem in ribbonGroup.GetContainedVariantSizeItems()) {
								if (containedItem != null)
									yield return containedItem;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// <see cref="IVariantSizeItemContainer"/>
		/// </summary>
		IEnumerable<IVariant> IVariantSizeItemContainer.Variants => LayoutMode != RibbonLayoutMode.Simplified ? GroupVariants : ControlVariants;

		/// <summary>
		/// <see cref="IVariantSizeItemContainer"/>
		/// </summary>
		Size IVariantSizeItemContainer.ApplyVariantSizing(Size availableSize) => VariantSizeItemContainerHelper.ApplyVariantSizing(availableSize);

		/// <summary>
		/// Called when <see cref="AvaloniaObject.GetValue{T}"/> is coercing <see cref="Visual.IsVisible"/>.
		/// </summary>
		private static bool OnCoerceIsVisible(AvaloniaObject d, bool baseValue) => d is not RibbonTabItem ribbonTabItem || ribbonTabItem.ContextualTabGroup == null ? baseValue : ribbonTabItem.ContextualTabGroup.IsVisible;

		/// <summary>
		/// Called when the layout has been invalidated.
		/// </summary>
		private void OnLayoutInvalidated() {
			// Measure is invalidated along the visual path up to this tab, so a re-measure picks
			// up the new variant state.
			ItemsHostPanel.InvalidateMeasureForVisualAncestorPath<RibbonTabItem>(true);
		}

		/// <summary>
		/// Invalidates variant state if loaded.
		/// </summary>
		internal void InvalidateVariantsIfLoaded() {
			// The field is never cleared in this class, so invalidation continues after the
			// control is unloaded. Before the first load, changes are ignored and the cache is
			// simply built later.
			if (isLoaded || IsLoaded) {
				// The cache is cleared before the layout is invalidated, so the next measure
				// recalculates variants instead of reusing stale results.
				VariantSizeItemContainerHelper.InvalidateCache();
				OnLayoutInvalidated();
			}
		}

		/// <summary>
		/// Gets the tab's hosting panel.
		/// </summary>
		internal RibbonTabItemPanel? ItemsHostPanel => ItemsPanelRoot as RibbonTabItemPanel;

		/// <summary>
		/// Called when the contextual tab group attached to this tab has changed.
		/// </summary>
		private void OnContextualTabGroupChanged() {
			// Re-coerce the visibility since it depends on the contextual tab group
			CoerceValue(Visual.IsVisibleProperty);
		}

		/// <summary>
		/// Called when the contextual tab group key has changed.
		/// </summary>
		private void OnContextualTabGroupKeyChanged() => Ribbon?.RequestUpdateContextualTabGroups();

		/// <summary>
		/// Called when the <see cref="IsSelected"/> property has changed.
		/// </summary>
		private void OnIsSelectedChanged() {
			if (Ribbon != null) {
				// Notification waits until Loaded priority. The conditions are checked again when
				// it runs, because by then the tab may have been deselected, detached, or already
				// recorded as the ribbon's selected tab.
				var selectedTabItemChangedAction = (Action)(() => {
					// The SelectedTabItem check stops the ribbon from being notified again about a
					// tab it already treats as selected.
					if (IsSelected && (Ribbon != null) && (Ribbon.SelectedTabItem != this)) {
						var tabHeader = Ribbon.GetTabHeaderForTabItem(this);
						if (tabHeader != null)
							Ribbon.NotifyTabHeaderSelected(tabHeader, 1);
					}
				});
				Dispatcher.UIThread.InvokeAsync(selectedTabItemChangedAction, DispatcherPriority.Loaded);
			}

			// When a tab is deselected its panels drop their animation state, so the next time it
			// is shown its first arrange does not animate.
			if (!IsSelected)
				ResetAnimationState();
		}

		/// <summary>
		/// Called when the <see cref="Visual.IsVisible"/> property has changed.
		/// </summary>
		private void OnIsVisibleChanged() {
			// If not visible and this is the selected tab, then select another one
			if (!IsVisible && IsSelected)
				Ribbon?.SelectFirstTab();
		}

		/// <summary>
		/// Called when the owning ribbon has changed.
		/// </summary>
		private void OnRibbonChanged() => UpdateContextualTabGroupFromKey();

		#endregion

		#region Helper members

		/// <summary>
		/// Gets the overflow button in the template.
		/// </summary>
		internal RibbonTabItemOverflowButton? OverflowButton {
			get => this.overflowButton;
			private set => this.overflowButton = value;
		}

		/// <summary>
		/// Gets the overflow presenter in the template.
		/// </summary>
		internal ScrollableOverflowPresenter? OverflowPresenter {
			get => this.overflowPresenter;
			private set => this.overflowPresenter = value;
		}

		/// <summary>
		/// Resets the animation state so the next panel arrange has no animation.
		/// </summary>
		private void ResetAnimationState() {
			// Every AnimatedPanelBase anywhere in the visual subtree is reset, not only the direct
			// items panel.
			foreach (AnimatedPanelBase animatedPanelBase in global::Avalonia.VisualTree.VisualExtensions.GetVisualDescendants(this).OfType<AnimatedPanelBase>())
				animatedPanelBase.ResetAnimationState();
		}

		/// <summary>
		/// Gets the <see cref="Ribbon"/> parent item.
		/// </summary>
		private Ribbon? Ribbon => BarControlService.GetRootBarControl(this) as Ribbon;

		/// <summary>
		/// Updates the <see cref="ContextualTabGroup"/> from the key.
		/// </summary>
		internal void UpdateContextualTabGroupFromKey() {
			var key = ContextualTabGroupKey;
			// A null or empty key clears the group, and so does the absence of an owning ribbon.
			// The resulting ContextualTabGroup change re-coerces IsVisible.
			ContextualTabGroup = string.IsNullOrEmpty(key) ? null : Ribbon?.GetContextualTabGroup(key);
		}

		/// <summary>
		/// Gets a helper class for maintaining variant size item container state.
		/// </summary>
		private VariantSizeItemContainerHelper VariantSizeItemContainerHelper => this.variantSizeItemContainerHelper ??= new(this);

		#endregion

		#region Public Instance members

		/// <summary>
		/// Undoes the effects of the <see cref="PrepareContainerForItemOverride"/> method.
		/// </summary>
		/// <param name="container">The container element.</param>
		protected override void ClearContainerForItemOverride(Control container) {
			// This has to clear the same two properties that PrepareContainerForItemOverride
			// binds, so a recycled container keeps no link to this tab.
			BarsHelper.ClearCommonParentElementPropertyBindings(container, Ribbon.GroupLabelModeProperty, Ribbon.LayoutModeProperty);
			base.ClearContainerForItemOverride(container);
		}

		/// <summary>
		/// Gets or sets the associated <see cref="RibbonContextualTabGroup"/>.
		/// </summary>
		public RibbonContextualTabGroup? ContextualTabGroup {
			get => GetValue(ContextualTabGroupProperty);
			private set => SetValue(ContextualTabGroupProperty, value);
		}

		/// <summary>
		/// Gets or sets a key identifying the associated <see cref="RibbonContextualTabGroup"/>.
		/// </summary>
		public string? ContextualTabGroupKey {
			get => GetValue(ContextualTabGroupKeyProperty);
			set => SetValue(ContextualTabGroupKeyProperty, value);
		}

		/// <summary>
		/// Gets a <see cref="VariantCollection"/> containing <see cref="IVariant"/> objects that are used to size the <see cref="RibbonControl"/> objects within the <see cref="RibbonTabItem"/>.
		/// </summary>
		public VariantCollection? ControlVariants {
			get => GetValue(ControlVariantsProperty);
			set => SetValue(ControlVariantsProperty, value);
		}

		/// <summary>
		/// Creates or identifies the element that is used to display the given item.
		/// </summary>
		/// <param name="item">The sequence that is used to locate the item value.</param>
		/// <param name="index">The index of the item.</param>
		/// <param name="recycleKey">The recycle key.</param>
		/// <returns>A <see cref="RibbonGroup"/> in which to display the given item.</returns>
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
			var selector = BarControlService.GetItemContainerTemplateSelector(this);
			// The selector may return no container, and a selector may not be set at all. In both
			// cases a plain RibbonGroup is used.
			return (selector != null ? BarsHelper.CreateItemsControlContainer(selector, this, item) : null) ?? new RibbonGroup();
		}

		/// <summary>
		/// Gets or sets the <see cref="RibbonGroupLabelMode"/> for child <see cref="RibbonGroup"/> controls.
		/// </summary>
		public RibbonGroupLabelMode GroupLabelMode {
			get => GetValue(GroupLabelModeProperty);
			private set => SetValue(GroupLabelModeProperty, value);
		}

		/// <summary>
		/// Gets a <see cref="VariantCollection"/> containing <see cref="IVariant"/> objects that are used to size the <see cref="RibbonGroup"/> objects within the <see cref="RibbonTabItem"/>.
		/// </summary>
		public VariantCollection? GroupVariants {
			get => GetValue(GroupVariantsProperty);
			set => SetValue(GroupVariantsProperty, value);
		}

		/// <summary>
		/// Gets or sets the content displayed in a <see cref="ToolTip"/> when hovering over the <see cref="RibbonTabItem"/>.
		/// </summary>
		public object? HeaderToolTip {
			get => GetValue(HeaderToolTipProperty);
			set => SetValue(HeaderToolTipProperty, value);
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="RibbonTabItem"/> is the first tab within a <see cref="RibbonContextualTabGroup"/>.
		/// </summary>
		public bool IsFirstTabInContextualTabGroup {
			get => GetValue(IsFirstTabInContextualTabGroupProperty);
			internal set => SetValue(IsFirstTabInContextualTabGroupProperty, value);
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonTabItem"/> is the last tab within a <see cref="RibbonContextualTabGroup"/>.
		/// </summary>
		public bool IsLastTabInContextualTabGroup {
			get => GetValue(IsLastTabInContextualTabGroupProperty);
			internal set => SetValue(IsLastTabInContextualTabGroupProperty, value);
		}

		/// <summary>
		/// Gets a value indicating whether the overflow button is visible.
		/// </summary>
		public bool IsOverflowButtonVisible {
			get => GetValue(IsOverflowButtonVisibleProperty);
			private set => SetValue(IsOverflowButtonVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="RibbonTabItem"/> is selected.
		/// </summary>
		public bool IsSelected {
			get => GetValue(IsSelectedProperty);
			set => SetValue(IsSelectedProperty, value);
		}

		/// <summary>
		/// Gets or sets a key identifying the <see cref="RibbonTabItem"/>.
		/// </summary>
		public string? Key {
			get => GetValue<string>(KeyProperty);
			set => SetValue(KeyProperty, value);
		}

		/// <summary>
		/// Gets or sets the <see cref="RibbonTabItem"/> key tip text.
		/// </summary>
		public string? KeyTipText {
			get => GetValue(KeyTipTextProperty);
			set => SetValue(KeyTipTextProperty, value);
		}

		/// <summary>
		/// Gets or sets the label text displayed within the <see cref="RibbonTabItem"/>.
		/// </summary>
		public string? Label {
			get => GetValue<string>(LabelProperty);
			set => SetValue(LabelProperty, value);
		}

		/// <summary>
		/// Gets the <see cref="RibbonLayoutMode"/> for the control.
		/// </summary>
		public RibbonLayoutMode LayoutMode {
			get => GetValue(LayoutModeProperty);
			private set => SetValue(LayoutModeProperty, value);
		}

		/// <summary>
		/// Determines if the specified item is (or is eligible to be) its own container.
		/// </summary>
		/// <param name="item">The sequence to check.</param>
		/// <param name="index">The index.</param>
		/// <param name="recycleKey">When this method returns, contains the recycle key.</param>
		/// <returns>true if the given item is its own container; otherwise false.</returns>
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
			// Non-visual items such as data objects get a container and share the default recycle
			// key. Visual items act as their own container and are not recycled.
			if (item is not Visual) {
				recycleKey = DefaultRecycleKey;
				return true;
			}

			recycleKey = null;
			return false;
		}

		/// <summary>
		/// Invoked when the template is applied.
		/// </summary>
		/// <param name="e">The args for the event.</param>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
			base.OnApplyTemplate(e);
			// NameScope.Get throws when a name is missing, so the template must define both parts.
			OverflowButton = e.NameScope.Get<RibbonTabItemOverflowButton>("PART_OverflowButton");
			OverflowPresenter = e.NameScope.Get<ScrollableOverflowPresenter>("PART_OverflowPresenter");
		}

		/// <summary>
		/// Called when an automation peer needs to be created.
		/// </summary>
		protected override AutomationPeer OnCreateAutomationPeer() => new QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers.RibbonTabItemAutomationPeer(this);

		/// <summary>
		/// Called after the <see cref="Visual"/> receives a <see cref="Control.LoadedEvent"/>.
		/// </summary>
		/// <param name="e">A <see cref="RoutedEventArgs"/> that contains event data.</param>
		protected override void OnLoaded(RoutedEventArgs e) {
			base.OnLoaded(e);
			// This is set after the base handler has run. From here on, variant changes invalidate
			// the layout.
			this.isLoaded = true;
		}

		/// <summary>
		/// Gets or sets the overflow button tool tip.
		/// </summary>
		public object? OverflowButtonToolTip {
			get => GetValue(OverflowButtonToolTipProperty);
			set => SetValue(OverflowButtonToolTipProperty, value);
		}

		/// <summary>
		/// Prepares the specified element to display the specified item.
		/// </summary>
		/// <param name="container">The element that is used to display the given item.</param>
		/// <param name="item">The item that is being displayed.</param>
		/// <param name="index">The index of the item.</param>
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
			// Child groups inherit GroupLabelMode and LayoutMode from this tab through these
			// bindings. ClearContainerForItemOverride removes them again.
			BarsHelper.BindToCommonPropertiesFromParentElement(container, this, Ribbon.GroupLabelModeProperty, Ribbon.LayoutModeProperty);
			base.PrepareContainerForItemOverride(container, item, index);
		}

		/// <summary>
		/// Gets or sets the tab group label text.
		/// </summary>
		public string? Title {
			get => GetValue<string>(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		/// <summary>
		/// Provides a String representation of the element.
		/// </summary>
		/// <returns>
		/// The label text.
		/// </returns>
		public override string ToString() => GetType().FullName + @"[Label='" + Label + @"']";

		#endregion

	}

}
