using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Generators;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Styling;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>Represents an Office-style ribbon control.</summary>
public partial class Ribbon : SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl {

	/// <summary>Gets or sets the custom theme to use for the ribbon's application button.</summary>
	/// <value>A <see cref="ControlTheme"/> object to use for the application button.</value>
	public ControlTheme? ApplicationButtonTheme {
		get { return this.GetValue<ControlTheme?>(Ribbon.ApplicationButtonThemeProperty); }
		set { this.SetValue<ControlTheme?>(Ribbon.ApplicationButtonThemeProperty, value); }
	}

	/// <summary>Gets or sets the content of the ribbon's backstage area that appears when the application button is clicked.</summary>
	/// <value>The content to display in the ribbon's backstage area.</value>
	public object? BackstageContent {
		get { return this.GetValue<object?>(Ribbon.BackstageContentProperty); }
		set { this.SetValue<object?>(Ribbon.BackstageContentProperty, value); }
	}

	/// <summary>Gets or sets the name of the theme to use for the ribbon's backstage area.</summary>
	/// <value>A <see cref="ControlTheme"/> object to use for the ribbon's backstage area.</value>
	public ControlTheme? BackstageTheme {
		get { return this.GetValue<ControlTheme?>(Ribbon.BackstageThemeProperty); }
		set { this.SetValue<ControlTheme?>(Ribbon.BackstageThemeProperty, value); }
	}

	/// <summary>Gets or sets whether to display the ribbon's application button.</summary>
	/// <value>
	/// <see langword="true"/> to display the ribbon's application button; otherwise, <see langword="false"/>.
	/// </value>
	public bool IsApplicationButtonVisible {
		get { return this.GetValue<bool>(Ribbon.IsApplicationButtonVisibleProperty); }
		set { this.SetValue<bool>(Ribbon.IsApplicationButtonVisibleProperty, value); }
	}

	/// <summary>Occurs when the <see cref="Ribbon.IsCollapsed"/> property changes value.</summary>
	public event EventHandler<RoutedEventArgs>? IsCollapsedChanged {
		add { this.AddHandler(Ribbon.IsCollapsedChangedEvent, value); }
		remove { this.RemoveHandler(Ribbon.IsCollapsedChangedEvent, value); }
	}

	/// <summary>Occurs when the <see cref="Ribbon.IsMinimized"/> property changes value.</summary>
	public event EventHandler<RoutedEventArgs>? IsMinimizedChanged {
		add { this.AddHandler(Ribbon.IsMinimizedChangedEvent, value); }
		remove { this.RemoveHandler(Ribbon.IsMinimizedChangedEvent, value); }
	}

	/// <summary>Occurs when a ribbon popup window (like a menu, gallery, or chooser) is opening.</summary>
	/// <remarks>
	/// This event provides a centralized way to notify the application of controls or data needed in a popup window which may be lazily created.
	/// It's marked as handled by the ribbon after notification, so use the bubbling strategy.
	/// </remarks>
	public event EventHandler<BarMenuEventArgs>? MenuOpening {
		add { this.AddHandler(Ribbon.MenuOpeningEvent, value); }
		remove { this.RemoveHandler(Ribbon.MenuOpeningEvent, value); }
	}

	/// <summary>Occurs when an item has been added to the quick access toolbar.</summary>
	public event EventHandler<RibbonQuickAccessToolBarItemAddedEventArgs>? QuickAccessToolBarItemAdded {
		add { this.AddHandler(Ribbon.QuickAccessToolBarItemAddedEvent, value); }
		remove { this.RemoveHandler(Ribbon.QuickAccessToolBarItemAddedEvent, value); }
	}

	/// <summary>Occurs just before an item is added to the quick access toolbar.</summary>
	public event EventHandler<RibbonQuickAccessToolBarItemAddingEventArgs>? QuickAccessToolBarItemAdding {
		add { this.AddHandler(Ribbon.QuickAccessToolBarItemAddingEvent, value); }
		remove { this.RemoveHandler(Ribbon.QuickAccessToolBarItemAddingEvent, value); }
	}

	/// <summary>Occurs when the quick access toolbar location changes.</summary>
	public event EventHandler<RoutedEventArgs>? QuickAccessToolBarLocationChanged {
		add { this.AddHandler(Ribbon.QuickAccessToolBarLocationChangedEvent, value); }
		remove { this.RemoveHandler(Ribbon.QuickAccessToolBarLocationChangedEvent, value); }
	}

