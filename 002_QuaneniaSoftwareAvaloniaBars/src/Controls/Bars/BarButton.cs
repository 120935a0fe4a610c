namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using System;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Collections;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Metadata;
using global::Avalonia.Controls.Generators;
using global::Avalonia.Controls.Presenters;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Controls.Templates;
using global::Avalonia.Data;
using global::Avalonia.Input;
using global::Avalonia.Interactivity;
using global::Avalonia.Layout;
using global::Avalonia.Markup.Xaml.Templates;
using global::Avalonia.Media;
using global::Avalonia.Metadata;
using global::Avalonia.VisualTree;
using global::Avalonia.Threading;

/// <summary>
/// Represents a flexible push button for categorizing common actions for <see cref="Bar"/>, <see cref="Ribbon"/>, <see cref="BarMenu"/>, and related controls.
/// </summary>
[PseudoClasses(":variant-small", ":variant-medium", ":variant-large")]
[PseudoClasses(":layout-mode-classic", ":layout-mode-simplified")]
[PseudoClasses(":layout-orientation-vertical")]
[PseudoClasses(":image-only", ":label-only", ":image-and-label")]
public class BarButton : Button, IVariantSizeItem, ISupportsCoerceKeyTipText, ISupportsCoerceLabel {
	/// <summary>
	/// Holds the flyout content whose key tip input events were attached when a key tip opened the
	/// flyout. OnFlyoutClosed detaches the events and clears this field. It stays null when the
	/// flyout was opened any other way.
	/// </summary>
	private Control? flyoutContainer;

	/// <summary>Identifies the <see cref="CanCloneToRibbonQuickAccessToolBar"/> dependency property.</summary>
	public static readonly StyledProperty<bool> CanCloneToRibbonQuickAccessToolBarProperty = BarControlService.CanCloneToRibbonQuickAccessToolBarProperty.AddOwner<BarButton>(new StyledPropertyMetadata<bool>(true));

	/// <summary>Identifies the <see cref="HasLabel"/> dependency property.</summary>
	public static readonly StyledProperty<bool> HasLabelProperty = BarControlService.HasLabelProperty.AddOwner<BarButton>();
	
	/// <summary>Identifies the <see cref="IconResolved"/> dependency property.</summary>
	public static readonly StyledProperty<object?> IconResolvedProperty = BarControlService.IconResolvedProperty.AddOwner<BarButton>();

	/// <summary>Identifies the <see cref="InputGesture"/> dependency property.</summary>
	public static readonly StyledProperty<KeyGesture?> InputGestureProperty = BarControlService.InputGestureProperty.AddOwner<BarButton>();

	/// <summary>Identifies the <see cref="IsInputGestureTextVisible"/> dependency property.</summary>
	public static readonly StyledProperty<bool> IsInputGestureTextVisibleProperty = BarControlService.IsInputGestureTextVisibleProperty.AddOwner<BarButton>();

	/// <summary>Identifies the <see cref="Key"/> dependency property.</summary>
	public static readonly StyledProperty<string?> KeyProperty = BarControlService.KeyProperty.AddOwner<BarButton>();
	
	/// <summary>Identifies the <see cref="KeyTipText"/> dependency property.</summary>
	public static readonly StyledProperty<string?> KeyTipTextProperty = KeyTipService.KeyTipTextProperty.AddOwner<BarButton>();

	/// <summary>Identifies the <see cref="Label"/> dependency property.</summary>
	public static readonly StyledProperty<string?> LabelProperty = BarControlService.LabelProperty.AddOwner<BarButton>();

	/// <summary>Identifies the <see cref="LargeIcon"/> dependency property.</summary>
	public static readonly StyledProperty<object?> LargeIconProperty = BarControlService.LargeIconProperty.AddOwner<BarButton>();

	/// <summary>Identifies the <see cref="MediumIcon"/> dependency property.</summary>
	public static readonly StyledProperty<object?> MediumIconProperty = BarControlService.MediumIconProperty.AddOwner<BarButton>();

