using System;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a menu item in bar menus: the menu counterpart of <see cref="BarButton"/>, <see cref="BarPopupButton"/> and <see cref="BarToggleButton"/>.
/// </summary>
public class BarMenuItem : MenuItem, ISupportsCoerceKeyTipText, ISupportsCoerceLabel
{
	/// <summary>
	/// Key tip invocations bubble, so every BarMenuItem on the route sees an event raised by a
	/// nested item. OnKeyTipInvoked filters by source.
	/// </summary>
	static BarMenuItem() => KeyTipService.KeyTipInvokedEvent.AddClassHandler<BarMenuItem>((x, e) => x.OnKeyTipInvoked(e));

	/// <summary>Identifies the <see cref="Key"/> property.</summary>
	public static readonly StyledProperty<string?> KeyProperty = BarControlService.KeyProperty.AddOwner<BarMenuItem>();

	/// <summary>Identifies the <see cref="IsInputGestureTextVisible"/> property.</summary>
	public static readonly StyledProperty<bool> IsInputGestureTextVisibleProperty = BarControlService.IsInputGestureTextVisibleProperty.AddOwner<BarMenuItem>();

	/// <summary>Identifies the <see cref="KeyTipText"/> property.</summary>
	public static readonly StyledProperty<string> KeyTipTextProperty = KeyTipService.KeyTipTextProperty.AddOwner<BarMenuItem>();

	/// <summary>Identifies the <see cref="Label"/> property.</summary>
	public static readonly StyledProperty<string?> LabelProperty = BarControlService.LabelProperty.AddOwner<BarMenuItem>();

	/// <summary>Identifies the <see cref="PopupOpeningCommand"/> property.</summary>
	public static readonly StyledProperty<ICommand?> PopupOpeningCommandProperty =
		AvaloniaProperty.Register<BarMenuItem, ICommand?>(nameof(PopupOpeningCommand));

	/// <summary>Identifies the <see cref="SmallIcon"/> property.</summary>
	public static readonly StyledProperty<object?> SmallIconProperty = BarControlService.SmallIconProperty.AddOwner<BarMenuItem>();

	/// <summary>
	/// Starts true so an item without a command counts as executable before the first
	/// UpdateEnabledProperties. The popup flag starts false because the item has no submenu yet.
	/// </summary>
	private bool canEffectivelyExecute = true;
	private bool canEffectivelyOpenPopup;
	private ICommand? subscribedCommand;

	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	public BarMenuItem()
	{
		// The label and the small icon show as the header and the icon, unless those are set
		this.Bind(HeaderProperty, this.GetObservable(LabelProperty));
		this.Bind(IconProperty, this.GetObservable(SmallIconProperty));
	}

	/// <summary>
	/// Initializes a new instance of the class with a label.
	/// </summary>
	public BarMenuItem(string label) : this() => this.Label = label;

	#region Properties

	/// <summary>Gets or sets whether the input gesture text is shown.</summary>
	public bool IsInputGestureTextVisible
	{
		get => this.GetValue(IsInputGestureTextVisibleProperty);
		set => this.SetValue(IsInputGestureTextVisibleProperty, value);
	}

	/// <summary>Gets the popup of the submenu (template part <c>PART_Popup</c>).</summary>
	public Popup? Popup { get; private set; }

	/// <summary>Gets whether the item's command can execute.</summary>
	public bool CanEffectivelyExecute
	{
		get => this.canEffectivelyExecute;
		// IsEnabledCore reads this flag, so the effective enabled state must be recomputed after
		// every change.
		protected set { this.canEffectivelyExecute = value; this.UpdateIsEffectivelyEnabled(); }
	}

	/// <summary>Gets whether the item's submenu can open.</summary>
	public bool CanEffectivelyOpenPopup
	{
		get => this.canEffectivelyOpenPopup;
		// Same as CanEffectivelyExecute: IsEnabledCore depends on this flag.
		protected set { this.canEffectivelyOpenPopup = value; this.UpdateIsEffectivelyEnabled(); }
	}