	/// <summary>Occurs when the quick access toolbar mode changes.</summary>
	public event EventHandler<RoutedEventArgs>? QuickAccessToolBarModeChanged {
		add { this.AddHandler(Ribbon.QuickAccessToolBarModeChangedEvent, value); }
		remove { this.RemoveHandler(Ribbon.QuickAccessToolBarModeChangedEvent, value); }
	}


	private void OnIsCollapsedChanged() {
		var args = new RoutedEventArgs {
			RoutedEvent = Ribbon.IsCollapsedChangedEvent,
			Source = this,
		};
		this.OnIsCollapsedChanged(args);
	}


	private void RaiseIsMinimizedChangedEvent() {
		var args = new RoutedEventArgs {
			RoutedEvent = Ribbon.IsMinimizedChangedEvent,
			Source = this,
		};
		this.OnIsMinimizedChanged(args);
	}


	/// <summary>
	/// Returns false when a handler cancels. When no menu is passed in, it returns true whatever
	/// the handlers leave in the args. Otherwise it returns true only when the resolved menu is a
	/// MenuFlyout holding at least one item. resolvedMenu is assigned even when the result is
	/// false.
	/// </summary>
	internal bool RaiseMenuOpeningEvent(BarMenuKind kind, MenuFlyout? menu, object owner, out MenuFlyout? resolvedMenu) {
		resolvedMenu = null;
		var args = new BarMenuEventArgs(kind) {
			Menu = menu,
			Owner = owner,
		};
		// Routed event and source are filled in only when the args do not already carry them, so
		// values set by the args' constructor are kept.
		if (args.RoutedEvent == null)
			args.RoutedEvent = Ribbon.MenuOpeningEvent;
		if (args.Source == null)
			args.Source = this;

		// Notify the application that a context menu is being created
		this.OnMenuOpening(args);

		// If the application filled in the menu during the event, use it
		resolvedMenu = args.Menu as MenuFlyout;

		if (args.Cancel)
			return false;

		// With no menu passed in, only cancellation can stop the menu.
		if (menu == null)
			return true;

		return (resolvedMenu?.Items.Count ?? 0) > 0;
	}


	/// <summary>
	/// Returns false when cancelled and true for any control other than a ContextMenu. For a
	/// ContextMenu the result also requires args.Menu to be a MenuFlyout with at least one item.
	/// </summary>
	private bool NotifyMenuOpening(BarMenuKind kind, global::Avalonia.Controls.ItemsControl menuControl) {

		// Notify the application that a context menu is being created
		var args = new BarMenuEventArgs(kind) {
			Menu = menuControl,
		};

		if (args.RoutedEvent == null)
			args.RoutedEvent = Ribbon.MenuOpeningEvent;
		if (args.Source == null)
			args.Source = this;

		this.OnMenuOpening(args);

		var menu = args.Menu as MenuFlyout;

		// If the application filled in the menu during the event, stop processing.
		if (!args.Cancel) {
			if (menuControl is ContextMenu)
				return (menu?.Items.Count ?? 0) > 0;

			return true;
		}
		return false;
	}


	/// <summary>Raises the <see cref="Ribbon.QuickAccessToolBarItemAdded"/> event.</summary>
	/// <param name="e">A <see cref="RibbonQuickAccessToolBarItemAddedEventArgs"/> that contains the event data.</param>
	internal void RaiseQuickAccessToolBarItemAddedEvent(RibbonQuickAccessToolBarItemAddedEventArgs e) {
		// Only unset fields are filled in, so a caller may supply its own source.
		if (e.RoutedEvent == null)
			e.RoutedEvent = Ribbon.QuickAccessToolBarItemAddedEvent;
		if (e.Source == null)
			e.Source = this;
		this.OnQuickAccessToolBarItemAdded(e);
	}


	/// <summary>Raises the <see cref="Ribbon.QuickAccessToolBarItemAdding"/> event.</summary>
	/// <param name="e">A <see cref="RibbonQuickAccessToolBarItemAddingEventArgs"/> that contains the event data.</param>
	internal void RaiseQuickAccessToolBarItemAddingEvent(RibbonQuickAccessToolBarItemAddingEventArgs e) {
		if (e.Source == null)
			e.Source = this;
		if (e.RoutedEvent == null)
			e.RoutedEvent = Ribbon.QuickAccessToolBarItemAddingEvent;
		this.OnQuickAccessToolBarItemAdding(e);
	}