	/// <summary>Identifies the ScreenTipFooter dependency property.</summary>
	public static readonly StyledProperty<object?> ScreenTipFooterProperty = ScreenTipService.ScreenTipFooterProperty.AddOwner<BarButton>();

	/// <summary>Identifies the <see cref="ScreenTipHeader"/> dependency property.</summary>
	public static readonly StyledProperty<object?> ScreenTipHeaderProperty = ScreenTipService.ScreenTipHeaderProperty.AddOwner<BarButton>();
	
	/// <summary>Identifies the <see cref="SmallIcon"/> dependency property.</summary>
	public static readonly StyledProperty<object?> SmallIconProperty = BarControlService.SmallIconProperty.AddOwner<BarButton>();
	
	/// <summary>Identifies the <see cref="Title"/> dependency property.</summary>
	public static readonly StyledProperty<string?> TitleProperty = BarControlService.TitleProperty.AddOwner<BarButton>();
	
	/// <summary>Identifies the <see cref="ToolBarItemCollapseBehavior"/> dependency property.</summary>
	public static readonly StyledProperty<ItemCollapseBehavior> ToolBarItemCollapseBehaviorProperty = BarControlService.ToolBarItemCollapseBehaviorProperty.AddOwner<BarButton>();

	/// <summary>Identifies the <see cref="ToolBarItemVariantBehavior"/> dependency property.</summary>
	public static readonly StyledProperty<ItemVariantBehavior> ToolBarItemVariantBehaviorProperty = BarControlService.ToolBarItemVariantBehaviorProperty.AddOwner<BarButton>();

	/// <summary>Identifies the <see cref="VariantSize"/> dependency property.</summary>
	public static readonly StyledProperty<VariantSize> VariantSizeProperty = BarControlService.VariantSizeProperty.AddOwner<BarButton>();

	/// <summary>
	/// Set to true only when a key tip opens the flyout, and reset on every flyout close.
	/// </summary>
	private bool wasPopupOpenedWithKeyboard;

	internal static BarButton? activeButton;

	/// <summary>
	/// Initializes static members of the <see cref="BarButton"/> class.
	/// </summary>
	static BarButton() {
		// Override default values
		BarControlService.CanResolveIconsProperty.OverrideDefaultValue<BarButton>(true);
		BarControlService.IsLabelVisibleProperty.OverrideDefaultValue<BarButton>(true);
		BarControlService.IsVerticalLayoutOrientationSupportedProperty.OverrideDefaultValue<BarButton>(true);

		// Override property metadata
		IsVisibleProperty.OverrideMetadata<BarButton>(new StyledPropertyMetadata<bool>(true, coerce: (b, c) => (((BarButton)b).VariantSize == VariantSize.Collapsed) ? false : c));

		// Every input read by UpdatePseudoClasses has a change handler in this block. If
		// UpdatePseudoClasses starts reading a new property, a handler for it must be added here
		// too, or the pseudo-classes go stale.
		HasLabelProperty.Changed.AddClassHandler<BarButton>((x, e) => x.UpdatePseudoClasses());
		IconResolvedProperty.Changed.AddClassHandler<BarButton>((x, e) => x.UpdatePseudoClasses());
		VariantSizeProperty.Changed.AddClassHandler<BarButton>((x, e) => x.UpdatePseudoClasses());
		BarControlService.ItemLayoutOrientationProperty.Changed.AddClassHandler<BarButton>((x, e) => x.UpdatePseudoClasses());
		// A layout mode change also requests icon coercion again, not just a pseudo-class refresh.
		// If the resolved icon then changes, the IconResolved handler refreshes the pseudo-classes
		// a second time.
		Ribbon.LayoutModeProperty.Changed.AddClassHandler<BarButton>((x, e) => x.RoutedElementInheritedLayoutModeChanged());

		// Setup screen tips
		ScreenTipService.ConfigureScreenTipProperties<BarButton>();
		
		// Attach class handlers
		KeyTipService.KeyTipInvokedEvent.AddClassHandler<BarButton>(
			(x, e) => OnKeyTipInvoked(x, e),
			RoutingStrategies.Bubble | RoutingStrategies.Direct
		);
		// Both handlers are registered for bubbling, so they also fire for key tips raised on
		// descendants. The instance methods check the event source before acting.
		KeyTipService.KeyTipOpeningEvent.AddClassHandler<BarButton>(
			(x, e) => OnKeyTipOpening(x, e),
			RoutingStrategies.Bubble | RoutingStrategies.Direct
		);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BarButton"/> class.
	/// </summary>
	public BarButton() {
		AssemblyInfo.Instance.ValidateLicense(this);

		// Forces the coerce callback of KeyProperty to run on the initial value, which would
		// otherwise be coerced only when a value is set.
		this.CoerceValue(KeyProperty);
		
		// Sets the initial pseudo-classes, because the class change handlers fire only on later
		// changes.
		this.UpdatePseudoClasses();
	}

	/// <summary>
	/// Gets the number of variant step sizes.
	/// </summary>
	/// <param name="variantSize">The variant size for which to retrieve the step count.</param>
	int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) => 1;