	/// <summary>Gets whether a click toggles <see cref="MenuItem.IsChecked"/> here, where the menu does not do it (items with a submenu).</summary>
	protected virtual bool CanExplicitlyToggleOnClick => false;

	/// <summary>Gets whether the item can be checked.</summary>
	public bool IsCheckable => this.ToggleType != MenuItemToggleType.None;

	/// <inheritdoc/>
	protected override bool IsEnabledCore => this.IsEnabled && (this.CanEffectivelyExecute || this.CanEffectivelyOpenPopup);

	/// <summary>Gets or sets the key that identifies the item.</summary>
	public string? Key
	{
		get => this.GetValue(KeyProperty);
		set => this.SetValue(KeyProperty, value);
	}

	/// <summary>Gets or sets the key tip text; generated from <see cref="Label"/> when not set.</summary>
	public string KeyTipText
	{
		get => this.GetValue(KeyTipTextProperty);
		set => this.SetValue(KeyTipTextProperty, value);
	}

	/// <summary>Gets or sets the label; generated from <see cref="Key"/> when not set.</summary>
	public string? Label
	{
		get => this.GetValue(LabelProperty);
		set => this.SetValue(LabelProperty, value);
	}

	/// <summary>Gets or sets the command that runs when the submenu opens (e.g. to fill it).</summary>
	public ICommand? PopupOpeningCommand
	{
		get => this.GetValue(PopupOpeningCommandProperty);
		set => this.SetValue(PopupOpeningCommandProperty, value);
	}

	/// <summary>Gets or sets the small icon.</summary>
	public object? SmallIcon
	{
		get => this.GetValue(SmallIconProperty);
		set => this.SetValue(SmallIconProperty, value);
	}

	#endregion

	/// <inheritdoc/>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
	{
		var itemContainerTemplateSelector = BarControlService.GetItemContainerTemplateSelector(this);
		// Fallback order: the selector's container, then a wrapper around the item itself, then a
		// plain BarMenuItem. A null selector skips straight to the wrapper.
		return BarMenuControlWrapper.WrapContainer(itemContainerTemplateSelector?.CreateItemsControlContainer(this, item))
			?? BarMenuControlWrapper.WrapItem(item)
			?? new BarMenuItem();
	}

	/// <inheritdoc/>
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
	{
		// Items that are already menu controls act as their own container. They get no recycle
		// key, so they are never recycled.
		if (!base.NeedsContainerOverride(item, index, out _) || (item is AvaloniaObject avaloniaObject && BarControlService.GetIsMenuControl(avaloniaObject)))
		{
			recycleKey = null;
			return false;
		}

		// Generated containers share DefaultRecycleKey, so any of them can be reused for any item.
		recycleKey = DefaultRecycleKey;
		return true;
	}