	private void RaiseQuickAccessToolBarLocationChangedEvent() {
		var args = new RoutedEventArgs {
			RoutedEvent = Ribbon.QuickAccessToolBarLocationChangedEvent,
			Source = this,
		};
		this.OnQuickAccessToolBarLocationChanged(args);
	}
	private void RaiseQuickAccessToolBarModeChangedEvent() {
		var args = new RoutedEventArgs {
			RoutedEvent = Ribbon.QuickAccessToolBarModeChangedEvent,
			Source = this,
		};
		this.OnQuickAccessToolBarModeChanged(args);
	}


	/// <summary>Raises the <see cref="Ribbon.IsCollapsedChanged"/> event.</summary>
	/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnIsCollapsedChanged(RoutedEventArgs e) {
		this.RaiseEvent(e);
	}


	/// <summary>Raises the <see cref="Ribbon.IsMinimizedChanged"/> event.</summary>
	/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnIsMinimizedChanged(RoutedEventArgs e) {
		this.RaiseEvent(e);
	}

	/// <summary>Raises the <see cref="Ribbon.MenuOpening"/> event.</summary>
	/// <param name="e">A <see cref="BarMenuEventArgs"/> that contains the event data.</param>
	protected virtual void OnMenuOpening(BarMenuEventArgs e) {
		this.RaiseEvent(e);
	}

	/// <summary>Raises the <see cref="Ribbon.QuickAccessToolBarItemAdded"/> event.</summary>
	/// <param name="e">A <see cref="RibbonQuickAccessToolBarItemAddedEventArgs"/> that contains the event data.</param>
	protected virtual void OnQuickAccessToolBarItemAdded(RibbonQuickAccessToolBarItemAddedEventArgs e) => this.RaiseEvent(e);


	/// <summary>Raises the <see cref="Ribbon.QuickAccessToolBarItemAdding"/> event.</summary>
	/// <param name="e">A <see cref="RibbonQuickAccessToolBarItemAddingEventArgs"/> that contains the event data.</param>
	protected virtual void OnQuickAccessToolBarItemAdding(RibbonQuickAccessToolBarItemAddingEventArgs e) {
		this.RaiseEvent(e);
	}


	/// <summary>Raises the <see cref="Ribbon.QuickAccessToolBarLocationChanged"/> event.</summary>
	/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnQuickAccessToolBarLocationChanged(RoutedEventArgs e) => this.RaiseEvent(e);


	/// <summary>Raises the <see cref="Ribbon.QuickAccessToolBarModeChanged"/> event.</summary>
	/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
	protected virtual void OnQuickAccessToolBarModeChanged(RoutedEventArgs e) {
		this.RaiseEvent(e);
	}


	bool IRootBarControl.NotifyMenuOpening(BarMenuItem menuItem) {
		return NotifyMenuOpening(BarMenuKind.MenuItemSubmenu, menuItem);
	}


	bool IRootBarControl.NotifyMenuOpening(BarPopupButtonBase popupButton) {
		// Tests run in order and the first matching type decides the kind. Any other popup button
		// falls back to PopupButtonMenu.
		var kind =
			popupButton is RibbonQuickAccessToolBarCustomizeButton
			? BarMenuKind.RibbonQuickAccessToolBarCustomizeButtonMenu
			: popupButton is RibbonGroupOverflowButton
			? BarMenuKind.RibbonGroupOverflowButtonMenu
			: popupButton is RibbonOptionsButton
			? BarMenuKind.RibbonOptionsButtonMenu
			: popupButton is RibbonTabItemOverflowButton
			? BarMenuKind.RibbonTabItemOverflowButtonMenu
			: BarMenuKind.PopupButtonMenu
			;

		return NotifyMenuOpening(kind, popupButton);
	}


	/// <summary>Clones an item that is being used in a <see cref="MenuItem">menu item</see>.</summary>
	/// <param name="cloneService">The <see cref="ICloneService"/> to use to generate the clone.</param>
	/// <param name="original">The original item that was added to the <see cref="RibbonQuickAccessToolBar"/>.</param>
	/// <param name="temporaryBindings">If not <see langword="null"/>, will contain a list of the bindings made to the clone.</param>
	[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage(
		"Trimming",
		"IL2026:Members annotated with 'RequiresUnreferencedCodeAttribute' require dynamic access otherwise can break functionality when trimming application code",
		Justification = "Unreferenced code primarily applies to XAML configurations only and documentation warns against the use of trimming.")]
	internal static object? CloneItemForMenuContext(ICloneService cloneService, object original, out List<IDisposable>? temporaryBindings) {
		// Stays null unless a binding is made below.
		temporaryBindings = null;

