using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// These pseudo-classes are kept in sync by UpdatePseudoClasses.
/// </summary>
[PseudoClasses(":pointerover-indicator")]
[PseudoClasses(":pressed", ":flyout-open")]
[PseudoClasses(":layout-mode-classic", ":layout-mode-simplified")]
[TemplatePart("PART_Popup", typeof(Popup))]
[TemplatePart("PART_PopupToggle", typeof(IInputElement))]
/// <summary>Acts as the base class for a button that can open a popup.</summary>
public abstract class BarPopupButtonBase : MenuBase, ICommandSource {

	// Fields
	private IDisposable? bindingForIsMouseOverToggle;
	private bool isPressed;
	private Popup? popup;
	/// <summary>
	/// Set by Close and read by OnPressed to ignore a press that lands just after a close.
	/// </summary>
	private DateTime? popupClosedTime;
	private IInputElement? popupToggle;
	/// <summary>
	/// Decides whether focus goes to the first menu item or to the items panel once the popup
	/// opens. Close and OnClosed reset it.
	/// </summary>
	private bool wasPopupOpenedWithKeyboard;

	/// <summary>Identifies the <see cref="CanEffectivelyExecute"/> avaloniaProperty.</summary>
	public static readonly StyledProperty<bool> CanEffectivelyExecuteProperty = AvaloniaProperty.Register<BarPopupButtonBase, bool>(nameof(CanEffectivelyExecute), true);

	/// <summary>Identifies the <see cref="CanEffectivelyOpenPopupProperty"/> avaloniaProperty.</summary>
	public static readonly StyledProperty<bool> CanEffectivelyOpenPopupProperty = AvaloniaProperty.Register<BarPopupButtonBase, bool>(nameof(CanEffectivelyOpenPopup), true);

	/// <summary>Identifies the <see cref="Command"/> avaloniaProperty.</summary>
	public static readonly StyledProperty<ICommand?> CommandProperty = AvaloniaProperty.Register<BarPopupButtonBase, ICommand?>(nameof(Command), enableDataValidation: true);

	/// <summary>Identifies the <see cref="CommandParameter"/> avaloniaProperty.</summary>
	public static readonly StyledProperty<object?> CommandParameterProperty = AvaloniaProperty.Register<BarPopupButtonBase, object?>(nameof(CommandParameter));

	/// <summary>Identifies the <see cref="HasLabelProperty"/> avaloniaProperty.</summary>
	public static readonly StyledProperty<bool> HasLabelProperty = BarControlService.HasLabelProperty.AddOwner<BarPopupButtonBase>();

	/// <summary>Identifies the <see cref="IsPointerOverPopupToggleProperty"/> avaloniaProperty.</summary>
	public static readonly StyledProperty<bool> IsPointerOverPopupToggleProperty = AvaloniaProperty.Register<BarPopupButtonBase, bool>(nameof(IsPointerOverPopupToggle));

	/// <summary>Identifies the <see cref="IsPressedProperty"/> avaloniaProperty.</summary>
	public static readonly DirectProperty<BarPopupButtonBase, bool> IsPressedProperty = AvaloniaProperty.RegisterDirect<BarPopupButtonBase, bool>(nameof(IsPressed), b => b.IsPressed);

	/// <summary>Identifies the <see cref="KeyTipTextProperty"/> avaloniaProperty.</summary>
	public static readonly StyledProperty<string?> KeyTipTextProperty = KeyTipService.KeyTipTextProperty.AddOwner<BarPopupButtonBase>();

	/// <summary>Identifies the <see cref="LabelProperty"/> avaloniaProperty.</summary>
	public static readonly StyledProperty<string?> LabelProperty = BarControlService.LabelProperty.AddOwner<BarPopupButtonBase>();

	/// <summary>Identifies the <see cref="ParentGalleryMinWidthProperty"/> avaloniaProperty.</summary>
	public static readonly StyledProperty<double> ParentGalleryMinWidthProperty = AvaloniaProperty.Register<BarPopupButtonBase, double>(nameof(ParentGalleryMinWidth), 0d);

	/// <summary>Identifies the <see cref="PopupIndicatorTemplateProperty"/> avaloniaProperty.</summary>
	public static readonly StyledProperty<IDataTemplate?> PopupIndicatorTemplateProperty = AvaloniaProperty.Register<BarPopupButtonBase, IDataTemplate?>(nameof(PopupIndicatorTemplate));

	/// <summary>Identifies the <see cref="PopupOpeningCommandProperty"/> avaloniaProperty.</summary>
	public static readonly StyledProperty<ICommand?> PopupOpeningCommandProperty = AvaloniaProperty.Register<BarPopupButtonBase, ICommand?>(nameof(PopupOpeningCommand), enableDataValidation: true);

