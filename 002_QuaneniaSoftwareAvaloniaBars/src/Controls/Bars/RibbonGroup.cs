using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Represents a logical grouping of controls on the <see cref="Ribbon"/>.
	/// </summary>
	[
		ToolboxItem(false),
		TemplatePart("PART_CollapsedButton", typeof(RibbonGroupCollapsedButton)),
		TemplatePart("PART_ExpandedControl", typeof(Control)),
		TemplatePart("PART_InlineContentHost", typeof(Decorator)),
		TemplatePart("PART_LauncherButtonPresenter", typeof(ContentPresenter)),
		TemplatePart("PART_PopupContentHost", typeof(Decorator)),
		PseudoClasses(new string[] {
			":layout-mode-classic",
			":layout-mode-simplified",
			":variant-collapsed",
			":variant-large",
			":variant-medium",
			":variant-small"
		})
	]
	public class RibbonGroup : ItemsControl, ISubContainerVariantSizeItem, IVariantSizeItem, ISupportsCoerceLabel {

		private RibbonGroupCollapsedButton? collapsedButton = null;
		private Control? expandedControl = null;
		private ContentPresenter? launcherButtonPresenter = null;
		private Decorator? popupContentHost = null;
		private Decorator? inlineContentHost = null;

		// Kept non-negative by the VariantStepIndex setter.
		private int variantStepIndex = 0;
		private bool isLauncherButtonGenerated = false;

		/// <summary>
		/// Identifies the <see cref="CanAutoCollapse"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> CanAutoCollapseProperty =
			AvaloniaProperty.Register<RibbonGroup, bool>(nameof(CanAutoCollapse), true);

		/// <summary>
		/// Identifies the <see cref="CanCloneToRibbonQuickAccessToolBar"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> CanCloneToRibbonQuickAccessToolBarProperty =
			BarControlService.CanCloneToRibbonQuickAccessToolBarProperty.AddOwner<RibbonGroup>(new StyledPropertyMetadata<bool>(defaultValue: true));

		/// <summary>
		/// Identifies the <see cref="ChildOverflowTarget"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<RibbonGroupChildOverflowTarget> ChildOverflowTargetProperty =
			AvaloniaProperty.Register<RibbonGroup, RibbonGroupChildOverflowTarget>(nameof(ChildOverflowTarget), RibbonGroupChildOverflowTarget.Tab);

		/// <summary>
		/// Identifies the <see cref="CollapsedButtonKeyTipText"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<string?> CollapsedButtonKeyTipTextProperty =
			AvaloniaProperty.Register<RibbonGroup, string?>(nameof(CollapsedButtonKeyTipText), coerce: delegate (AvaloniaObject obj, string? value) {
				// A failed coercion keeps the raw value. A successful one is prefixed with "Z"
				// only when non-empty, so a null or empty result passes through unchanged.
				if (KeyTipService.TryCoerceKeyTipTextPropertyValue(obj, value, false, out string? result)) {
					if (!string.IsNullOrEmpty(result))
						return "Z" + result;
					return result;
				}
				return value;
			});

		/// <summary>
		/// Identifies the <see cref="CollapsedButtonToolTip"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<object?> CollapsedButtonToolTipProperty =
			AvaloniaProperty.Register<RibbonGroup, object?>(nameof(CollapsedButtonToolTip));


		/// <summary>
		/// Identifies the <see cref="GroupLabelMode"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<RibbonGroupLabelMode> GroupLabelModeProperty =
			Ribbon.GroupLabelModeProperty.AddOwner<RibbonGroup>();

		/// <summary>
		/// Identifies the <see cref="IsAnimationEnabled"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsAnimationEnabledProperty =
			ThemeProperties.IsAnimationEnabledProperty.AddOwner<RibbonGroup>(new StyledPropertyMetadata<bool>(true, coerce: (b, c) => {
				// The requested value is copied to IsPopupPresenterAnimationEnabled before any
				// override. The popup presenter keeps the caller's setting while the group itself
				// reports false whenever it is Collapsed.
				if (b is RibbonGroup control) {
					control.IsPopupPresenterAnimationEnabled = c;
					// VariantSize changes do not re-run this coercion by themselves;
					// OnVariantSizeChanged calls CoerceValue to refresh it.
					if (control.VariantSize == VariantSize.Collapsed)
						return false;
				}
				return c;
			}));

		/// <summary>
		/// Identifies the <see cref="IsOverflowButtonVisible"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsOverflowButtonVisibleProperty =
			AvaloniaProperty.Register<RibbonGroup, bool>(nameof(IsOverflowButtonVisible), defaultValue: false);

		/// <summary>
		/// Identifies the <see cref="IsPopupOpen"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsPopupOpenProperty =
			AvaloniaProperty.Register<RibbonGroup, bool>(nameof(IsPopupOpen), defaultValue: false);

		/// <summary>
		/// Identifies the <see cref="IsPopupPresenterAnimationEnabled"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsPopupPresenterAnimationEnabledProperty =
			AvaloniaProperty.Register<RibbonGroup, bool>(nameof(IsPopupPresenterAnimationEnabled), defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="Key"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<string?> KeyProperty =
			BarControlService.KeyProperty.AddOwner<RibbonGroup>();

		/// <summary>
		/// Identifies the <see cref="Label"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<string?> LabelProperty =
			BarControlService.LabelProperty.AddOwner<RibbonGroup>();

		/// <summary>
		/// Identifies the <see cref="LargeIcon"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<object?> LargeIconProperty =
			BarControlService.LargeIconProperty.AddOwner<RibbonGroup>();

		/// <summary>
		/// Identifies the <see cref="LauncherButton"/> avalonia property.
		/// </summary>
		internal static readonly StyledProperty<RibbonGroupLauncherButton?> LauncherButtonProperty =
			AvaloniaProperty.Register<RibbonGroup, RibbonGroupLauncherButton?>(nameof(LauncherButton));

		/// <summary>
		/// Identifies the <see cref="LauncherButtonContent"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<object?> LauncherButtonContentProperty =
			AvaloniaProperty.Register<RibbonGroup, object?>(nameof(LauncherButtonContent));

		/// <summary>
		/// Identifies the <see cref="LayoutMode"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<RibbonLayoutMode> LayoutModeProperty =
			Ribbon.LayoutModeProperty.AddOwner<RibbonGroup>();

		/// <summary>
		/// Identifies the <see cref="OverflowButtonToolTip"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<object?> OverflowButtonToolTipProperty =
			AvaloniaProperty.Register<RibbonGroup, object?>(nameof(OverflowButtonToolTip), defaultValue: SR.GetString(SRName.UIRibbonGroupOverflowButtonText));

		/// <summary>
		/// Identifies the <see cref="SeparatorBrush"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<IBrush?> SeparatorBrushProperty =
			AvaloniaProperty.Register<RibbonGroup, IBrush?>(nameof(SeparatorBrush));

		/// <summary>
		/// Identifies the <see cref="SmallIcon"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<object?> SmallIconProperty =
			BarControlService.SmallIconProperty.AddOwner<RibbonGroup>();

		/// <summary>
		/// Identifies the <see cref="Title"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<string?> TitleProperty =
			BarControlService.TitleProperty.AddOwner<RibbonGroup>();

		/// <summary>
		/// Identifies the <see cref="VariantSize"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<VariantSize> VariantSizeProperty =
			BarControlService.VariantSizeProperty.AddOwner<RibbonGroup>(new StyledPropertyMetadata<VariantSize>(VariantSize.Large));

		/// <summary>
		/// Initializes the class.
		/// </summary>
		static RibbonGroup() {
			AffectsRender<RibbonGroup>(SeparatorBrushProperty);
			Visual.IsVisibleProperty.OverrideMetadata<RibbonGroup>(new StyledPropertyMetadata<bool>(coerce: CoerceIsVisible));

			// Changing the overflow target alters how children are measured, so the panel is
			// remeasured and redrawn.
			ChildOverflowTargetProperty.Changed.AddClassHandler<RibbonGroup>((x, e) => x.InvalidateItemsHostPanel());
			// Label changes re-run key tip coercion, so the collapsed button's key tip text is
			// recomputed.
			LabelProperty.Changed.AddClassHandler<RibbonGroup>((x, e) => x.CoerceValue(CollapsedButtonKeyTipTextProperty));
			LauncherButtonProperty.Changed.AddClassHandler<RibbonGroup>((x, e) => x.OnLauncherButtonChanged(e));
			// The launcher button is regenerated whenever its content or the item container
			// template selector changes.
			LauncherButtonContentProperty.Changed.AddClassHandler<RibbonGroup>((x, e) => x.UpdateLauncherButtonFromLauncherButtonContentIfNeeded());
			LayoutModeProperty.Changed.AddClassHandler<RibbonGroup>((x, e) => x.OnLayoutModePropertyChanged());
			VariantSizeProperty.Changed.AddClassHandler<RibbonGroup>((x, e) => x.OnVariantSizePropertyChanged(e));
			BarControlService.ItemContainerTemplateSelectorProperty.Changed.AddClassHandler<RibbonGroup>((x, e) => x.UpdateLauncherButtonFromLauncherButtonContentIfNeeded());

			// Direct and bubble routing lets the group handle key tip events raised by its
			// descendants as well as its own.
			KeyTipService.KeyTipInvokedEvent.AddClassHandler<RibbonGroup>(OnKeyTipInvoked_Handler, RoutingStrategies.Direct | RoutingStrategies.Bubble);
			KeyTipService.KeyTipOpeningEvent.AddClassHandler<RibbonGroup>(OnKeyTipOpening_Handler, RoutingStrategies.Direct | RoutingStrategies.Bubble);
		}

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		public RibbonGroup() {
			AssemblyInfo.Instance.ValidateLicense(this);
			this.UpdatePseudoClasses();
		}

		/// <summary>
		/// Gets or sets whether the group can be collapsed automatically.
		/// </summary>
		public bool CanAutoCollapse {
			get => this.GetValue(RibbonGroup.CanAutoCollapseProperty);
			set => this.SetValue(RibbonGroup.CanAutoCollapseProperty, value);
		}

		/// <summary>
		/// Gets whether overflow buttons for the child control bindings exist.
		/// </summary>
		bool ISubContainerVariantSizeItem.HasOverflowedItems {
			// Overflowed children are reported through the overflow button's visibility.
			get => this.IsOverflowButtonVisible;
			set => this.IsOverflowButtonVisible = value;
		}

		// The group acts as a sub-container only in Simplified mode.
		bool ISubContainerVariantSizeItem.IsSubContainer => this.LayoutMode == RibbonLayoutMode.Simplified;

		bool ISubContainerVariantSizeItem.OverflowsToSelf => this.ShouldOverflowToSelf;

		/// <summary>
		/// Returns whether the item can be cloned to the <see cref="RibbonQuickAccessToolBar"/>.
		/// </summary>
		public bool CanCloneToRibbonQuickAccessToolBar {
			get => this.GetValue(RibbonGroup.CanCloneToRibbonQuickAccessToolBarProperty);
			set => this.SetValue(RibbonGroup.CanCloneToRibbonQuickAccessToolBarProperty, value);
		}

		/// <summary>
		/// Gets or sets where children overflow to when they are not visible.
		/// </summary>
		public RibbonGroupChildOverflowTarget ChildOverflowTarget {
			get => this.GetValue(RibbonGroup.ChildOverflowTargetProperty);
			set => this.SetValue(RibbonGroup.ChildOverflowTargetProperty, value);
		}

		/// <summary>
		/// Clears a specified control which was used as the item container
		/// in the ItemsControl.
		/// </summary>
		/// <param name="container"></param>
		protected override void ClearContainerForItemOverride(Control container) {
			// This removes the LayoutMode binding added in PrepareContainerForItemOverride, so a
			// recycled container does not keep following this group.
			BarsHelper.ClearCommonParentElementPropertyBindings(container, new AvaloniaProperty[] {
				Ribbon.LayoutModeProperty
			});

			base.ClearContainerForItemOverride(container);
		}

		/// <summary>
		/// Gets or sets the text to display in the collapsed button's key tip.
		/// </summary>
		public string? CollapsedButtonKeyTipText {
			get => this.GetValue(RibbonGroup.CollapsedButtonKeyTipTextProperty);
			set => this.SetValue(RibbonGroup.CollapsedButtonKeyTipTextProperty, value);
		}

		/// <summary>
		/// Gets or sets an object that represents the collapsed button's tooltip.
		/// </summary>
		public object? CollapsedButtonToolTip {
			get => this.GetValue(RibbonGroup.CollapsedButtonToolTipProperty);
			set => this.SetValue(RibbonGroup.CollapsedButtonToolTipProperty, value);
		}

		/// <summary>
		/// Returns container control that will be used as the item container in
		/// the ItemsControl.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="index"></param>
		/// <param name="recycleKey"></param>
		/// <returns></returns>
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
			var itemContainerTemplateSelector = BarControlService.GetItemContainerTemplateSelector(this);
			// When the selector produces no container, or there is no selector, the base container
			// is used.
			return (itemContainerTemplateSelector != null ? BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, item) : null)
				?? base.CreateContainerForItemOverride(item, index, recycleKey);
		}

		/// <summary>
		/// Gets the label mode for the control's children.
		/// </summary>
		public RibbonGroupLabelMode GroupLabelMode {
			get => this.GetValue(RibbonGroup.GroupLabelModeProperty);
			private set => this.SetValue(RibbonGroup.GroupLabelModeProperty, value);
		}

		/// <summary>
		/// Gets or sets whether animation is enabled for the control and its visual child
		/// elements.
		/// </summary>
		public bool IsAnimationEnabled {
			get => this.GetValue(RibbonGroup.IsAnimationEnabledProperty);
			set => this.SetValue(RibbonGroup.IsAnimationEnabledProperty, value);
		}

		/// <summary>
		/// Gets whether the overflow button is visible.
		/// </summary>
		public bool IsOverflowButtonVisible {
			get => this.GetValue(RibbonGroup.IsOverflowButtonVisibleProperty);
			private set => this.SetValue(RibbonGroup.IsOverflowButtonVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets the whether <see cref="RibbonGroup"/> is open and shows the
		/// popup-presentation.
		/// </summary>
		public bool IsPopupOpen {
			get => this.GetValue(RibbonGroup.IsPopupOpenProperty);
			set => this.SetValue(RibbonGroup.IsPopupOpenProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the popup presenter animation is enabled.
		/// </summary>
		public bool IsPopupPresenterAnimationEnabled {
			get => this.GetValue(RibbonGroup.IsPopupPresenterAnimationEnabledProperty);
			private set => this.SetValue(RibbonGroup.IsPopupPresenterAnimationEnabledProperty, value);
		}

		/// <summary>
		/// Gets or sets a unique key for the item.
		/// </summary>
		public string? Key {
			get => this.GetValue(RibbonGroup.KeyProperty);
			set => this.SetValue(RibbonGroup.KeyProperty, value);
		}

		/// <summary>
		/// Gets or sets the primary label text.
		/// </summary>
		public string? Label {
			get => this.GetValue(RibbonGroup.LabelProperty);
			set => this.SetValue(RibbonGroup.LabelProperty, value);
		}

		/// <summary>
		/// Gets or sets a large icon image to display next to the item's label.
		/// </summary>
		public object? LargeIcon {
			get => this.GetValue(RibbonGroup.LargeIconProperty);
			set => this.SetValue(RibbonGroup.LargeIconProperty, value);
		}

		/// <summary>
		/// Gets or sets content to be displayed in the launcher button.
		/// </summary>
		public object? LauncherButtonContent {
			get => this.GetValue(RibbonGroup.LauncherButtonContentProperty);
			set => this.SetValue(RibbonGroup.LauncherButtonContentProperty, value);
		}

		/// <summary>
		/// Gets or sets how the ribbon group presents itself independently of the parent ribbon's layout mode.
		/// </summary>
		public RibbonLayoutMode LayoutMode {
			get => this.GetValue(RibbonGroup.LayoutModeProperty);
			private set => this.SetValue(RibbonGroup.LayoutModeProperty, value);
		}

		/// <summary>
		/// Returns a value that represents whether the specified item
		/// is its own container.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="index"></param>
		/// <param name="recycleKey"></param>
		/// <returns></returns>
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
			// Visuals serve as their own containers and take no recycle key. Every other item gets
			// a container from the default recycle pool.
			if (item is Visual) {
				recycleKey = null;
				return false;
			}
			recycleKey = ItemsControl.DefaultRecycleKey;
			return true;
		}

		/// <summary>
		/// This method is invoked when the <see cref="TemplatedControl.Template"/> has been applied.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
			base.OnApplyTemplate(e);

			// Get template parts
			this.PopupContentHost = e.NameScope.Get<Decorator>("PART_PopupContentHost");
			this.ExpandedControl = e.NameScope.Get<Control>("PART_ExpandedControl");
			this.LauncherButtonPresenter = e.NameScope.Get<ContentPresenter>("PART_LauncherButtonPresenter");
			this.CollapsedButton = e.NameScope.Get<RibbonGroupCollapsedButton>("PART_CollapsedButton");
			this.InlineContentHost = e.NameScope.Get<Decorator>("PART_InlineContentHost");

			// Both updates need the template parts, so they run only after all parts are assigned.
			this.UpdateLauncherButtonFromLauncherButtonContentIfNeeded();
			this.UpdateExpandedControl();
		}

		/// <summary>
		/// Creates <see cref="AutomationPeer"/> for <see cref="OnCreateAutomationPeer"/>.
		/// </summary>
		/// <returns>A <see cref="RibbonGroupAutomationPeer"/>.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new RibbonGroupAutomationPeer(this);
		}

		/// <summary>
		/// Called before the <see cref="KeyTipService.KeyTipInvoked"/> event
		/// occurs.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
			// Only the collapsed button of a Collapsed group reacts. It opens the popup and moves
			// key tip scope into it; popping the scope closes the popup and returns focus to the
			// button.
			if ((this.collapsedButton != null) && (e.Source == this.collapsedButton)) {
				if (this.VariantSize == VariantSize.Collapsed) {
					this.IsPopupOpen = true;
					e.Handled = true;
					e.TargetScope = this.collapsedButton.GetNestedKeyTipScope();
					e.PopScopeAction = () => {
						this.IsPopupOpen = false;
						this.collapsedButton?.Focus(NavigationMethod.Tab);
					};
				}
			}
		}

		/// <summary>
		/// Called before the <see cref="KeyTipService.KeyTipOpening"/> event
		/// occurs.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
			// Because the handler also receives bubbled events, it ignores sources outside this
			// group's visual subtree.
			if ((e.Source is not Control control) || (!this.IsVisualAncestorOf(control)))
				return;

			// Combo boxes skip the type-specific placements and always use the position-based
			// placement below.
			if (control is not BarComboBox) {
				if (control is RibbonGroupLauncherButton) {
					e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipTopAtTargetBottom;
					return;
				}

				if (control is IVariantSizeItem variantSizeItem) {
					var variantSize = variantSizeItem.VariantSize;
					if ((variantSize == VariantSize.Small) || (variantSize == VariantSize.Medium)) {
						// Only buttons and popup buttons at Small or Medium are aligned to their
						// left edge. Other small or medium items still fall through to the
						// position-based vertical placement.
						if ((control is BarButton) || (control is BarPopupButtonBase)) {
							var padding = control.GetValue(Decorator.PaddingProperty);
							e.HorizontalAlignment = KeyTipHorizontalAlignment.KeyTipLeftAtTargetLeft;
							// The offset follows the control's left padding. Example: padding 4
							// gives an offset of 15.
							e.HorizontalOffset = padding.Left + 11;
						}
					}
					else if (variantSize == VariantSize.Large) {
						e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipCenterAtTargetBottom;
						e.VerticalOffset = 2;
						return;
					}
				}
				else if (control is RibbonGalleryMoreButton) {
					e.HorizontalAlignment = KeyTipHorizontalAlignment.KeyTipLeftAtTargetCenter;
					e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipTopAtTargetBottom;
					e.VerticalOffset = -2;
					return;
				}
			}

			// sizeExtent is the vertical midpoint of the control in group coordinates. When no
			// transform to this group exists it stays 0, which selects the top placement.
			double sizeExtent = 0;
			if (control.TransformToVisual(this) is Matrix transform)
				sizeExtent += transform.Transform(new Point(0, control.Bounds.Height / 2)).Y;

			// The group height is split in thirds to choose the key tip anchor. Example: height 90
			// puts midpoints below 29.7 at the top, above 59.4 at the bottom, and others at the
			// centre.
			if (sizeExtent < (this.Bounds.Height * 0.33)) {
				e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipCenterAtTargetTop;
				e.VerticalOffset = -2;
			}
			else if (sizeExtent > (this.Bounds.Height * 0.66)) {
				e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipCenterAtTargetBottom;
				e.VerticalOffset = 2;
			}
			else {
				e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipCenterAtTargetCenter;
				e.VerticalOffset = -6;
			}
		}

		/// <summary>
		/// Called when the <see cref="VariantSize"/> property has been changed.
		/// </summary>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		protected virtual void OnVariantSizeChanged(VariantSize oldValue, VariantSize newValue) {
			// Leaving Collapsed re-coerces at Loaded dispatcher priority, so IsAnimationEnabled
			// stays false until queued layout work has run. Entering Collapsed re-coerces at once,
			// turning animation off immediately.
			if (oldValue == VariantSize.Collapsed)
				Dispatcher.UIThread.InvokeAsync(() => this.CoerceValue(RibbonGroup.IsAnimationEnabledProperty), DispatcherPriority.Loaded);
			else if (newValue == VariantSize.Collapsed)
				this.CoerceValue(RibbonGroup.IsAnimationEnabledProperty);
		}

		/// <summary>
		/// Gets or sets a tooltip for the popup overflow button.
		/// </summary>
		public object? OverflowButtonToolTip {
			get => this.GetValue(RibbonGroup.OverflowButtonToolTipProperty);
			set => this.SetValue(RibbonGroup.OverflowButtonToolTipProperty, value);
		}

		/// <summary>
		/// Prepares a specified element to display a specified item.
		/// </summary>
		/// <param name="container"></param>
		/// <param name="item"></param>
		/// <param name="index"></param>
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
			// The container is validated and bound to LayoutMode first. Vertical arrangement and
			// variant size are then transferred before the base preparation runs.
			BarsHelper.ValidateContainerForDefaultContext(container);

			BarsHelper.BindToCommonPropertiesFromParentElement(container, this, new AvaloniaProperty[] {
				Ribbon.LayoutModeProperty
			});

			BarsHelper.TransferPropertyValueToControlChild<RibbonControlGroup>(container, RibbonControlGroup.CanArrangeVerticallyProperty, this.CanArrangeVertically);

			BarsHelper.TransferPropertyValueToControlChild<Control>(container, BarControlService.VariantSizeProperty, this.GetDefaultVariantSize(container));

			base.PrepareContainerForItemOverride(container, item, index);
		}

		/// <summary>
		/// Renders the visual to the specified drawing context.
		/// </summary>
		/// <param name="context">The drawing context.</param>
		public override void Render(DrawingContext context) {
			base.Render(context);

			var panel = this.ItemsHostPanel;
			if (panel is not IRenderingControl renderingControl)
				return;

			// The panel's own drawing is rendered after the base, in group coordinates. Nothing is
			// drawn when no transform to this group exists.
			if (panel.TransformToVisual(this) is Matrix m) {
				using (context.PushTransform(m))
					renderingControl.Render(context);
			}
		}

		/// <summary>
		/// Gets or sets the brush used to draw separators on non-horizontal edges of the control.
		/// </summary>
		public IBrush? SeparatorBrush {
			get => this.GetValue(RibbonGroup.SeparatorBrushProperty);
			set => this.SetValue(RibbonGroup.SeparatorBrushProperty, value);
		}

		/// <summary>
		/// Gets or sets a small icon image to display next to the item's label.
		/// </summary>
		public object? SmallIcon {
			get => this.GetValue(RibbonGroup.SmallIconProperty);
			set => this.SetValue(RibbonGroup.SmallIconProperty, value);
		}

		/// <summary>
		/// Gets or sets the title of the item.
		/// </summary>
		public string? Title {
			get => this.GetValue(RibbonGroup.TitleProperty);
			set => this.SetValue(RibbonGroup.TitleProperty, value);
		}

		/// <summary>
		/// Gets a subclass-overridable string representation of the item.
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			return this.GetType().FullName + "[Label='" + this.Label + "']";
		}

		/// <summary>
		/// Gets or sets the visual size of item.
		/// </summary>
		public VariantSize VariantSize {
			get => this.GetValue(RibbonGroup.VariantSizeProperty);
			set => this.SetValue(RibbonGroup.VariantSizeProperty, value);
		}

		/// <summary>
		/// Gets whether child control groups can arrange their items vertically.
		/// </summary>
		private bool CanArrangeVertically => this.LayoutOrientation == Orientation.Vertical;

		/// <summary>
		/// Coerces the <see cref="Visual.IsVisibleProperty"/> value.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		private static bool CoerceIsVisible(AvaloniaObject obj, bool value) {
			// A Collapsed group in Simplified mode is always hidden, whatever IsVisible was set
			// to. In Classic mode the collapsed button is shown instead.
			if ((obj is RibbonGroup control) && (control.LayoutMode == RibbonLayoutMode.Simplified) && (control.VariantSize == VariantSize.Collapsed))
				return false;
			return value;
		}

		/// <summary>
		/// Closes the popup when the group is not collapsed.
		/// </summary>
		private void UpdateIsPopupOpen() {
			if (this.VariantSize != VariantSize.Collapsed)
				this.IsPopupOpen = false;
		}

		/// <summary>
		/// Gets the set of all <see cref="IVariantSizeItem"/> items that are within
		/// the specified <see cref="RibbonGroup"/>.
		/// </summary>
		/// <returns></returns>
		internal IEnumerable<IVariantSizeItem> GetContainedVariantSizeItems() {
			return GetContainedVariantSizeItemsInternal(this);
		}

		/// <summary>
		/// Gets the set of all <see cref="IVariantSizeItem"/> items that are within
		/// the specified item control and a descendant group.
		/// </summary>
		/// <param name="itemsControl">The item control to evaluate.</param>
		/// <returns>The child items that may be overflow candidates.</returns>
		private IEnumerable<IVariantSizeItem> GetContainedVariantSizeItemsInternal(ItemsControl itemsControl) {
			for (var index = 0; index < itemsControl.Items.Count; index++) {
				var control = itemsControl.ContainerFromIndex(index);
				// Control groups and multi-row groups are flattened recursively, so only their
				// leaf items are returned.
				if (control is RibbonControlGroup childControlGroup) {
					foreach (var item in this.GetContainedVariantSizeItemsInternal(childControlGroup))
						yield return item;
				}
				else if (control is RibbonMultiRowControlGroup childMultiRowControlGroup) {
					foreach (var item in this.GetContainedVariantSizeItemsInternal(childMultiRowControlGroup))
						yield return item;
				}
				else if ((control is IVariantSizeItem item) && (!((itemsControl != this) && (this.LayoutMode == RibbonLayoutMode.Simplified))))
					yield return item;
				else if ((control is Layoutable layoutable) && (ControlWrapperVariantSizeItem.IsSupported(layoutable)))
					yield return new ControlWrapperVariantSizeItem(layoutable);
			}
		}

		/// <summary>
		/// Gets or sets the template part for the inline presentation.
		/// </summary>
		private Decorator? InlineContentHost {
			get => this.inlineContentHost;
			set => this.inlineContentHost = value;
		}

		/// <summary>
		/// Invalidates the measure and the visual of the items host panel.
		/// </summary>
		private void InvalidateItemsHostPanel() {
			this.ItemsHostPanel.InvalidateMeasureForVisualAncestorPath<RibbonGroup>(true);
			this.ItemsHostPanel?.InvalidateVisual();
		}

		/// <summary>
		/// Gets the panel used to display the <see cref="RibbonGroup"/>'s child elements.
		/// </summary>
		internal RibbonGroupPanel? ItemsHostPanel => this.ItemsPanelRoot as RibbonGroupPanel;

		/// <summary>
		/// Gets or sets control's ribbon group launcher button.
		/// </summary>
		internal RibbonGroupLauncherButton? LauncherButton {
			get => this.GetValue(RibbonGroup.LauncherButtonProperty);
			private set => this.SetValue(RibbonGroup.LauncherButtonProperty, value);
		}

		/// <summary>
		/// Gets or sets the template part for the launcher button presenter.
		/// </summary>
		private ContentPresenter? LauncherButtonPresenter {
			get => this.launcherButtonPresenter;
			set {
				if (this.launcherButtonPresenter == value)
					return;

				this.launcherButtonPresenter = value;
			}
		}

		/// <summary>
		/// Gets the orientation in which the <see cref="RibbonGroup"/>'s child elements are arranged.
		/// </summary>
		internal Orientation LayoutOrientation => (BarControlService.GetRootBarControl(this) as Ribbon)?.LayoutMode == RibbonLayoutMode.Simplified ? Orientation.Horizontal : Orientation.Vertical;

		/// <summary>
		/// Handles the <see cref="KeyTipService.KeyTipInvokedEvent"/>.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void OnKeyTipInvoked_Handler(object? sender, RoutedEventArgs e) {
			if (sender is RibbonGroup control)
				control.OnKeyTipInvoked((KeyTipInvokedEventArgs)e);
		}

		/// <summary>
		/// Handles the <see cref="KeyTipService.KeyTipOpeningEvent"/>.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void OnKeyTipOpening_Handler(object? sender, RoutedEventArgs e) {
			if (sender is RibbonGroup control)
				control.OnKeyTipOpening((KeyTipOpeningEventArgs)e);
		}

		/// <summary>
		/// Handles when the <see cref="LauncherButton"/> changes.
		/// </summary>
		/// <param name="e"></param>
		private void OnLauncherButtonChanged(AvaloniaPropertyChangedEventArgs e) {
			if (e.OldValue is RibbonGroupLauncherButton oldLauncherButton) {
				// The old button's parent bindings are removed before the new button is bound, so
				// only one button follows this group's properties.
				BarsHelper.ClearCommonParentElementPropertyBindings(oldLauncherButton);

				// Clear data context if needed
				if (this.isLauncherButtonGenerated)
					oldLauncherButton.DataContext = null;
			}

			// Transfer properties from parent to children
			if (e.NewValue is RibbonGroupLauncherButton newLauncherButton)
				BarsHelper.BindToCommonPropertiesFromParentElement(newLauncherButton, this);
		}

		/// <summary>
		/// Handles when the <see cref="LayoutMode"/> changes.
		/// </summary>
		private void OnLayoutModePropertyChanged() {
			// A layout mode change can change CanArrangeVertically and the default child sizes, so
			// both are pushed to children again before remeasuring.
			BarsHelper.TransferPropertyValueToItemsControlChildren<RibbonControlGroup>(this, RibbonControlGroup.CanArrangeVerticallyProperty, g => this.CanArrangeVertically);
			this.UpdateChildVariantSizes();
			this.InvalidateItemsHostPanel();
			this.UpdatePseudoClasses();
		}

		/// <summary>
		/// Handles when the <see cref="VariantSize"/> changes.
		/// </summary>
		/// <param name="e"></param>
		private void OnVariantSizePropertyChanged(AvaloniaPropertyChangedEventArgs e) {
			// Child sizes, layout, popup state, pseudo-classes and hosts are all updated before
			// the virtual hook runs. Overrides therefore see the new state.
			var (oldValue, newValue) = e.GetOldAndNewValue<VariantSize>();
			this.UpdateChildVariantSizes();
			this.InvalidateItemsHostPanel();
			// The popup may stay open only while the group is Collapsed.
			this.UpdateIsPopupOpen();
			this.UpdatePseudoClasses();
			this.UpdateExpandedControl();
			this.OnVariantSizeChanged(oldValue, newValue);
		}

		/// <summary>
		/// Updates the variant size of the child controls.
		/// </summary>
		private void UpdateChildVariantSizes() {
			// Each child's variant size is reset to the default derived from this group's current
			// size and orientation.
			BarsHelper.ExecuteOnItemsControlChildren<Control>(this, c => BarControlService.SetVariantSize(c, this.GetDefaultVariantSize(c)));
		}

		/// <summary>
		/// Updates the pseudo-classes of the control.
		/// </summary>
		private void UpdatePseudoClasses() {
			var layoutMode = this.LayoutMode;
			PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":layout-mode-classic", layoutMode == RibbonLayoutMode.Classic);
			PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":layout-mode-simplified", layoutMode == RibbonLayoutMode.Simplified);

			var variantSize = this.VariantSize;
			PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":variant-collapsed", variantSize == VariantSize.Collapsed);
			PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":variant-small", variantSize == VariantSize.Small);
			PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":variant-medium", variantSize == VariantSize.Medium);
			PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":variant-large", variantSize == VariantSize.Large);
		}

		/// <summary>
		/// Update the expanded control from the <see cref="RibbonGroup"/> value.
		/// </summary>
		private void UpdateExpandedControl() {
			// A control can have only one visual parent. The expanded control is therefore
			// detached from one host before it is attached to the other, in both branches.
			var isCollapsed = this.VariantSize == VariantSize.Collapsed;
			if (this.CollapsedButton != null)
				this.CollapsedButton.IsVisible = isCollapsed;
			if (isCollapsed) {
				// When collapsed, the inline host is emptied and hidden and the content is shown
				// in the popup. Otherwise it is moved back inline.
				if (this.InlineContentHost != null) {
					this.InlineContentHost.Child = null;
					this.InlineContentHost.IsVisible = false;
				}
				if (this.PopupContentHost != null)
					this.PopupContentHost.Child = this.ExpandedControl;
			}
			else {
				if (this.PopupContentHost != null)
					this.PopupContentHost.Child = null;
				if (this.InlineContentHost != null) {
					this.InlineContentHost.Child = this.ExpandedControl;
					this.InlineContentHost.IsVisible = true;
				}
			}
		}

		/// <summary>
		/// Gets the value of <see cref="RibbonGroup.VariantSizeProperty"/> based on
		/// the specified container.
		/// </summary>
		/// <param name="container"></param>
		/// <returns></returns>
		private VariantSize GetDefaultVariantSize(Control? container) {
			var orientation = this.LayoutOrientation;
			// With horizontal orientation, the container keeps its own variant size. With vertical
			// orientation, control groups, multi-row groups and galleries follow the group's size
			// unless it is Collapsed; every other container is Large.
			return orientation == Orientation.Horizontal
				? BarControlService.GetVariantSize(container)
				: ((container is RibbonControlGroup) || (container is RibbonMultiRowControlGroup) || (container is RibbonGallery)) && (this.VariantSize != VariantSize.Collapsed)
					? this.VariantSize
					: VariantSize.Large;
		}

		/// <summary>
		/// Returns the variant step count for this item.
		/// </summary>
		/// <param name="variantSize"></param>
		/// <returns></returns>
		int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) {
			// Count is 1 plus each gallery's steps beyond its first. Example: galleries with 3 and
			// 1 steps give 1 + 2 + 0 = 3.
			int variantStepCount = 1;
			BarsHelper.ExecuteOnItemsControlChildren<RibbonGallery>(this, g => variantStepCount += Math.Max(0, g.GetVariantStepCount(variantSize) - 1));
			return variantStepCount;
		}

		/// <summary>
		/// Gets whether the item supports the specified variant size.
		/// </summary>
		/// <param name="container"></param>
		/// <param name="variantSize"></param>
		/// <returns></returns>
		bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize) {
			// Collapsed is governed by CanAutoCollapse in Classic mode. In Simplified mode it is
			// allowed only when children do not overflow to this group.
			if (variantSize == VariantSize.Collapsed)
				return (this.LayoutMode != RibbonLayoutMode.Simplified) ? this.CanAutoCollapse : !this.ShouldOverflowToSelf;
			// Large is never offered in Simplified mode.
			if ((variantSize == VariantSize.Large) && (this.LayoutMode == RibbonLayoutMode.Simplified))
				return false;

			bool result = false;
			// Children are scanned from last to first, stopping at the first that supports the
			// size. Any child that is not a variant size item makes the size supported, and an
			// empty group supports every size.
			if (this.Items.Count > 0) {
				int index = this.Items.Count - 1;
				while (index >= 0) {
					// An unrealized container yields null, so the item itself is used when it is a
					// Control. Otherwise none of the tests below match and the size counts as
					// supported.
					var control = this.ContainerFromIndex(index) ?? this.Items[index] as Control;
					if (control is RibbonControlGroup childControlGroup)
						result |= childControlGroup.IsVariantSizeSupported(container, variantSize);
					else if (control is RibbonMultiRowControlGroup childMultiRowControlGroup)
						result |= childMultiRowControlGroup.IsVariantSizeSupported(container, variantSize);
					else if (control is IVariantSizeItem item)
						result |= item.IsVariantSizeSupported(container, variantSize);
					else
						result = true;

					if (result)
						break;
					index--;
				}
			}
			else
				result = true;

			return result;
		}

		/// <summary>
		/// Returns the desired size for this item.
		/// </summary>
		/// <param name="container"></param>
		/// <param name="availableSize"></param>
		Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize) {
			if (container == null)
				throw new ArgumentNullException(nameof(container));

			// The group is measured unbounded along the container's extent, keeping only the
			// available ascent.
			var availableContainerSize = container.CreateSize(double.PositiveInfinity, container.GetSizeAscent(availableSize));

			this.Measure(availableContainerSize);
			double containerExtent = container.GetSizeExtent(this.DesiredSize);
			// In Simplified mode the contained items' extents are removed, leaving only the extent
			// they do not account for, clamped at 0. Example: group extent 200, items 80 and 70
			// give 50; items totalling 250 give 0.
			if (this.LayoutMode == RibbonLayoutMode.Simplified)
				containerExtent = Math.Max(0, containerExtent - (from item in this.GetContainedVariantSizeItems() select container.GetSizeExtent(item.MeasureDesiredSize(container, availableContainerSize))).Sum());

			return container.CreateSize(containerExtent, container.GetSizeAscent(this.DesiredSize));
		}

		/// <summary>
		/// Gets the current variant step index.
		/// </summary>
		int IVariantSizeItem.VariantStepIndex {
			get => this.variantStepIndex;
			set {
				// Negative step indices are clamped to 0. Setting the same value again does
				// nothing.
				var variantStepIndex = Math.Max(0, value);
				if (this.variantStepIndex == variantStepIndex)
					return;
				this.variantStepIndex = variantStepIndex;

				// The group's step index is handed out across galleries in child order; each takes
				// as many steps as it can and passes the rest on. Example: index 3, gallery step
				// counts 3 and 4: the first gets min(3, 2) = 2, leaving 1; the second gets min(1,
				// 3) = 1.
				BarsHelper.ExecuteOnItemsControlChildren<RibbonGallery>(this, g => {
					var newChildVariantStepIndex = Math.Min(variantStepIndex, Math.Max(0, g.GetVariantStepCount(this.VariantSize) - 1));
					g.CurrentStepIndex = newChildVariantStepIndex;
					variantStepIndex -= newChildVariantStepIndex;
				});
			}
		}

		/// <summary>
		/// Gets or sets the template part for the collapsed button.
		/// </summary>
		private RibbonGroupCollapsedButton? CollapsedButton {
			get => this.collapsedButton;
			set {
				if (this.collapsedButton == value)
					return;

				if (this.collapsedButton != null)
					BarsHelper.ClearParentElementPropertyBindings(this.collapsedButton,
						BarControlService.IsInRibbonQuickAccessToolBarProperty,
						BarControlService.IsInWindowTitleBarProperty,
						ThemeProperties.IsActiveProperty,
						ThemeProperties.IsOverflowedProperty);

				this.collapsedButton = value;

				if (this.collapsedButton != null)
					BarsHelper.BindToPropertiesFromParentElement(this.collapsedButton, this,
						BarControlService.IsInRibbonQuickAccessToolBarProperty,
						BarControlService.IsInWindowTitleBarProperty,
						ThemeProperties.IsActiveProperty,
						ThemeProperties.IsOverflowedProperty);
			}
		}

		/// <summary>
		/// Gets or sets the template part for the expanded control presentation.
		/// </summary>
		private Control? ExpandedControl {
			get => this.expandedControl;
			set => this.expandedControl = value;
		}

		/// <summary>
		/// Gets or sets the template part for the popup content host.
		/// </summary>
		private Decorator? PopupContentHost {
			get => this.popupContentHost;
			set => this.popupContentHost = value;
		}

		#region ShouldOverflowToSelf

		/// <summary>
		/// Returns whether the child items overflow to self.
		/// </summary>
		private bool ShouldOverflowToSelf => this.ChildOverflowTarget == RibbonGroupChildOverflowTarget.Group;

		#endregion


		#region Launcher Button

		/// <summary>
		/// Updates the launcher button's content from <see cref="RibbonGroup.LauncherButtonContentProperty"/>.
		/// </summary>
		private void UpdateLauncherButtonFromLauncherButtonContentIfNeeded() {
			var content = this.LauncherButtonContent;
			// The flag is reset first; it stays set only when a button is generated here with the
			// content as its DataContext. OnLauncherButtonChanged uses it to decide whether to
			// clear an old button's DataContext.
			this.isLauncherButtonGenerated = false;

			// Content that is already a launcher button is used as is and is never generated.
			if (content is RibbonGroupLauncherButton contentLauncherButton)
				this.LauncherButton = contentLauncherButton;
			else {
				var templateSelector = BarControlService.GetItemContainerTemplateSelector(this);
				// Without a selector, or when the selector yields no launcher button,
				// LauncherButton becomes null.
				var launcherButton = (templateSelector != null ? BarsHelper.CreateItemsControlContainer(templateSelector, this, content) : null) as RibbonGroupLauncherButton;
				if (launcherButton != null) {
					launcherButton.DataContext = content;
					this.isLauncherButtonGenerated = true;
					this.LauncherButton = launcherButton;
				}
				else
					this.LauncherButton = null;
			}

			// The presenter shows the launcher button when there is one. Otherwise it shows the
			// raw content.
			if (this.launcherButtonPresenter != null)
				this.launcherButtonPresenter.Content = this.LauncherButton ?? content;
		}

		#endregion
	}
}