		// Use the view model when the original has one
		var viewModel = BarsHelper.GetViewModel(original);
		// An item with a view model is returned as is, with no control cloned and no bindings
		// made.
		if (viewModel != null)
			return viewModel;

		// Determine the type of control to create for the menu
		Type? cloneType;
		// The first matching type wins. Types not listed pass a null CloneType to the clone
		// service.
		if (original is BarButton)
			cloneType = typeof(BarMenuItem);
		else if (original is BarSplitButton)
			cloneType = typeof(BarSplitMenuItem);
		else if (original is BarPopupButton)
			cloneType = typeof(BarMenuItem);
		else if (original is BarSeparator)
			cloneType = typeof(BarMenuSeparator);
		else if (original is BarMenuGalleryHostBase)
			cloneType = typeof(BarMenuItem);
		else if (original is RibbonGroupLauncherButton)
			cloneType = typeof(BarMenuItem);
		else
			cloneType = null;

		// A clone that is not a Control becomes null here, so none of the bindings below apply and
		// null is returned.
		var clone = cloneService.CreateClone(original, new CloneOptions() { CloneType = cloneType }) as Control;

		// Keep the state of the clone in sync with the original
		if ((original is BarToggleButton) && (clone is MenuItem)) {
			temporaryBindings ??= new List<IDisposable>();
			temporaryBindings.Add(clone.BindToProperty(MenuItem.IsCheckedProperty, original, BarToggleButton.IsCheckedProperty, BindingMode.TwoWay, null, null));
		}
		else if ((original is ToggleButton) && (clone is MenuItem)) {
			temporaryBindings ??= new List<IDisposable>();
			temporaryBindings.Add(clone.BindToProperty(MenuItem.IsCheckedProperty, original, ToggleButton.IsCheckedProperty, BindingMode.TwoWay, null, null));
		}
		else if ((original is TextBox) && (clone is TextBox)) {
			temporaryBindings ??= new List<IDisposable>();
			temporaryBindings.Add(clone.BindToProperty(TextBox.TextProperty, original, TextBox.TextProperty, BindingMode.TwoWay, null, null));
		}
		else if (original is BarComboBox) {
			// A combo box clone is bound only when it is a menu item holding exactly one gallery.
			// Any other shape is returned without a binding.
			if ((clone is BarMenuItem menuItem) && (menuItem.ItemCount == 1) && (menuItem.Items[0] is BarMenuGallery gallery)) {
				temporaryBindings ??= new List<IDisposable>();
				temporaryBindings.Add(gallery.BindToProperty(SelectingItemsControl.SelectedItemProperty, original, SelectingItemsControl.SelectedItemProperty, BindingMode.TwoWay, null, null));
			}
		}

		return clone;
	}