	/// <summary>
	/// Determines whether the specified variant size is supported for this item.
	/// </summary>
	/// <param name="container">The container that is hosting the item.</param>
	/// <param name="variantSize">The size of the variant to measure.</param>
	bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize) {
		// Layout mode is read from the hosting container, not from this button. A null container
		// or one that is not an AvaloniaObject falls through to the classic rule.
		if (container is AvaloniaObject ao) {
			if (Ribbon.GetLayoutMode(ao) == RibbonLayoutMode.Simplified)
				return BarControlService.IsToolBarVariantSizeSupportedByBehavior(this.ToolBarItemCollapseBehavior, this.ToolBarItemVariantBehavior, variantSize);
		}
		// This relies on the VariantSize ordering placing Collapsed below the visible sizes. In
		// classic mode every size except Collapsed, and anything ordered below it, is supported.
		return variantSize > VariantSize.Collapsed;
	}

	/// <summary>
	/// Returns the desired size of the variant in effect based on available space.
	/// </summary>
	/// <param name="container">The container that is hosting the item.</param>
	/// <param name="availableSize">The size available for the item.</param>
	Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize) {
		// Unlike IsVariantSizeSupported, measuring requires a container, because the container
		// maps the dimensions.
		if (container == null) throw new ArgumentNullException(nameof(container));

		// The first dimension passed to CreateSize is unbounded, so the button takes its natural
		// length there. Only the ascent of the available size constrains it.
		this.Measure(container.CreateSize(Double.PositiveInfinity, container.GetSizeAscent(availableSize)));

		return this.DesiredSize;
	}

	/// <summary>
	/// Gets or sets the variant step index, which is used when the variant is in the collapsed state.
	/// </summary>
	int IVariantSizeItem.VariantStepIndex {
		// GetVariantStepCount always reports a single step, so the index is always 0 and
		// assignments are ignored.
		get => 0;
		set { }
	}

	/// <summary>
	/// Gets the flyout container.
	/// </summary>
	/// <returns>
	/// The container or <c>null</c>.
	/// </returns>
	private Control? GetFlyoutContainer() {
		// Only a Flyout whose content is a Control counts. Any other flyout type or content yields
		// null, and a key tip then acts as a plain click.
		if (this.Flyout is Flyout popup && popup.Content is Control element) return element;
		return null;
	}

	/// <summary>
	/// Called when <see cref="KeyTipService.KeyTipInvokedEvent"/> is fired.
	/// </summary>
	/// <param name="sender">The event source.</param>
	/// <param name="e">The <see cref="RoutedEventArgs"/> that contains the event data.</param>
	private static void OnKeyTipInvoked(object? sender, RoutedEventArgs e) {
		// The cast assumes the event always carries KeyTipInvokedEventArgs. Any other args type
		// throws InvalidCastException.
		if (sender is BarButton ctrl)
			ctrl.OnKeyTipInvoked((KeyTipInvokedEventArgs)e);
	}

	/// <summary>
	/// Called when <see cref="KeyTipService.KeyTipOpeningEvent"/> is fired.
	/// </summary>
	/// <param name="sender">The event source.</param>
	/// <param name="e">The <see cref="RoutedEventArgs"/> that contains the event data.</param>
	private static void OnKeyTipOpening(object? sender, RoutedEventArgs e) {
		if (sender is BarButton ctrl)
			ctrl.OnKeyTipOpening((KeyTipOpeningEventArgs)e);
	}

	/// <summary>
	/// Called when the inherited ribbon layout mode changes.
	/// </summary>
	private void RoutedElementInheritedLayoutModeChanged() {
		BarControlService.RequestCoerceIconResolvedPropertyValue(this, false);
		UpdatePseudoClasses();
	}

	/// <summary>
	/// Updates the pseudoclasses based on the style parameters.
	/// </summary>
	private void UpdatePseudoClasses() {
		// Retrieve style parameters
		var layoutMode = Ribbon.GetLayoutMode(this);
		var variantSize = VariantSize;
		bool hasIcon = IconResolved != null;
		// A small variant never counts as labelled, so a small button gets :image-only even when
		// it has a label.
		bool hasLabel = HasLabel && variantSize != VariantSize.Small;

		// A Collapsed variant sets none of the three variant pseudo-classes.
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":variant-small", variantSize == VariantSize.Small);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":variant-medium", variantSize == VariantSize.Medium);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":variant-large", variantSize == VariantSize.Large);

		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":layout-mode-simplified", layoutMode == RibbonLayoutMode.Simplified);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":layout-mode-classic", layoutMode == RibbonLayoutMode.Classic);

		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":layout-orientation-vertical", BarControlService.GetItemLayoutOrientation(this) == Orientation.Vertical);

		// Exactly one of the three image/label classes is always set. :image-only is chosen
		// whenever there is no label, even when there is no icon either.
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, $":image-and-label", hasIcon && hasLabel);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, $":image-only", !hasLabel);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, $":label-only", !hasIcon && hasLabel);
	}

	/// <summary>
	/// Gets a value indicating whether the <see cref="Popup"/> is opened and the current input event that triggered the change was a keyboard event.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the popup was opened with the keyboard; otherwise, <c>false</c>.
	/// </returns>
	internal bool WasPopupOpenedWithKeyboard { get => this.wasPopupOpenedWithKeyboard; set => this.wasPopupOpenedWithKeyboard = value; }

	/// <summary>
	/// Gets or sets a value indicating whether the control can clone itself to the <see cref="Ribbon"/> <see cref="Ribbon.QuickAccessToolBar"/>.
	/// </summary>
	/// <value>
	/// <c>true</c> if the control can clone itself to the <see cref="Ribbon"/> <see cref="Ribbon.QuickAccessToolBar"/>; otherwise, <c>false</c>.
	/// </value>
	public bool CanCloneToRibbonQuickAccessToolBar {
		get => GetValue(CanCloneToRibbonQuickAccessToolBarProperty);
		set => SetValue(CanCloneToRibbonQuickAccessToolBarProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether the control has a label.
	/// </summary>
	/// <value>
	/// <c>true</c> if the control has a label; otherwise, <c>false</c>.
	/// </value>
	public bool HasLabel {
		get => GetValue(HasLabelProperty);
		private set => SetValue(HasLabelProperty, value);
	}

	/// <summary>
	/// Gets an icon to show on the item.
	/// </summary>
	public object? IconResolved {
		get => GetValue(IconResolvedProperty);
		private set => SetValue(IconResolvedProperty, value);
	}

	/// <summary>
	/// Gets or sets the input gesture used for the control.
	/// </summary>
	/// <value>
	/// The input gesture used for the control.
	/// </value>
	public KeyGesture? InputGesture {
		get => GetValue(InputGestureProperty);
		set => SetValue(InputGestureProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the input gesture text is visible.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the input gesture text is visible; otherwise, <c>false</c>.
	/// </returns>
	public bool IsInputGestureTextVisible {
		get => GetValue(IsInputGestureTextVisibleProperty);
		set => SetValue(IsInputGestureTextVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets the control's unique identification key.
	/// </summary>
	/// <value>
	/// The control's unique identification key.
	/// </value>
	public string? Key {
		get => GetValue(KeyProperty);
		set => SetValue(KeyProperty, value);
	}

	/// <summary>
	/// Gets or sets the text for the <see cref="KeyTip"/>.
	/// </summary>
	/// <value>
	/// The text for the <see cref="KeyTip"/>.
	/// </value>
	public string? KeyTipText {
		get => GetValue(KeyTipTextProperty);
		set => SetValue(KeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the text label.
	/// </summary>
	/// <returns>
	/// The text label.
	/// </returns>
	public string? Label {
		get => GetValue(LabelProperty);
		set => SetValue(LabelProperty, value);
	}

	/// <summary>
	/// Gets or sets the large icon.
	/// </summary>
	/// <returns>
	/// The large icon.
	/// </returns>
	public object? LargeIcon {
		get => GetValue(LargeIconProperty);
		set => SetValue(LargeIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the medium icon.
	/// </summary>
	/// <returns>
	/// The medium icon.
	/// </returns>
	public object? MediumIcon {
		get => GetValue(MediumIconProperty);
		set => SetValue(MediumIconProperty, value);
	}

	/// <summary>
	/// Invoked when the control template is applied.
	/// </summary>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		// When the button would show neither an icon nor a label after templating, icon resolution
		// is requested again.
		if (this.IconResolved == null && !this.HasLabel)
			BarControlService.RequestCoerceIconResolvedPropertyValue(this, false);
	}

	/// <summary>
	/// Creates an automation peer for this control.
	/// </summary>
	/// <returns>The automation peer.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new BarButtonAutomationPeer(this);
	}

	/// <summary>
	/// Invokes the element.
	/// </summary>
	protected override void OnClick() {
		base.OnClick();
		// Focus goes back to the main scope only for buttons without a flyout. With a flyout,
		// focus is handled when the flyout closes.
		if (this.Flyout == null)
			BarsFocusManager.RestoreFocusToMainFocusScope(this);
	}

	/// <summary>
	/// Called when the <see cref="Popup"/> is closed.
	/// </summary>
	protected override void OnFlyoutClosed() {
		base.OnFlyoutClosed();

		this.WasPopupOpenedWithKeyboard = false;

		// Undoes the input event attachment made when a key tip opened the flyout.
		if (flyoutContainer != null) {
			KeyTipService.Current.UpdateAttachedInputEvents(flyoutContainer, false);
			flyoutContainer = null;
		}

		// If not in main focus scope...
		if (!BarsFocusManager.IsInMainFocusScope(this)) {
			// Focus is moved only while it is still inside this button, so focus the user has
			// moved elsewhere is left alone.
			if (this.IsKeyboardFocusWithin)
				BarsFocusManager.RestoreFocusToMainFocusScope();
		}
	}

	/// <summary>
	/// Raised when this element or any child element receives the KeyTip.
	/// </summary>
	/// <param name="e">The <see cref="KeyTipInvokedEventArgs"/> that contains the event data.</param>
	protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
		// Key tips invoked on descendants also bubble here. They are ignored so that only a key
		// tip targeting this button acts.
		if (e.Source == this) {
			var container = GetFlyoutContainer();
			if (container == null) {
				// Without a flyout the key tip behaves as a click and allows focus to be restored
				// afterwards.
				e.CanRestoreFocus = true;
				e.Handled = true;
				this.OnClick();
			}
			else {
				// This is set before OpenFlyout, so anything reacting to the opening already sees
				// that it came from the keyboard.
				this.WasPopupOpenedWithKeyboard = true;

				// Open the flyout
				this.OpenFlyout();

				// Return a new scope for the popup content
				flyoutContainer = container;
				// Lets key tips work inside the flyout content. OnFlyoutClosed detaches these
				// events again.
				KeyTipService.Current.UpdateAttachedInputEvents(flyoutContainer, true);

				e.Handled = true;
				// Key tip navigation continues inside the flyout content. Popping that scope
				// closes the flyout and returns focus to this button.
				e.TargetScope = container;
				e.PopScopeAction = this.CloseFlyoutAndFocus;
			}
		}
	}

	/// <summary>
	/// Raised when this element is about to launch an action for the invoked KeyTip.
	/// </summary>
	/// <param name="e">The <see cref="KeyTipOpeningEventArgs"/> that contains the event data.</param>
	protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e) { }

	/// <summary>
	/// Gets or sets the footer portion of a screen tip.
	/// </summary>
	/// <value>
	/// The footer of a screen tip.
	/// </value>
	public object? ScreenTipFooter {
		get => GetValue(ScreenTipFooterProperty);
		set => SetValue(ScreenTipFooterProperty, value);
	}

	/// <summary>
	/// Gets or sets the content or header portion of a screen tip.
	/// </summary>
	/// <value>
	/// The header of a screen tip.
	/// </value>
	public object? ScreenTipHeader {
		get => GetValue(ScreenTipHeaderProperty);
		set => SetValue(ScreenTipHeaderProperty, value);
	}

	/// <summary>
	/// Gets or sets the small icon.
	/// </summary>
	/// <returns>
	/// The small icon.
	/// </returns>
	public object? SmallIcon {
		get => GetValue(SmallIconProperty);
		set => SetValue(SmallIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the control title.
	/// </summary>
	/// <value>
	/// The control title.
	/// </value>
	public string? Title {
		get => GetValue(TitleProperty);
		set => SetValue(TitleProperty, value);
	}

	/// <summary>
	/// Gets or sets the overall toolbar item collapse behavior.
	/// </summary>
	public ItemCollapseBehavior ToolBarItemCollapseBehavior {
		get => GetValue(ToolBarItemCollapseBehaviorProperty);
		set => SetValue(ToolBarItemCollapseBehaviorProperty, value);
	}

	/// <summary>
	/// Gets or sets the overall toolbar item variant behavior.
	/// </summary>
	public ItemVariantBehavior ToolBarItemVariantBehavior {
		get => GetValue(ToolBarItemVariantBehaviorProperty);
		set => SetValue(ToolBarItemVariantBehaviorProperty, value);
	}

	/// <summary>
	/// Returns a <see cref="System.String"/> that represents this instance.
	/// </summary>
	/// <returns>
	/// A <see cref="System.String"/> that represents this instance.
	/// </returns>
	public override string ToString() {
		// A null label renders as Label=''.
		return $"{this.GetType().FullName}[Label='{this.Label}']";
	}
	
	/// <summary>
	/// Called when the validation of a dependency property that is set on this object produces an error.
	/// </summary>
	/// <param name="property"></param>
	/// <param name="state"></param>
	/// <param name="error"></param>
	protected override void UpdateDataValidation(AvaloniaProperty property, BindingValueType state, Exception? error) {
		// Binding errors on Command are swallowed here. Every other property and validation state
		// still reaches the base implementation.
		if (property == CommandProperty) {
			if (state == BindingValueType.BindingError) {
				return;
			}
		}
		
		base.UpdateDataValidation(property, state, error);
	}

	/// <summary>
	/// Gets or sets the variant size.
	/// </summary>
	public VariantSize VariantSize {
		get => GetValue(VariantSizeProperty);
		set => SetValue(VariantSizeProperty, value);
	}

	/// <summary>
	/// Closes the flyout and focuses this button.
	/// </summary>
	private void CloseFlyoutAndFocus() {
		this.CloseFlyout();
		// Focusing with the Tab navigation method marks this as keyboard-driven focus, matching
		// how the flyout was opened.
		this.Focus(NavigationMethod.Tab, KeyModifiers.None);
	}

	/// <summary>
	/// Returns whether no active button is set.
	/// </summary>
	internal static bool HasNoActiveButton() => activeButton == null;

	/// <summary>
	/// Returns the active button, if any.
	/// </summary>
	internal static BarButton? GetActiveButton() => activeButton;
}