	private static readonly QuaneniaSoftware.Logging.Logger logger = QuaneniaSoftware.Logging.LoggerFactory.DefaultInstance.CreateLogger(typeof(BarPopupButtonBase));

	/// <summary>Identifies the <see cref="OpeningEvent"/> routed avaloniaProperty.</summary>
	public static readonly RoutedEvent<CancelRoutedEventArgs> OpeningEvent = RoutedEvent.Register<BarPopupButtonBase, CancelRoutedEventArgs>(nameof(Opening), RoutingStrategies.Bubble);

	// Events

	/// <summary>Occurs before the popup is opened, allowing the opening to be cancelled.</summary>
	public event EventHandler<CancelRoutedEventArgs>? Opening {
		add => this.AddHandler(OpeningEvent, value);
		remove => this.RemoveHandler(OpeningEvent, value);
	}

	// Constructors

	static BarPopupButtonBase() {

		// Override default values
		FocusableProperty.OverrideDefaultValue<BarPopupButtonBase>(true);

		// Use a custom menu panel for the items
		ItemsControl.ItemsPanelProperty.OverrideDefaultValue<BarPopupButtonBase>(new FuncTemplate<Panel?>(() => new BarMenuPanel()));

		// Expose the button to automation as a control
		AutomationProperties.AccessibilityViewProperty.OverrideDefaultValue<BarPopupButtonBase>(AccessibilityView.Control);
		AutomationProperties.ControlTypeOverrideProperty.OverrideDefaultValue<BarPopupButtonBase>(AutomationControlType.Button);

		// Enable label by default
		BarControlService.IsLabelVisibleProperty.OverrideDefaultValue<BarPopupButtonBase>(true);

		// Mark the class as a menu item host
		BarControlService.IsMenuItemHostProperty.OverrideDefaultValue<BarPopupButtonBase>(true);

		// Handle property changes
		CommandProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.OnCommandChanged(e));
		// A new parameter can change CanExecute, so enabled state is recomputed.
		CommandParameterProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.OnCanExecuteChanged(x, EventArgs.Empty));
		// IsEnabledCore reads both flags, so either change must refresh effective enabled state.
		CanEffectivelyExecuteProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.UpdateIsEffectivelyEnabled());
		CanEffectivelyOpenPopupProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.UpdateIsEffectivelyEnabled());
		IsOpenProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.OnIsOpenChanged());
		IsPointerOverPopupToggleProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.UpdatePseudoClasses());
		IsPressedProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.UpdatePseudoClasses());
		// Child galleries lay out against this width, so their items host panels must re-measure.
		ParentGalleryMinWidthProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.ExecuteOnItemsControlChildren<BarMenuGallery>(c => c.InvalidateItemsHostPanelLayouts()));
		PopupOpeningCommandProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.OnPopupOpeningCommandChanged(e));
		Ribbon.LayoutModeProperty.Changed.AddClassHandler<BarPopupButtonBase>((x, e) => x.UpdatePseudoClasses());

		// Static class handlers route key tip events to the instance's virtual methods.
		KeyTipService.KeyTipInvokedEvent.AddClassHandler<BarPopupButtonBase>(OnKeyTipInvoked);
		KeyTipService.KeyTipOpeningEvent.AddClassHandler<BarPopupButtonBase>(OnKeyTipOpening);

	}

	/// <summary>Initializes a new instance of the <see cref="BarPopupButtonBase"/> class.</summary>
	protected BarPopupButtonBase() {
		QuaneniaSoftware.Properties.Bars.AssemblyInfo.Instance.ValidateLicense(this);
	}

	/// <summary>Called when the ability of the command to execute changes.</summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The arguments associated with the event.</param>
	void ICommandSource.CanExecuteChanged(object? sender, EventArgs e) {
		this.OnCanExecuteChanged(sender, e);
	}

	/// <summary>Focus the first menu item in the popup.</summary>
	private void FocusFirstMenuItem() {

		// Leave if popup isn't open
		if (this.Popup?.IsOpen != true) return;

		// Iterate the containers looking for the first control that can be focused
		for (int i = 0, n = this.Items.Count; i < n; i++) {
			// Menu items must be focusable, visible and enabled. Galleries are handled separately.
			// Unrealized indexes return null and are skipped.
			Control? container = this.ContainerFromIndex(i);

			if (container is MenuItem menuItem) {
				if (!menuItem.Focusable) continue;               // Ignore Focusable=false
				if (!menuItem.IsVisible) continue;               // Ignore invisible
				if (!menuItem.IsEnabled) continue;               // Ignore disabled

				// The logging scope stays open for the Focus call and ends when this block is
				// left.
				using var loggingScope = logger?.BeginScope();
				menuItem.Focus(NavigationMethod.Tab);
				return;
			}
			else if (container is BarMenuGallery menuGallery) {
				// Empty, hidden or disabled galleries are skipped.
				if (!menuGallery.Items.Any()) continue;
				if (!menuGallery.IsVisible) continue;
				if (!menuGallery.IsEnabled) continue;

				// Prefer the selected item
				if (menuGallery.SelectedItem != null
					&& menuGallery.ContainerFromItem(menuGallery.SelectedItem) is BarGalleryItem selectedItem
					&& selectedItem.IsEnabled) {

					using var loggingScope = logger?.BeginScope();
					selectedItem.Focus(NavigationMethod.Tab);
					return;
				}

				// Otherwise use the first enabled gallery item
				for (int j = 0; j < menuGallery.Items.Count; j++) {
					// Containers that are not realized or not gallery items are skipped.
					if (menuGallery.ContainerFromIndex(j) is not BarGalleryItem galleryItem) continue;
					if (!galleryItem.IsEnabled) continue;

					using var loggingScope = logger?.BeginScope();
					galleryItem.Focus(NavigationMethod.Tab);
					return;
				}
			}
		}

		// None of the items could be focused, put the focus directly on a descendant of the popup child
		if (this.Popup.Child is not { } child)
			return;
		// Fallback is the first focusable tab stop among the popup child's logical descendants.
		// With none, focus stays unchanged.
		if (child.GetLogicalDescendants().OfType<Control>().Where(c => c.Focusable && c.IsTabStop).FirstOrDefault() is not {} focusableControl)
			return;

		// Key tip mode ends before focus is moved to a fallback control.
		KeyTipService.Current.EnsureKeyTipModeStopped();
		using var loggingScope2 = logger?.BeginScope();
		focusableControl.Focus(NavigationMethod.Tab);
	}

	/// <summary>Returns the realized containers for the menu.</summary>
	private IEnumerable<MenuItem> GetMenuItemContainers() {
		// Only realized containers are returned, so Close reaches only those menu items.
		return this.GetRealizedContainers().OfType<MenuItem>();
	}

	/// <summary>
	/// Handles updating the command state based on the CanExecuteChanged event.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">The event data.</param>
	private void OnCanExecuteChanged(object? sender, EventArgs e) {
		this.UpdateEnabledProperties();
	}

	/// <summary>
	/// Called when a <see cref="BarPopupButtonBase"/> is closed/hidden.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">The event arguments.</param>
	private static void OnClosedGlobal(object? sender, RoutedEventArgs e) {
		// Senders of other types are ignored.
		if (sender is not BarPopupButtonBase barPopupButtonBase) return;
		barPopupButtonBase.OnClosed(e);
	}

	/// <summary>
	/// Called when a command affecting the <see cref="BarPopupButtonBase"/> changes.
	/// </summary>
	private void OnCommandChanged(AvaloniaPropertyChangedEventArgs e) {
		// Subscribes only while attached; OnAttachedToLogicalTree and OnDetachedFromLogicalTree do
		// the same work at attach and detach. This keeps subscriptions balanced.
		if (((ILogical)this).IsAttachedToLogicalTree) {
			var (oldValue, newValue) = e.GetOldAndNewValue<ICommand?>();
			if (oldValue != null)
				oldValue.CanExecuteChanged -= this.OnCanExecuteChanged;
			if (newValue != null)
				newValue.CanExecuteChanged += this.OnCanExecuteChanged;
		}

		this.UpdateEnabledProperties();
	}

	/// <summary>
	/// Called when the <see cref="MenuBase.IsOpen"/> property changes.
	/// </summary>
	private void OnIsOpenChanged() {
		// Update focus once the popup content is loaded
		_ = Dispatcher.UIThread.InvokeAsync(this.UpdateFocusAfterIsOpenChanged, DispatcherPriority.Loaded);
	}

	/// <summary>
	/// Called when a <see cref="BarPopupButtonBase"/> is receives a keytip invoked event.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">The event arguments.</param>
	private static void OnKeyTipInvoked(object? sender, RoutedEventArgs e) {
		if (sender is not BarPopupButtonBase barPopupButtonBase) return;
		// The cast assumes the event always carries KeyTipInvokedEventArgs.
		barPopupButtonBase.OnKeyTipInvoked((KeyTipInvokedEventArgs)e);
	}

	/// <summary>
	/// Called when a <see cref="BarPopupButtonBase"/> receives a keytip opening event.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">The event arguments.</param>
	private static void OnKeyTipOpening(object? sender, RoutedEventArgs e) {
		if (sender is not BarPopupButtonBase barPopupButtonBase) return;
		barPopupButtonBase.OnKeyTipOpening((KeyTipOpeningEventArgs)e);
	}

	/// <summary>
	/// Called when a <see cref="BarPopupButtonBase"/> is opened/shown.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">The event arguments.</param>
	private static void OnOpenedGlobal(object? sender, RoutedEventArgs e) {
		if (sender is not BarPopupButtonBase barPopupButtonBase) return;
		barPopupButtonBase.OnOpened(e);
	}

	/// <summary>
	/// Called when the popup toggle is pressed.
	/// </summary>
	private void OnPressed(object? sender, PointerPressedEventArgs e) {
		if (!this.CanEffectivelyOpenPopup) return;
		// Only a left press on the toggle opens or closes the popup.
		if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;

		// A press on the toggle clears any pressed state of the button part.
		this.IsPressed = false;

		// Check if the popup was closed by this control immediately before the mouse press
		// This check works around an issue where:
		//   1. Mouse press closes popup
		//   2. OnPointerPress opens popup (e.Handled was false)
		if (((DateTime.Now - this.popupClosedTime)?.TotalMilliseconds ?? double.MaxValue) < 200d) {
			// E.g. closed at t, pressed at t + 150 ms: no toggle, only focus restore while closed.
			// With no close recorded the difference is null, so the popup toggles.
			if (!this.IsOpen)
				BarsFocusManager.RestoreFocusToMainFocusScope(this);
		}
		else
			this.TogglePopup();

		// Always handled, even when no toggle happened.
		e.Handled = true;
	}

	private void OnPopupOpeningCommandChanged(AvaloniaPropertyChangedEventArgs e) {
		if (((ILogical)this).IsAttachedToLogicalTree) {

			// Unsubscribe/Subscribe the CanExecuteChanged event
			var oldValue = e.OldValue as ICommand;
			// Shares the CanExecuteChanged handler with Command, since both feed
			// UpdateEnabledProperties.
			var newValue = e.NewValue as ICommand;
			if (oldValue != null)
				oldValue.CanExecuteChanged -= this.OnCanExecuteChanged;
			if (newValue != null)
				newValue.CanExecuteChanged += this.OnCanExecuteChanged;
		}

		this.UpdateEnabledProperties();
	}

	internal Popup? Popup {
		get => this.popup;
		private set => this.popup = value;
	}

	/// <summary>
	/// Gets or sets the element that toggles the popup.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0052:Remove unread private members")]
	private IInputElement? PopupToggle {
		get => this.popupToggle;
		set {
			// Same instance returns early, so handlers are never added twice.
			if (this.popupToggle == value) return;

			// Remove inner event handlers
			if (this.bindingForIsMouseOverToggle != null) {
				// The old binding and handler are removed before the new element is stored.
				this.bindingForIsMouseOverToggle.Dispose();
				this.bindingForIsMouseOverToggle = null;
			}
			if (this.popupToggle != null)
				this.popupToggle.PointerPressed -= this.OnPressed;

			this.popupToggle = value;

			// Add inner event handlers
			if (this.popupToggle != null) {
				this.popupToggle.PointerPressed += this.OnPressed;
				// IsPointerOverPopupToggle mirrors the toggle's IsPointerOver for as long as the
				// binding lives.
				this.bindingForIsMouseOverToggle = this.BindToProperty(IsPointerOverPopupToggleProperty, this.popupToggle, InputElement.IsPointerOverProperty);
			}
		}
	}

	/// <summary>
	/// Raises the <see cref="MenuBase.Closed"/> event.
	/// </summary>
	private void RaisePopupClosedEvent() {
		// OnClosed raises the event and also clears WasPopupOpenedWithKeyboard.
		var args = new RoutedEventArgs(MenuBase.ClosedEvent, this);
		this.OnClosed(args);
	}

	/// <summary>
	/// Raises the <see cref="MenuBase.Opened"/> event.
	/// </summary>
	private void RaisePopupOpenedEvent() {
		var args = new RoutedEventArgs(MenuBase.OpenedEvent, this);
		this.OnOpened(args);
	}

	/// <summary>
	/// Raises the <see cref="Opening"/> event.
	/// </summary>
	/// <returns><c>true</c> if the popup can be opened; otherwise <c>false</c></returns>
	private bool RaisePopupOpeningEventAndCommand() {
		// Order: size constraints, then the opening command, then the Opening event, then the root
		// control. A cancel from the event skips the root; the root can still veto.
		this.UpdatePopupPlacement();

		// Raise command
		CommandHelper.Invoke(this.PopupOpeningCommand, this.CommandParameter, CommandOperation.Execute);

		// Raise event
		var args = new CancelRoutedEventArgs(BarPopupButtonBase.OpeningEvent, this);
		this.OnOpening(args);

		// Notify the root control
		if (!args.Cancel) {
			// The root bar control returning false cancels the open.
			if (BarControlService.GetRootBarControl(this) is { } rootBarControl)
				args.Cancel = !rootBarControl.NotifyMenuOpening(this);
		}

		return !args.Cancel;
	}

	/// <summary>
	/// Updates focus and automation once the popup has been opened or closed.
	/// </summary>
	private void UpdateFocusAfterIsOpenChanged() {
		// Keyboard opens focus the first menu item; pointer opens focus the items panel or the
		// button.
		if (this.IsOpen) {
			if (this.WasPopupOpenedWithKeyboard)
				this.FocusFirstMenuItem();
			else
				this.SetFocusForPopupTogglePointerPressed();
		}

		// Notify automation of the expand/collapse state
		if (ControlAutomationPeer.FromElement(this) is BarPopupButtonBaseAutomationPeer peer) {
			// The children cache is reset before announcing the new expand/collapse state.
			peer.ResetChildrenCache();
			peer.RaiseExpandCollapseStatePropertyChangedAutomationEvent(this.IsOpen);
		}
	}

	private void UpdatePseudoClasses() {
		RibbonLayoutMode mode = Ribbon.GetLayoutMode(this);
		this.PseudoClasses.SetWorkaround(":layout-mode-classic", mode == RibbonLayoutMode.Classic);
		this.PseudoClasses.SetWorkaround(":layout-mode-simplified", mode == RibbonLayoutMode.Simplified);
		this.PseudoClasses.SetWorkaround(":pointerover-indicator", this.IsPointerOverPopupToggle);
		this.PseudoClasses.SetWorkaround(":pressed", this.IsPressed);
		this.PseudoClasses.SetWorkaround(":flyout-open", this.IsOpen);
	}

	internal bool WasPopupOpenedWithKeyboard {
		get => wasPopupOpenedWithKeyboard;
		set => wasPopupOpenedWithKeyboard = value;
	}

	// Properties

	/// <summary>Gets whether the <see cref="BarPopupButtonBase"/> can effectively execute.</summary>
	public bool CanEffectivelyExecute {
		get => this.GetValue(CanEffectivelyExecuteProperty);
		protected set => this.SetValue(CanEffectivelyExecuteProperty, value);
	}

	/// <summary>Gets whether the <see cref="BarPopupButtonBase"/> can effectively open the popup.</summary>
	public bool CanEffectivelyOpenPopup {
		get => this.GetValue(CanEffectivelyOpenPopupProperty);
		protected set => this.SetValue(CanEffectivelyOpenPopupProperty, value);
	}

	// Methods

	/// <summary>
	/// Undoes the effects of the PrepareContainerForItemOverride.
	/// </summary>
	/// <param name="container">The container element.</param>
	protected override void ClearContainerForItemOverride(global::Avalonia.Controls.Control container) {
		container.ClearCommonParentElementPropertyBindings();
		base.ClearContainerForItemOverride(container);
	}

	/// <summary>
	/// Close a <see cref="BarMenu"/> or <see cref="BarButton"/> popup.
	/// </summary>
	public override void Close() {
		// A no-op when already closed. Submenus close first, then selection clears and events
		// fire.
		if (this.IsOpen) {
			foreach (MenuItem menuItem in this.GetMenuItemContainers())
				menuItem.Close();

			this.IsOpen = false;

			// Clear selection
			this.SelectedIndex = -1;

			this.UpdatePseudoClasses();
			this.RaisePopupClosedEvent();

			// Recorded last; OnPressed uses it to skip a reopen within 200 ms.
			this.popupClosedTime = DateTime.Now;
		}
	}

	/// <summary>
	/// Gets or sets the command to invoke when this button is pressed.
	/// </summary>
	public ICommand? Command {
		get => this.GetValue(CommandProperty);
		set => this.SetValue(CommandProperty, value);
	}

	/// <summary>
	/// Gets or sets the parameter to pass to the <see cref="Command"/> property of a <see cref="BarPopupButtonBase"/>.
	/// </summary>
	public object? CommandParameter {
		get => this.GetValue(CommandParameterProperty);
		set => this.SetValue(CommandParameterProperty, value);
	}

	/// <summary>
	/// Creates or identifies the element that is used to display the given item as a container element.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <param name="index">The item index.</param>
	/// <param name="recycleKey">The recycle key.</param>
	/// <returns>The element that is used to display the given item.</returns>
	protected override global::Avalonia.Controls.Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
		var itemContainerTemplateSelector = BarControlService.GetItemContainerTemplateSelector(this);
		// Resolution order: template selector container, then item wrapper, then a new
		// BarMenuItem.
		var container = BarMenuControlWrapper.WrapContainer(itemContainerTemplateSelector?.CreateItemsControlContainer(this, item));

		container ??= BarMenuControlWrapper.WrapItem(item);
		container ??= new BarMenuItem();

		return container;
	}

	internal protected virtual void ExecuteClickFromKeyboard() {
		// The flag must be set before Open so focus goes to the first menu item after loading.
		this.WasPopupOpenedWithKeyboard = true;
		this.Open();
	}

	/// <summary>Gets whether the popup button has a non-empty label</summary>
	public bool HasLabel {
		get => this.GetValue(HasLabelProperty);
		private set => this.SetValue(HasLabelProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether a control is enabled.
	/// </summary>
	/// <returns>True if this element is effectively enabled.</returns>
	protected override bool IsEnabledCore {
		get {
			// Enabled when base allows it and either the command or the popup can be used. The
			// base UpdateEnabledProperties always clears CanEffectivelyExecute.
			if (!base.IsEnabled) return false;

			return this.CanEffectivelyExecute || this.CanEffectivelyOpenPopup;
		}
	}

	/// <summary>Gets whether the mouse is over the popup toggle.</summary>
	public bool IsPointerOverPopupToggle {
		get => this.GetValue(IsPointerOverPopupToggleProperty);
		private set => this.SetValue(IsPointerOverPopupToggleProperty, value);
	}

	/// <summary>Gets whether the toggle is pressed.</summary>
	public bool IsPressed {
		get => this.isPressed;
		private set => this.SetAndRaise(IsPressedProperty, ref this.isPressed, value);
	}

	/// <summary>Gets or sets the <see cref="BarPopupButtonBase"/> key tip text.</summary>
	public string? KeyTipText {
		get => this.GetValue(KeyTipTextProperty);
		set => this.SetValue(KeyTipTextProperty, value);
	}

	/// <summary>Gets or sets the button text.</summary>
	public string? Label {
		get => this.GetValue(LabelProperty);
		set => this.SetValue(LabelProperty, value);
	}

	/// <summary>Gets the maximum height allocated to the popup.</summary>
	protected virtual double MaxPopupHeight {
		get => double.PositiveInfinity;
	}

	/// <summary>Gets the minimum required width of the popup.</summary>
	protected virtual double MinPopupWidth {
		// By default the popup is at least as wide as the button.
		get => this.Bounds.Width;
	}

	/// <summary>
	/// Returns a value that indicates whether the specified item is or is eligible to be its own container.
	/// </summary>
	/// <param name="item">The item to check.</param>
	/// <param name="index">The index of the item to check.</param>
	/// <param name="recycleKey">
	/// If the method returns false, returns null. If the method returns
	/// true, returns a recycle key which can be used to recycle containers for the item.
	/// </param>
	/// <returns>True if the item is (or is eligible to be) its own container, otherwise false.</returns>
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {

		// Items that are menu controls, or that base says need no container, are their own
		// containers and get no recycle key.
		if (!base.NeedsContainerOverride(item, index, out _) || (item is AvaloniaObject avaloniaObject && BarControlService.GetIsMenuControl(avaloniaObject))) {
			recycleKey = null;
			return false;
		}

		recycleKey = ItemsControl.DefaultRecycleKey;
		return true;
	}

	/// <summary>
	/// This method is invoked whenever the application's code calls ApplyTemplate (typically, this occurs in the OnApplyTemplate method of a derived class) on a class that overrides the normal metadata implementation of the OnApplyTemplate method.
	/// </summary>
	/// <param name="e">The event data for the ApplyTemplate event.</param>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);
		// The template is expected to supply both named parts.
		this.Popup = e.NameScope.Get<Popup>("PART_Popup");
		this.PopupToggle = e.NameScope.Get<IInputElement>("PART_PopupToggle");
	}

	/// <summary>
	/// Is invoked when a logical tree attachment is made on this element.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e) {
		base.OnAttachedToLogicalTree(e);

		// Enabled state is refreshed only when a CanExecuteChanged subscription was made.
		bool canExecuteChangedHooked = false;
		if (this.Command != null) {
			this.Command.CanExecuteChanged += this.OnCanExecuteChanged;
			canExecuteChangedHooked = true;
		}
		if (this.PopupOpeningCommand != null) {
			this.PopupOpeningCommand.CanExecuteChanged += this.OnCanExecuteChanged;
			canExecuteChangedHooked = true;
		}
		if (canExecuteChangedHooked)
			this.UpdateEnabledProperties();
	}

	/// <summary>
	/// Called when a <see cref="BarPopupButtonBase"/> is clicked.
	/// </summary>
	protected virtual void OnClick() {
		if (!this.IsOpen)
			this.Open();
	}

	protected virtual void OnClosed(RoutedEventArgs e) {
		this.RaiseEvent(e);
		this.WasPopupOpenedWithKeyboard = false;
	}

	/// <summary>
	/// Invoked whenever an unhandled <see cref="InputElement.DetachedFromLogicalTreeEvent"/> reaches an element in its route that is derived from <see cref="InputElement" />.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e) {
		base.OnDetachedFromLogicalTree(e);

		// Mirrors the subscriptions made in OnAttachedToLogicalTree.
		if (this.Command != null)
			this.Command.CanExecuteChanged -= this.OnCanExecuteChanged;
		if (this.PopupOpeningCommand != null)
			this.PopupOpeningCommand.CanExecuteChanged -= this.OnCanExecuteChanged;
	}

	/// <summary>
	/// Called when the control is removed from the visual tree.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e) {
		base.OnDetachedFromVisualTree(e);

		// Close the popup when removed
		this.Close();
	}

	/// <summary>
	/// Is invoked when a KeyDown event reaches an element.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnKeyDown(KeyEventArgs e) {
		switch (e.Key) {

			case Key.Enter:
				if (!this.IsOpen) {
					this.OnClick();
					e.Handled = true;
				}
				break;

			case Key.Escape:
				if (this.IsOpen) {
					// Focus returns to the button if it is in the main focus scope or the popup
					// was opened by keyboard. Otherwise it goes back to the main scope.
					if (BarsFocusManager.IsInMainFocusScope(this) || this.WasPopupOpenedWithKeyboard)
						this.Focus(NavigationMethod.Tab);
					else
						BarsFocusManager.RestoreFocusToMainFocusScope();

					this.Close();
					e.Handled = true;
				}
				break;

			case Key.Space:
				if (!this.IsOpen) {
					// Space down only shows the pressed state; OnKeyUp performs the click.
					this.IsPressed = true;
					e.Handled = true;
				}
				break;

			case Key.Up:
			case Key.Down:
				// Alt+Up/Down toggles; the keyboard flag is set only when opening.
				if (e.KeyModifiers.HasFlag(KeyModifiers.Alt)) {
					if (!this.IsOpen)
						this.WasPopupOpenedWithKeyboard = true;
					this.TogglePopup();
					e.Handled = true;
				}
				else if (!e.Handled && this.IsOpen && this.ItemsPanelRoot?.IsFocused == true) {
					// Move focus from the items panel to the first menu item
					this.FocusFirstMenuItem();
					e.Handled = true;
				}
				break;

		}

		// Base handling runs even when this method marked the event handled.
		base.OnKeyDown(e);
	}

	/// <summary>
	/// Called when a keytip is invoked on a <see cref="BarPopupButtonBase"/>.
	/// </summary>
	/// <param name="e">The routed event args</param>
	protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
		if (e.Source == this) {
			this.WasPopupOpenedWithKeyboard = true;
			this.Open();

			e.Handled = true;
			// Further key tips are scoped to the popup content. Leaving that scope closes the
			// popup and refocuses the button.
			e.TargetScope = this.Popup?.Child;
			e.PopScopeAction = () => {
				this.Close();
				_ = this.Focus(NavigationMethod.Tab);
			};
		}
	}

	/// <summary>
	/// Called when a keytip specific opening event occurs.
	/// </summary>
	/// <param name="e">The event args</param>
	protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e) { }

	/// <summary>
	/// Is invoked when a KeyUp event reaches an element.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnKeyUp(KeyEventArgs e) {
		switch (e.Key) {
			case Key.Space:
				if (!this.IsOpen) {
					this.OnClick();
					this.IsPressed = false;
					e.Handled = true;
				}
				break;
		}
		base.OnKeyUp(e);
	}

	/// <summary>
	/// Is invoked when the element loses focus.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnLostFocus(RoutedEventArgs e) {
		base.OnLostFocus(e);
		this.IsPressed = false;
	}

	protected virtual void OnOpened(RoutedEventArgs e) {
		this.RaiseEvent(e);
	}

	protected virtual void OnOpening(CancelRoutedEventArgs e) {
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Is called when the pointer capture is lost.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e) {
		base.OnPointerCaptureLost(e);
		this.IsPressed = false;
	}

	/// <summary>
	/// Invoked when an unhandled <see cref="InputElement.PointerPressedEvent"/> reaches an element in its route that is
	/// derived from this class. Implement this method to add class handling for this event.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnPointerPressed(PointerPressedEventArgs e) {
		base.OnPointerPressed(e);

		// Disregard press if over the toggle button
		if (this.IsPointerOverPopupToggle) return;

		// Only handle the left button
		PointerPoint point = e.GetCurrentPoint(this);
		PointerPointProperties properties = point.Properties;
		if (!properties.IsLeftButtonPressed) return;

		// Leave if not over this control
		if (!e.IsPointerOver(this)) return;

		// The click happens on release, in OnPointerReleased.
		this.IsPressed = true;
		e.Handled = true;
	}

	/// <summary>
	/// Invoked when an unhandled PointerReleasedEvent reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
	/// </summary>
	/// <param name="e">Details about the event.</param>
	protected override void OnPointerReleased(PointerReleasedEventArgs e) {
		base.OnPointerReleased(e);

		// Only a release of the left button that began the press completes it.
		if (this.IsPressed && e.InitialPressMouseButton == MouseButton.Left) {
			this.IsPressed = false;
			e.Handled = true;

			// Click only if still over
			if (e.IsPointerOver(this))
				this.OnClick();
		}
	}

	/// <summary>Opens a <see cref="BarMenu"/> or <see cref="BarButton"/> popup.</summary>
	public override void Open() {
		if (this.IsOpen) return;
		// A cancelled Opening leaves IsOpen and the pseudo-classes unchanged.
		if (!this.RaisePopupOpeningEventAndCommand()) return;

		this.IsOpen = true;
		this.UpdatePseudoClasses();
		this.RaisePopupOpenedEvent();
	}

	/// <summary>Gets the maximum required width in the parent <see cref="BarMenuGallery"/>.</summary>
	public double ParentGalleryMinWidth {
		get => this.GetValue(ParentGalleryMinWidthProperty);
		protected set => this.SetValue(ParentGalleryMinWidthProperty, value);
	}

	/// <summary>Gets or sets a template for the popup indicator arrow.</summary>
	public IDataTemplate? PopupIndicatorTemplate {
		get => this.GetValue(PopupIndicatorTemplateProperty);
		set => this.SetValue(PopupIndicatorTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the command to invoke when the popup is being opened. This is invoked before <see cref="OpeningEvent"/>.
	/// Use this event to dynamically populate the popup contents.
	/// </summary>
	public ICommand? PopupOpeningCommand {
		get => this.GetValue(PopupOpeningCommandProperty);
		set => this.SetValue(PopupOpeningCommandProperty, value);
	}

	/// <summary>
	/// Prepares the specified element to display the specified item.
	/// </summary>
	/// <param name="container">Element used to display the specified item.</param>
	/// <param name="item">The item to display.</param>
	/// <param name="index">The index of the item.</param>
	protected override void PrepareContainerForItemOverride(global::Avalonia.Controls.Control container, object? item, int index) {
		container.ValidateContainerForMenuContext();
		container.BindToCommonPropertiesFromParentElement(this);
		base.PrepareContainerForItemOverride(container, item, index);
	}

	protected virtual bool SetFocusForPopupTogglePointerPressed() {
		// Focuses the items panel root if it is an InputElement; otherwise the button takes focus.
		if (this.ItemsPanelRoot is InputElement focusableRoot)
			return focusableRoot.Focus(NavigationMethod.Unspecified);

		return this.Focus(NavigationMethod.Pointer);
	}

	/// <summary>
	/// Toggles whether the popup is open by calling <see cref="Open"/> or <see cref="Close"/>.
	/// </summary>
	public void TogglePopup() {
		if (this.IsOpen)
			this.Close();
		else
			this.Open();
	}

	/// <summary>
	/// Updates the enabled-related properties based on the state of the commands.
	/// </summary>
	protected virtual void UpdateEnabledProperties() {
		// The base never sets CanEffectivelyExecute to true. With no command at all, the popup can
		// always open; otherwise CanExecute decides.
		this.CanEffectivelyExecute = false;

		// Use the popup opening command if available, otherwise the command
		var command = this.PopupOpeningCommand ?? this.Command;

		// Update the enabled states
		this.CanEffectivelyOpenPopup = (command == null) || CommandHelper.CanExecute(command, this.CommandParameter);
	}

	/// <summary>
	/// Updates the size constraints of the popup content.
	/// </summary>
	protected virtual void UpdatePopupPlacement() {
		// Sanity checks
		if (this.Popup?.Child is not { } popupChild) return;

		if (popupChild.FindDescendantOfType<ResizablePopupContentHost>() is { } contentHost) {
			// Account for the border and adjust the required min width and max height
			var border = contentHost.FindAncestorOfType<Border>();
			var popupBorderThickness = border?.BorderThickness ?? new Thickness();

			// Border widths are removed, e.g. 100 wide with 1 + 1 border gives 98; results never
			// go below 0.
			contentHost.RequestedMinWidth = Math.Max(0d, this.MinPopupWidth - popupBorderThickness.Left - popupBorderThickness.Right);
			contentHost.MaxHeight = Math.Max(0d, this.MaxPopupHeight - popupBorderThickness.Top - popupBorderThickness.Bottom);
			// The child's own limits are reset so only the content host constrains the size.
			popupChild.MinWidth = 0d;
			popupChild.MaxHeight = double.PositiveInfinity;
		}
		else {
			// Without a resizable host, the limits apply directly to the popup child.
			popupChild.MinWidth = this.MinPopupWidth;
			popupChild.MaxHeight = this.MaxPopupHeight;
		}
	}
}