	/// <summary>Creates menu items for the common items of the quick access toolbar.</summary>
	/// <returns>The list of menu items, or <see langword="null"/> if there are none.</returns>
	private List<BarMenuItem>? CreateCommonItemsForMenu() {
		// Stays null until the first menu item is made, so when nothing matches the method returns
		// null rather than an empty list.
		var result = default(List<BarMenuItem>?);
		var quickAccessToolBar = this.QuickAccessToolBar;
		if (quickAccessToolBar?.CommonItems is not null) {
			foreach (var item in quickAccessToolBar.CommonItems) {
				var container = item as Control;
				if (container is null) {
					// An item that is not a control gets a container only through the template
					// selector. Without a selector, or when none is created, the item is skipped.
					if (this.ItemContainerTemplateSelector is { } templateSelector)
						container = BarsHelper.CreateItemsControlContainer(templateSelector, this, item);
					if (container != null) {
						container.DataContext = item;
						// The new container is measured at unbounded size and arranged once so its
						// template is applied before its key and label are read.
						container.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
						container.Arrange(new Rect(new Point(), container.DesiredSize));
						container.UpdateLayout();
					}
				}

				// Create a menu item for the item
				BarMenuItem? menuItem = null;

				if (container is not null) {
					var key = BarControlService.GetKey(container);
					var label = BarControlService.GetLabel(container);
					// Only containers with both a key and a label get a menu item, named "Toggle"
					// plus the key.
					if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(label)) {
						// If a container with the same key is already on the toolbar, the entry
						// removes that container and shows checked. Otherwise it adds the new
						// container.
						var matchingItem = quickAccessToolBar.FindItemContainerWithKey(key);
						bool exists = matchingItem != null;

						menuItem = MenuHelper.CreateBarMenuItem(
							!string.IsNullOrEmpty(key) ? "Toggle" + key : null,
							label,
							exists ? this.RemoveFromQuickAccessToolBarCommand : this.AddToQuickAccessToolBarCommand,
							exists ? matchingItem! : container,
							exists
						);
						// The automation id is copied so UI automation finds the menu item under
						// the same id as the control.
						var automationId = AutomationProperties.GetAutomationId(container);
						if (!string.IsNullOrEmpty(automationId))
							AutomationProperties.SetAutomationId(menuItem, automationId);
					}
				}

				if (menuItem is not null) {
					result ??= new();
					result.Add(menuItem);
				}
			}
		}
		return result;
	}


	/// <summary>
	/// Returns null when MenuOpening handlers cancel or leave the resolved menu empty, because a
	/// menu is always passed in here.
	/// </summary>
	private MenuFlyout? CreateControlContextMenu(Control element) {
		var menu = MenuHelper.CreateBarMenuFlyout(this);

		// Get the current setting
		var currentQuickAccessToolBarMode = this.QuickAccessToolBarMode;

		// Add the QAT items
		if (currentQuickAccessToolBarMode != RibbonQuickAccessToolBarMode.None) {
			// Add a QAT item for the element
			if (RibbonQuickAccessToolBar.TryFindElementToClone(element, out var targetElement, out bool targetElementIsContained)
				&& this.CanAddToQuickAccessToolBar(targetElement!)
			) {
				// Label choice goes in this order: a group, then an element contained in a popup,
				// then a plain element.
				bool isGroup = targetElement is RibbonGroup;

				menu.Items.Add(MenuHelper.CreateBarMenuItem("AddToQuickAccessToolBar", QuaneniaSoftware.Properties.Bars.SR.GetString(
					isGroup ? QuaneniaSoftware.Properties.Bars.SRName.UIRibbonMenuItemAddGroupToQatText
						: targetElementIsContained ? QuaneniaSoftware.Properties.Bars.SRName.UIRibbonMenuItemAddPopupToQatText
						: QuaneniaSoftware.Properties.Bars.SRName.UIRibbonMenuItemAddToQatText
				), this.AddToQuickAccessToolBarCommand, targetElement!));
				menu.Items.Add(MenuHelper.CreateBarMenuSeparator());
			}
			else if (this.CanRemoveFromQuickAccessToolBar(element)) {
				// Removal is offered only when adding was not, so an element never shows both
				// entries.
				menu.Items.Add(MenuHelper.CreateBarMenuItem("RemoveFromQuickAccessToolBar", QuaneniaSoftware.Properties.Bars.SR.GetString(QuaneniaSoftware.Properties.Bars.SRName.UIRibbonMenuItemRemoveFromQatText), this.RemoveFromQuickAccessToolBarCommand, element));
				menu.Items.Add(MenuHelper.CreateBarMenuSeparator());
			}

			// In None mode this whole block is skipped. Otherwise the entry shows the toolbar when
			// it is Hidden and hides it in any other mode, passing the opposite mode as the
			// parameter.
			menu.Items.Add(MenuHelper.CreateBarMenuItem(currentQuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden ? "ShowQuickAccessToolBar" : "HideQuickAccessToolBar", QuaneniaSoftware.Properties.Bars.SR.GetString(currentQuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden ? QuaneniaSoftware.Properties.Bars.SRName.UIRibbonMenuItemShowQatText : QuaneniaSoftware.Properties.Bars.SRName.UIRibbonMenuItemHideQatText), this.SetQuickAccessToolBarModeCommand, currentQuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden ? RibbonQuickAccessToolBarMode.Visible : RibbonQuickAccessToolBarMode.Hidden));
		}

		// Add general items
		if (this.IsMinimizable && this.AreTabsVisible) {
			// A separator is added only when items precede it.
			if (menu.Items.Count > 0)
				menu.Items.Add(MenuHelper.CreateBarMenuSeparator());
			// The parameter is the opposite of the current state, and the entry shows checked
			// while the ribbon is minimized.
			menu.Items.Add(MenuHelper.CreateBarMenuItem("ToggleRibbonMinimization", QuaneniaSoftware.Properties.Bars.SR.GetString(QuaneniaSoftware.Properties.Bars.SRName.UIRibbonMenuItemCollapseRibbonText), this.SetIsMinimizedCommand, !this.IsMinimized, this.IsMinimized));
		}

		// If the application filled in the menu during the event, use it
		return this.RaiseMenuOpeningEvent(BarMenuKind.ControlContextMenu, menu, element, out var resolvedMenu)
			? resolvedMenu
			: null
			;
	}


}
