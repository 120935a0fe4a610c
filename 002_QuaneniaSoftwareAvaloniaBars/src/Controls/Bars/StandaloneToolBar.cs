using System;
using System.Collections.Generic;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents an items control that hosts <see cref="ToolBarButton"/> controls.
/// </summary>
[TemplatePart("PART_OverflowPanel", typeof(StandaloneToolBarOverflowPanel))]
[TemplatePart("PART_OverflowButton", typeof(StandaloneToolBarOverflowButton))]
public class StandaloneToolBar : ItemsControl, IOrientedElement, IOverflowingBarItemsControl, IOverflowingItemsControl, IRootBarControl, IVariantSizeItemContainer {

	/// <summary>
	/// Identifies the <see cref="HasShadow"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> HasShadowProperty = AvaloniaProperty.Register<StandaloneToolBar, bool>(
		nameof(HasShadow),
		false);

	/// <summary>
	/// Identifies the <see cref="IsOverflowed"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> IsOverflowedProperty = AvaloniaProperty.Register<StandaloneToolBar, bool>(
		nameof(IsOverflowed),
		false);

	/// <summary>
	/// Identifies the <see cref="ItemContainerTemplateSelector"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<IItemContainerTemplateSelector?> ItemContainerTemplateSelectorProperty =
		BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<StandaloneToolBar>();

	/// <summary>
	/// Identifies the <see cref="ItemSpacing"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<double> ItemSpacingProperty = AvaloniaProperty.Register<StandaloneToolBar, double>(
		nameof(ItemSpacing),
		1d,
		validate: o => o.IsNonnegative());

	/// <summary>
	/// Identifies the <see cref="Orientation"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<Orientation> OrientationProperty = AvaloniaProperty.Register<StandaloneToolBar, Orientation>(
		nameof(Orientation),
		Orientation.Horizontal);

	/// <summary>
	/// Identifies the <see cref="OverflowButtonKeyTipText"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> OverflowButtonKeyTipTextProperty = AvaloniaProperty.Register<StandaloneToolBar, string?>(
		nameof(OverflowButtonKeyTipText),
		"00");

	/// <summary>
	/// Identifies the <see cref="OverflowButtonToolTip"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<object?> OverflowButtonToolTipProperty = AvaloniaProperty.Register<StandaloneToolBar, object?>(
		nameof(OverflowButtonToolTip));

	/// <summary>
	/// Identifies the <see cref="MenuOpening"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<BarMenuEventArgs> MenuOpeningEvent = RoutedEvent.Register<StandaloneToolBar, BarMenuEventArgs>(
		nameof(MenuOpening),
		RoutingStrategies.Bubble);

	// Refs
	private StandaloneToolBarOverflowButton? _overflowButton;
	private OverflowingItemsControlOverflowPanel? _overflowPanel;

	/// <summary>
	/// Initializes the <see cref="StandaloneToolBar"/> class.
	/// </summary>
	static StandaloneToolBar() {
		((StyledProperty<int>)OverflowingItemsControlPanelBase.OverflowedItemCountProperty).OverrideDefaultValue<StandaloneToolBar>(0);

		// Overflow state, spacing and orientation all affect how the items host measures, so each
		// change invalidates its layout.
		IsOverflowedProperty.Changed.AddClassHandler<StandaloneToolBar>((x, _) => x.OnIsOverflowedPropertyChanged());
		ItemSpacingProperty.Changed.AddClassHandler<StandaloneToolBar>((x, _) => x.OnItemSpacingPropertyChanged());
		OrientationProperty.Changed.AddClassHandler<StandaloneToolBar>((x, _) => x.OnOrientationPropertyChanged());
		// The overflowed item count drives IsOverflowed: any count above zero means overflowed.
		// The default of 0 keeps IsOverflowed false until the panel reports otherwise.
		OverflowingItemsControlPanelBase.OverflowedItemCountProperty.Changed.AddClassHandler<StandaloneToolBar>((x, e) => x.OnOverflowedItemCountPropertyChanged(e));
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="StandaloneToolBar"/> class.
	/// </summary>
	public StandaloneToolBar() {
		// The toolbar is its own root bar control, so descendants resolve it through
		// BarControlService. It always uses the simplified ribbon layout mode.
		BarControlService.SetRootBarControl(
			this,
			this);
		Ribbon.SetLayoutMode(this, RibbonLayoutMode.Simplified);

		AssemblyInfo.Instance.ValidateLicense(this);

		// Context requests that bubble up from any descendant arrive here.
		this.ContextRequested += OnContextRequested;
	}

	/// <summary>
	/// Gets a value indicating whether there are overflowed items.
	/// </summary>
	bool IOverflowingBarItemsControl.IsOverflowed => this.IsOverflowed;

	/// <summary>
	/// Returns a value indicating whether the control may overflow items.
	/// </summary>
	bool IOverflowingItemsControl.CanOverflow => true;

	/// <summary>
	/// Gets the items host panel.
	/// </summary>
	Panel? IOverflowingItemsControl.ItemsHostPanel => this.ItemsHostPanel;

	/// <summary>
	/// Gets the overflow panel.
	/// </summary>
	Panel? IOverflowingItemsControl.OverflowPanel => this.OverflowPanel;

	/// <summary>
	/// Gets or sets a value indicating whether there are overflowed items.
	/// </summary>
	bool IVariantSizeItemContainer.HasOverflowedItems {
		get => this.IsOverflowed;
		set => this.IsOverflowed = value;
	}

	/// <summary>
	/// Gets the items.
	/// </summary>
	IEnumerable<IVariantSizeItem> IVariantSizeItemContainer.Items {
		get {
			// Only realized containers that implement IVariantSizeItem are yielded. Items with no
			// container yet are skipped.
			for (var i = 0; i < this.Items.Count; i++)
				if (this.ContainerFromIndex(i) is IVariantSizeItem variantSizeItem)
					yield return variantSizeItem;
		}
	}

	/// <summary>
	/// Gets the variants.
	/// </summary>
	IEnumerable<IVariant>? IVariantSizeItemContainer.Variants => null;

	/// <summary>
	/// Applies the variant sizing for the desired width and returns the measured size.
	/// </summary>
	Size IVariantSizeItemContainer.ApplyVariantSizing(Size availableSize)
		=> default;

	/// <summary>
	/// Invalidates measure along the visual path from the items panel up to this toolbar. Before
	/// the template supplies an items panel this does nothing.
	/// </summary>
	internal void InvalidateItemsHostPanelLayout() {
		if (this.ItemsHostPanel is { } panel)
			panel.InvalidateMeasureForVisualAncestorPath<StandaloneToolBar>(true);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the overflow popup is open.
	/// </summary>
	internal bool IsOverflowPopupOpen {
		// Reads false when the template has no overflow button.
		get => this.OverflowButton?.IsPopupOpen == true;
		set {
			// Without an overflow button the request is ignored. Equal values are skipped so the
			// button gets no redundant change.
			if (this.OverflowButton == null)
				return;

			if (this.IsOverflowPopupOpen == value)
				return;
			
			this.OverflowButton.IsPopupOpen = value;
		}
	}

	/// <summary>
	/// Gets the items host panel.
	/// </summary>
	internal Panel? ItemsHostPanel => this.ItemsPanelRoot;

	/// <summary>
	/// Occurs when the <see cref="IsOverflowed"/> property changes.
	/// </summary>
	private void OnIsOverflowedPropertyChanged() => this.InvalidateItemsHostPanelLayout();

	/// <summary>
	/// Occurs when the <see cref="ItemSpacing"/> property changes.
	/// </summary>
	private void OnItemSpacingPropertyChanged() => this.InvalidateItemsHostPanelLayout();

	/// <summary>
	/// Occurs when the <see cref="Orientation"/> property changes.
	/// </summary>
	private void OnOrientationPropertyChanged()
		=> this.InvalidateItemsHostPanelLayout();

	/// <summary>
	/// Occurs when the overflowed item count property value changes.
	/// </summary>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that contains the event data.</param>
	private void OnOverflowedItemCountPropertyChanged(AvaloniaPropertyChangedEventArgs e)
		=> this.IsOverflowed = (e.NewValue as int? ?? 0) > 0;

	/// <summary>
	/// Returns the private <see cref="OverflowButton"/> property value.
	/// </summary>
	private StandaloneToolBarOverflowButton? OverflowButton {
		get => _overflowButton;
		set {
			// The old button's parent bindings are cleared before the new button is bound, so only
			// the current button follows this toolbar's common properties.
			if (_overflowButton == value)
				return;

			if (_overflowButton != null)
				BarsHelper.ClearCommonParentElementPropertyBindings(_overflowButton);

			_overflowButton = value;

			if (_overflowButton != null)
				BarsHelper.BindToCommonPropertiesFromParentElement(_overflowButton, this);
		}
	}

	/// <summary>
	/// Returns the private <see cref="OverflowPanel"/> property value.
	/// </summary>
	private OverflowingItemsControlOverflowPanel? OverflowPanel {
		get => _overflowPanel;
		set => _overflowPanel = value;
	}

	/// <summary>
	/// Clears the container.
	/// </summary>
	protected override void ClearContainerForItemOverride(Control container) {
		// Removes the bindings set in PrepareContainerForItemOverride before the container is
		// recycled or discarded.
		BarsHelper.ClearCommonParentElementPropertyBindings(container);

		base.ClearContainerForItemOverride(container);
	}

	/// <summary>
	/// Creates the container.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <param name="index">The index.</param>
	/// <param name="recycleKey">The recycle key.</param>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
		// A template selector may produce no container for an item; the default container is used
		// in that case.
		var itemContainerTemplateSelector = this.ItemContainerTemplateSelector;
		var container = itemContainerTemplateSelector != null ? BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, item) : null;
		container ??= base.CreateContainerForItemOverride(item, index, recycleKey);
		
		return container;
	}

	/// <summary>
	/// Gets or sets a value indicating whether the control has a shadow.
	/// </summary>
	public bool HasShadow {
		get => this.GetValue(HasShadowProperty);
		set => this.SetValue(HasShadowProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether there are overflowed items.
	/// </summary>
	public bool IsOverflowed {
		get => this.GetValue(IsOverflowedProperty);
		private set => this.SetValue(IsOverflowedProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="IItemContainerTemplateSelector"/> that sets the templates for <see cref="IItemContainerGenerator"/> container objects.
	/// </summary>
	public IItemContainerTemplateSelector? ItemContainerTemplateSelector {
		get => this.GetValue(ItemContainerTemplateSelectorProperty);
		set => this.SetValue(ItemContainerTemplateSelectorProperty, value);
	}

	/// <summary>
	/// Gets or sets the spacing that is added between items.
	/// </summary>
	public double ItemSpacing {
		get => this.GetValue(ItemSpacingProperty);
		set => this.SetValue(ItemSpacingProperty, value);
	}

	/// <summary>
	/// Invoked when a new template is applied.
	/// </summary>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		// The overflow button is optional and Find returns null without it. The overflow panel is
		// required, and Get throws if the template lacks it.
		this.OverflowButton = e.NameScope.Find<StandaloneToolBarOverflowButton>("PART_OverflowButton");

		this.OverflowPanel = e.NameScope.Get<StandaloneToolBarOverflowPanel>("PART_OverflowPanel");
	}

	/// <summary>
	/// Invoked when the <see cref="Control"/> is attached to the rendered visual tree.
	/// </summary>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e) {
		// The base call runs first so the services below see the attached tree.
		base.OnAttachedToVisualTree(e);

		// Focus and key tip scope state depend on the toolbar's place in the visual tree, so both
		// are refreshed on attach and again on detach.
		BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);

		KeyTipService.UpdateIsActiveRootKeyTipScope(this);
	}

	/// <summary>
	/// Returns the automation peer for this control.
	/// </summary>
	/// <returns>
	/// A <see cref="AutomationPeer"/> object for this control.
	/// </returns>
	protected override AutomationPeer OnCreateAutomationPeer() => new Automation.Peers.StandaloneToolBarAutomationPeer(this);

	/// <summary>
	/// Invoked when the <see cref="Control"/> is detached from the rendered visual tree.
	/// </summary>
	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e) {
		// The base call runs first so the services below see the detached tree.
		base.OnDetachedFromVisualTree(e);

		BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);

		KeyTipService.UpdateIsActiveRootKeyTipScope(this);
	}

	/// <summary>
	/// Gets or sets the orientation of the container.
	/// </summary>
	public Orientation Orientation {
		get => this.GetValue(OrientationProperty);
		set => this.SetValue(OrientationProperty, value);
	}

	/// <summary>
	/// Gets or sets the KeyTip text for the overflow item.
	/// </summary>
	public string? OverflowButtonKeyTipText {
		get => this.GetValue(OverflowButtonKeyTipTextProperty);
		set => this.SetValue(OverflowButtonKeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the tool tip for the overflow item.
	/// </summary>
	public object? OverflowButtonToolTip {
		get => this.GetValue(OverflowButtonToolTipProperty);
		set => this.SetValue(OverflowButtonToolTipProperty, value);
	}

	/// <summary>
	/// Prepares the container.
	/// </summary>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		// Containers are validated for toolbar use before any binding is set. Common properties
		// are then bound from this toolbar and released in ClearContainerForItemOverride.
		BarsHelper.ValidateContainerForToolBarContext(container);

		BarsHelper.BindToCommonPropertiesFromParentElement(container, this);

		base.PrepareContainerForItemOverride(container, item, index);
	}

	/// <summary>
	/// Returns the string that describes the current object.
	/// </summary>
	public override string ToString() => $"{base.GetType().FullName}[{this.Items.Count} items]";

	/// <summary>
	/// Raised when a menu needs to be displayed.
	/// </summary>
	public event EventHandler<BarMenuEventArgs>? MenuOpening {
		add => this.AddHandler(MenuOpeningEvent, value);
		remove => this.RemoveHandler(MenuOpeningEvent, value);
	}

	/// <summary>
	/// Notifies cancelable event listeners.
	/// </summary>
	/// <param name="menuKind">The <see cref="BarMenuKind"/>.</param>
	/// <param name="menu">A <see cref="MenuFlyout"/> to show, if one was previously assigned.</param>
	/// <param name="owner">The owner of the <see cref="MenuFlyout"/>.</param>
	/// <param name="menuFlyout">The <see cref="MenuFlyout"/> to show, if one was specified.</param>
	/// <returns><c>true</c> if the action was not canceled and there is a menu with items to show; otherwise, <c>false</c>.</returns>
	private bool NotifyBarMenuListeners(BarMenuKind menuKind, MenuFlyout? menu, object? owner, out MenuFlyout? menuFlyout) {
		// Raises MenuOpening with the given menu, and handlers may replace or cancel it. A
		// canceled request returns false. When a menu was supplied, the result is also false
		// unless the final menu is a MenuFlyout with items. With no menu supplied, an uncanceled
		// request returns true even if menuFlyout ends up null.
		var e = new BarMenuEventArgs(menuKind) {
			Menu = menu,
			Owner = owner,
		};

		// Prepare event args
		if (e.RoutedEvent == null)
			e.RoutedEvent = MenuOpeningEvent;
		// The source defaults to this toolbar when the args do not carry one.
		if (e.Source == null)
			e.Source = this;

		OnMenuOpening(e);

		menuFlyout = e.Menu as MenuFlyout;

		if (e.Cancel)
			return false;

		if (menu != null)
			return (menuFlyout?.Items.Count ?? 0) > 0;

		return true;
	}

	/// <summary>
	/// Notifies cancelable event listeners for the menu of the specified control.
	/// </summary>
	private bool NotifyBarMenuListeners(BarMenuKind menuKind, ItemsControl? menu) {
		// Any uncanceled request for something other than a ContextMenu succeeds without checking
		// items. For a ContextMenu, the event's menu must end up as a MenuFlyout with items.
		var e = new BarMenuEventArgs(menuKind) {
			Menu = menu,
		};

		// Prepare event args
		if (e.RoutedEvent == null)
			e.RoutedEvent = MenuOpeningEvent;
		if (e.Source == null)
			e.Source = this;

		OnMenuOpening(e);

		var menuFlyout = e.Menu as MenuFlyout;

		if (e.Cancel)
			return false;

		if (menu is not global::Avalonia.Controls.ContextMenu)
			return true;

		return (menuFlyout?.Items.Count ?? 0) > 0;
	}

	/// <summary>
	/// Raises the <see cref="MenuOpening"/> event.
	/// </summary>
	/// <param name="e">A <see cref="BarMenuEventArgs"/> that contains the event data.</param>
	protected virtual void OnMenuOpening(BarMenuEventArgs e) => this.RaiseEvent(e);

	/// <summary>
	/// Notifies owners when a <see cref="BarMenuItem"/> has a submenu that needs to display. Returns whether to display the menu.
	/// </summary>
	bool IRootBarControl.NotifyMenuOpening(BarMenuItem menuItem)
		=> NotifyBarMenuListeners(BarMenuKind.MenuItemSubmenu, menuItem);

	/// <summary>
	/// Notifies owners when a <see cref="BarPopupButtonBase"/> has a menu that needs to display. Returns whether to display the menu.
	/// </summary>
	bool IRootBarControl.NotifyMenuOpening(BarPopupButtonBase popupButton)
		=> NotifyBarMenuListeners(BarMenuKind.PopupButtonMenu, popupButton);

	/// <summary>
	/// Returns the <see cref="MenuFlyout"/> associated with the <see cref="Control"/>.
	/// </summary>
	/// <param name="control">The control.</param>
	private MenuFlyout? EnsureContextMenu(Control? control) {
		// A new bar menu flyout is built for every request, and listeners decide its items. Null
		// is returned when the request is canceled or the flyout stays empty.
		var contextMenu = MenuHelper.CreateBarMenuFlyout(this, null);

		if (!NotifyBarMenuListeners(BarMenuKind.ControlContextMenu, contextMenu, control, out var result))
			return null;
		
		return result;
	}

	/// <summary>
	/// Notification for when a context is requested on the element.
	/// </summary>
	internal void NotifyContextRequested(ContextRequestedEventArgs e) {
		// Requests that are already handled are left alone, and sources that are not controls are
		// ignored.
		if (e.Handled)
			return;

		var sourceObj = e.Source as Control;
		if (sourceObj == null)
			return;

		// The hit test includes disabled elements. A disabled descendant under the pointer gets a
		// new context request of its own, and this one is marked handled. Requests without a
		// position skip this and open the menu for the source.
		if (e.TryGetPosition(sourceObj, out var position)) {
			var source = sourceObj.InputHitTest(position, false) as InputElement;
			if (source is { IsEffectivelyEnabled: false } && sourceObj.IsVisualAncestorOf(source)) {
				e.Handled = true;
				source.RaiseEvent(new ContextRequestedEventArgs());
				return;
			}
		}

		// The request counts as handled only when a menu was actually shown.
		e.Handled = OpenContextMenuForElement(sourceObj);
	}

	/// <summary>
	/// Occurs when the context is requested.
	/// </summary>
	void OnContextRequested(object? sender, ContextRequestedEventArgs e)
		=> this.NotifyContextRequested(e);

	/// <summary>
	/// Opens the context menu associated with the element.
	/// </summary>
	/// <param name="sourceObj">
	/// The element for which the context menu should open.</param>
	/// <returns>
	/// True if a context menu was opened successfully; otherwise false
	/// </returns>
	public bool OpenContextMenuForElement(Control? sourceObj) {
		// The context menu holder may be an element other than the source, and the menu is shown
		// at the holder.
		var contextMenuHolder = MenuHelper.FindContextMenuTarget(sourceObj);
		if (contextMenuHolder == null)
			return false;

		var contextMenu = EnsureContextMenu(contextMenuHolder);
		if (contextMenu == null)
			return false;

		contextMenu.ShowAt(contextMenuHolder);
		return true;
	}
}