	/// <inheritdoc/>
	protected override void OnClick(RoutedEventArgs e)
	{
		// Toggles before base.OnClick so the Click handlers and the command already see the new
		// IsChecked. SetCurrentValue keeps any binding on IsChecked in place.
		if (this.CanExplicitlyToggleOnClick && this.IsCheckable)
			this.SetCurrentValue(IsCheckedProperty, !this.IsChecked);
		base.OnClick(e);
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new BarMenuItemAutomationPeer(this);

	/// <summary>
	/// Called when the item's key tip is invoked: opens the submenu as a new key tip scope, or else clicks the item and closes the menu.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e)
	{
		// Ignores events bubbling up from descendant items; only the item whose key tip was
		// pressed acts.
		if (e.Source != this)
			return;

		// Marked handled in both branches so no other handler on the route acts on the same key
		// tip.
		e.Handled = true;
		if (this.HasSubMenu)
		{
			this.SetCurrentValue(IsSubMenuOpenProperty, true);
			// The submenu's content becomes the next key tip scope. It is null when the template
			// has no PART_Popup, which is then passed on as the target scope.
			e.TargetScope = this.Popup?.Child;
			// Leaving the submenu scope closes it and puts focus back on this item as keyboard
			// navigation would.
			e.PopScopeAction = () => { this.Close(); this.Focus(NavigationMethod.Tab); };
		}
		else
		{
			e.CanRestoreFocus = true;
			this.RaiseEvent(new RoutedEventArgs(ClickEvent));
			// Closes the whole enclosing menu, not just this item, unless the item is set to stay
			// open.
			if (!this.StaysOpenOnClick)
				this.FindLogicalAncestorOfType<MenuBase>()?.Close();
		}
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		if (change.Property == CommandProperty)
		{
			// Unsubscribes from the previous command first so a replaced command never keeps
			// calling back into this item.
			if (this.subscribedCommand is not null)
				this.subscribedCommand.CanExecuteChanged -= this.OnCommandCanExecuteChanged;
			this.subscribedCommand = this.Command;
			if (this.subscribedCommand is not null)
				this.subscribedCommand.CanExecuteChanged += this.OnCommandCanExecuteChanged;
		}

		// ItemCount is included because HasSubMenu, and with it CanEffectivelyOpenPopup, depends
		// on it.
		if (change.Property == CommandProperty || change.Property == CommandParameterProperty
			|| change.Property == PopupOpeningCommandProperty || change.Property == ItemCountProperty)
			this.UpdateEnabledProperties();
		else if (change.Property == IsSubMenuOpenProperty && change.GetNewValue<bool>())
		{
			// The root bar control may cancel the opening (e.g. in its MenuOpening event)
			if (BarControlService.GetRootBarControl(this)?.NotifyMenuOpening(this) == false)
				this.SetCurrentValue(IsSubMenuOpenProperty, false);
			else
				CommandHelper.Invoke(this.PopupOpeningCommand, this.CommandParameter, CommandOperation.Execute);
		}
	}

	/// <inheritdoc/>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
	{
		container.ValidateContainerForMenuContext();
		container.BindToCommonPropertiesFromParentElement(this);
		base.PrepareContainerForItemOverride(container, item, index);
	}

	/// <summary>
	/// Updates <see cref="CanEffectivelyExecute"/> and <see cref="CanEffectivelyOpenPopup"/>.
	/// </summary>
	protected virtual void UpdateEnabledProperties()
	{
		// An item with no command counts as executable, so it stays enabled.
		this.CanEffectivelyExecute = (this.Command is null) || CommandHelper.CanExecute(this.Command, this.CommandParameter);
		// The popup counts only if there are items. Example: a command that can't execute and 3
		// items leave the item enabled via the popup; with 0 items it is disabled.
		this.CanEffectivelyOpenPopup = this.HasSubMenu
			&& ((this.PopupOpeningCommand is null) || CommandHelper.CanExecute(this.PopupOpeningCommand, this.CommandParameter));
	}

	private void OnCommandCanExecuteChanged(object? sender, EventArgs e) => this.UpdateEnabledProperties();

	/// <inheritdoc/>
	protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e)
	{
		base.OnAttachedToLogicalTree(e);
		// Subscribes only when not already subscribed, so a command set while attached isn't
		// hooked twice.
		if (this.subscribedCommand is null && (this.subscribedCommand = this.Command) is not null)
			this.subscribedCommand.CanExecuteChanged += this.OnCommandCanExecuteChanged;
		// CanExecute may have changed while detached and unsubscribed, so the state is recomputed
		// on every attach.
		this.UpdateEnabledProperties();
	}

	/// <inheritdoc/>
	protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e)
	{
		base.OnDetachedFromLogicalTree(e);
		if (this.subscribedCommand is not null)
			this.subscribedCommand.CanExecuteChanged -= this.OnCommandCanExecuteChanged;
		// Cleared so the next attach subscribes again.
		this.subscribedCommand = null;
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);
		// Stays null when the template has no PART_Popup.
		this.Popup = e.NameScope.Find<Popup>("PART_Popup");
	}
}
