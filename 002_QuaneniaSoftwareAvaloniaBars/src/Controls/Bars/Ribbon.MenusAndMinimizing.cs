/*
 * Tracks whether the ribbon is minimized and whether its minimized popup is open, handles
 * context-menu requests, and fills the ribbon's options, quick access toolbar customize, group
 * overflow and tab overflow menus. A change to IsMinimized reaches OnIsMinimizedChanged through a
 * class handler. That method updates the pseudo-class and tab content visibility, moves the
 * primary content between its host and the popup, and closes the backstage and the popup.
 * IsMinimizedPopupOpen is coerced to false until containers are prepared, so opening the popup
 * earlier has no effect. The overflow menu builders clone items into the menu and return any
 * disposables created while cloning to the caller.
 */
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>Represents rich command and navigation interface built upon a tabbed user interface model.</summary>
public partial class Ribbon : SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl
{
	/// <summary>
	/// Registered at class level, so every Ribbon reacts. A minimized change runs the full update,
	/// while a popup-open change only recomputes tab content visibility.
	/// </summary>
	private static void RegisterIsMinimizedClassHandlers()
	{
		IsMinimizedProperty.Changed.AddClassHandler<Ribbon>((r, e) =>
		{
			r.OnIsMinimizedChanged();
		});

		IsMinimizedPopupOpenProperty.Changed.AddClassHandler<Ribbon>((r, e) =>
		{
			r.UpdateIsTabContentVisible();
		});
	}

	/// <summary>
	/// A null base value is replaced by a new RibbonQuickAccessToolBar, so coercion never yields
	/// null; each coercion of null creates a fresh instance.
	/// </summary>
	private static object? GetCorrectQuickAccessToolBar(AvaloniaObject d, object? baseValue)
	{
		return baseValue ?? new RibbonQuickAccessToolBar();
	}

	/// <summary>
	/// Returns false when the popup is already closed, so callers can tell whether the close
	/// request did anything.
	/// </summary>
	internal bool CloseMinimizedPopup(bool viaKeyboard)
	{
		if (!IsMinimizedPopupOpen)
			return false;

		using var scope = logger?.BeginScope();

		// The selected tab header is scrolled into view only when the popup was opened with the
		// keyboard and is also being closed with the keyboard.
		if (tabHeaderItemsControl?.WasPopupOpenedWithKeyboard == true && viaKeyboard)
			BringSelectedTabHeaderIntoView(true);

		IsMinimizedPopupOpen = false;

		return true;
	}

	/// <summary>
	/// Without a toolbar the mode is forced to None, which makes InitializeOptionsButtonMenu leave
	/// out its quick access toolbar section.
	/// </summary>
	private static RibbonQuickAccessToolBarMode CoerceQuickAccessToolBarMode(AvaloniaObject d, RibbonQuickAccessToolBarMode value)
	{
		return ((Ribbon)d).QuickAccessToolBar is null
			? RibbonQuickAccessToolBarMode.None
			: value;
	}

	/// <summary>
	/// Yields false until the ribbon has prepared its containers, and also when the sender is not a
	/// Ribbon, so an early request to open the popup leaves it closed.
	/// </summary>
	private static bool CoerceIsMinimizedPopupOpen(AvaloniaObject sender, bool value)
	{
		return ((sender as Ribbon)?.hasPreparedContainers == true)
			? value
			: false;
	}

	private void HandleOnContextRequested(object? sender, ContextRequestedEventArgs e)
	{
		NotifyContextRequested(e);
	}

	/// <summary>
	/// If the element under the pointer is disabled and sits inside the source, the original event
	/// is marked handled and a fresh ContextRequested is raised on that disabled element. Otherwise
	/// the source's context menu is opened, and the event counts as handled only if a menu was
	/// shown.
	/// </summary>
	internal void NotifyContextRequested(ContextRequestedEventArgs e)
	{
		if (e.Handled)
			return;

		if (e.Source is not Control sourceObj)
			return;

		// A position is needed for the hit test; when it is unavailable, the request goes straight
		// to the source element.
		if (e.TryGetPosition(sourceObj, out var position))
		{
			var hitElement = sourceObj.InputHitTest(position, false) as InputElement;
			if (hitElement is not null && !hitElement.IsEffectivelyEnabled && sourceObj.IsVisualAncestorOf(hitElement))
			{
				e.Handled = true;
				hitElement.RaiseEvent(new ContextRequestedEventArgs());
				return;
			}
		}

		e.Handled = this.OpenContextMenuForElement(sourceObj);
	}

	/// <summary>Opens the context menu of the specified element, if one is available.</summary>
	/// <param name="sourceObj">The element for which to open a context menu.</param>
	/// <returns><c>true</c> if a context menu was opened; otherwise, <c>false</c>.</returns>
	public bool OpenContextMenuForElement(Control sourceObj)
	{
		// Returns false when no target is found or no flyout is created for it; only when both
		// exist is the flyout shown at the target.
		var target = MenuHelper.FindContextMenuTarget(sourceObj);
		if (target is null)
			return false;

		var flyout = CreateControlContextMenu(target);
		if (flyout is null)
			return false;

		flyout.ShowAt(target, true);
		return true;
	}

	/// <summary>
	/// Builds up to three sections: layout mode, minimize, and quick access toolbar. A separator is
	/// added only when earlier items exist. For example, with CanChangeLayoutMode false, a
	/// minimizable ribbon with visible tabs, and the toolbar mode Visible, the menu is heading,
	/// Minimize, Always show, separator, Hide.
	/// </summary>
	internal void InitializeOptionsButtonMenu(BarPopupButtonBase menu)
	{
		// Customize Ribbon Button
		menu.Items.Clear();

		// Set Simplified Layout Mode
		// Mutually exclusive
		if (this.CanChangeLayoutMode)
		{
			menu.Items.Add(MenuHelper.CreateBarMenuHeading(SR.GetString(SRName.UIRibbonMenuHeaderRibbonLayoutText)));
			menu.Items.Add(MenuHelper.CreateBarMenuItem(
				"SetClassicLayoutMode",
				SR.GetString(SRName.UIRibbonMenuItemClassicRibbonText),
				this.SetLayoutModeCommand,
				RibbonLayoutMode.Classic,
				this.LayoutMode == RibbonLayoutMode.Classic));
			menu.Items.Add(MenuHelper.CreateBarMenuItem(
				"SetSimplifiedLayoutMode",
				SR.GetString(SRName.UIRibbonMenuItemSimplifiedRibbonText),
				this.SetLayoutModeCommand,
				RibbonLayoutMode.Simplified,
				this.LayoutMode == RibbonLayoutMode.Simplified));
		}

		// Minimize Ribbon
		// Mutually exclusive
		if (this.IsMinimizable == true && this.AreTabsVisible)
		{
			// Keeps the menu from starting with a separator when the layout section was skipped.
			if (menu.Items.Count > 0)
				menu.Items.Add(MenuHelper.CreateBarMenuSeparator());
			menu.Items.Add(MenuHelper.CreateBarMenuHeading(SR.GetString(SRName.UIRibbonMenuHeaderShowRibbonText)));

			menu.Items.Add(MenuHelper.CreateBarMenuItem(
				"MinimizeRibbon",
				SR.GetString(SRName.UIRibbonMenuItemMinimizeText),
				this.SetIsMinimizedCommand,
				true,
				this.IsMinimized));
			menu.Items.Add(MenuHelper.CreateBarMenuItem(
				"AlwaysShowRibbon",
				SR.GetString(SRName.UIRibbonMenuItemAlwaysShowRibbonText),
				this.SetIsMinimizedCommand,
				false,
				!this.IsMinimized));
		}

		// Show/Hide Quick Access Toolbar
		var qatMode = QuickAccessToolBarMode;
		// None leaves out the section entirely; Hidden offers Show, and any other mode offers
		// Hide.
		if (qatMode != RibbonQuickAccessToolBarMode.None)
		{
			if (menu.Items.Count > 0)
				menu.Items.Add(MenuHelper.CreateBarMenuSeparator());

			if (qatMode != RibbonQuickAccessToolBarMode.Hidden)
			{
				menu.Items.Add(MenuHelper.CreateBarMenuItem(
					"HideQuickAccessToolBar",
					SR.GetString(SRName.UIRibbonMenuItemHideQuickAccessToolBarText),
					SetQuickAccessToolBarModeCommand,
					RibbonQuickAccessToolBarMode.Hidden));
			}
			else
			{
				menu.Items.Add(MenuHelper.CreateBarMenuItem(
					"ShowQuickAccessToolBar",
					SR.GetString(SRName.UIRibbonMenuItemShowQuickAccessToolBarText),
					SetQuickAccessToolBarModeCommand,
					RibbonQuickAccessToolBarMode.Visible));
			}
		}
	}

	/// <summary>
	/// Adds a heading, then the common items followed by a separator if there are any, then a
	/// location toggle that targets the opposite location, then a show/hide toggle. A labels toggle
	/// is added only when the toolbar is below.
	/// </summary>
	internal void InitializeQuickAccessToolBarCustomizeButtonMenu(RibbonQuickAccessToolBarCustomizeButton menu)
	{
		// Customize Quick Access Toolbar
		menu.Items.Clear();
		menu.Items.Add(MenuHelper.CreateBarMenuHeading(SR.GetString(SRName.UIRibbonMenuHeaderCustomizeQatText)));

		var items = this.CreateCommonItemsForMenu();
		// A null or empty result adds neither items nor the trailing separator.
		if (items?.Any() == true)
		{
			foreach (var item in items)
				menu.Items.Add(item);

			menu.Items.Add(MenuHelper.CreateBarMenuSeparator());
		}

		// Show Quick Access Toolbar Below the Ribbon/Above the Ribbon
		// Mutually exclusive
		var qatLocation = this.QuickAccessToolBarLocation;
		menu.Items.Add(MenuHelper.CreateBarMenuItem(
			qatLocation == RibbonQuickAccessToolBarLocation.Below ? "ShowQuickAccessToolBarAbove" : "ShowQuickAccessToolBarBelow",
			SR.GetString(qatLocation == RibbonQuickAccessToolBarLocation.Below ? SRName.UIRibbonMenuItemShowQuickAccessToolBarAboveText : SRName.UIRibbonMenuItemShowQuickAccessToolBarBelowText),
			this.SetQuickAccessToolBarLocationCommand,
			qatLocation == RibbonQuickAccessToolBarLocation.Below ? RibbonQuickAccessToolBarLocation.Above : RibbonQuickAccessToolBarLocation.Below));

		// Hide Quick Access Toolbar
		// Mutually exclusive
		var qatMode = QuickAccessToolBarMode;
		menu.Items.Add(MenuHelper.CreateBarMenuItem(
			qatMode == RibbonQuickAccessToolBarMode.Hidden ? "ShowQuickAccessToolBar" : "HideQuickAccessToolBar",
			SR.GetString(qatMode == RibbonQuickAccessToolBarMode.Hidden ? SRName.UIRibbonMenuItemShowQuickAccessToolBarText : SRName.UIRibbonMenuItemHideQuickAccessToolBarText),
			this.SetQuickAccessToolBarModeCommand,
			qatMode == RibbonQuickAccessToolBarMode.Hidden ? RibbonQuickAccessToolBarMode.Visible : RibbonQuickAccessToolBarMode.Hidden));

		// Show Labels on Quick Access Toolbar
		if (qatLocation == RibbonQuickAccessToolBarLocation.Below)
		{
			var allowLabelsOnQuickAccessToolBar = this.AllowLabelsOnQuickAccessToolBar;
			menu.Items.Add(MenuHelper.CreateBarMenuItem(
				allowLabelsOnQuickAccessToolBar ? "HideQuickAccessToolBarLabels" : "ShowQuickAccessToolBarLabels",
				SR.GetString(!allowLabelsOnQuickAccessToolBar ? SRName.UIRibbonMenuItemShowQuickAccessToolBarLabelsText : SRName.UIRibbonMenuItemHideQuickAccessToolBarLabelsText),
				this.ToggleAllowLabelsOnQuickAccessToolBarCommand));
		}
	}

	/// <summary>
	/// Lists the owner group's items whose VariantSize is Overflow, cloned for the menu.
	/// Disposables from every clone are gathered into one list that is created only when needed, so
	/// null is returned when cloning produced none. Disposables are kept even when the clone itself
	/// is null.
	/// </summary>
	internal List<IDisposable>? InitializeRibbonGroupOverflowButtonMenu(RibbonGroupOverflowButton menu)
	{
		var disposableList = default(List<IDisposable>);

		// Copy templates from the Ribbon
		BarControlService.SetItemContainerTemplateSelector(menu, this.ItemContainerTemplateSelector);

		// Add items
		menu.Items.Clear();
		if (menu.Owner is { } parentRibbonGroup)
		{
			foreach (var item in parentRibbonGroup.GetContainedVariantSizeItems())
			{
				if (item.VariantSize == VariantSize.Overflow)
				{
					var cloneableItem = CloneItemForMenuContext(this.CloneService, item, out var disposableList2);
					if (cloneableItem is not null)
						menu.Items.Add(cloneableItem);

					if (disposableList2 is not null)
					{
						disposableList ??= new List<IDisposable>();
						disposableList.AddRange(disposableList2);
					}
				}
			}
		}

		return disposableList;
	}

	/// <summary>
	/// Walks the owner's items in order, and each sub-container starts a new group; items before
	/// the first sub-container are ignored. Overflow items of a group that does not overflow to
	/// itself are listed under a heading with the group's label, preceded by a separator when the
	/// menu already has items. Any non-overflow item in a group sets hasMore, and the group itself
	/// is then cloned and appended when the group ends.
	/// </summary>
	internal List<IDisposable>? InitializeRibbonTabItemOverflowButtonMenu(RibbonTabItemOverflowButton menu)
	{
		var disposableList = default(List<IDisposable>);

		// Copy templates from the Ribbon
		BarControlService.SetItemContainerTemplateSelector(menu, this.ItemContainerTemplateSelector);

		// Add items
		menu.Items.Clear();
		if (menu.Owner is { } parent)
		{
			ISubContainerVariantSizeItem? group = null;
			var hasMore = false;
			var insertedSeparator = false;

			// Called when the next sub-container starts and once after the loop, so the last group
			// is also emitted. Example: group G followed by A (Overflow) and B (not Overflow)
			// gives heading, clone of A, then clone of G.
			void addGroupOverflow()
			{
				if (group is not null && hasMore)
				{
					var cloneableItem = CloneItemForMenuContext(this.CloneService, group, out var disposableList2);
					if (cloneableItem is not null)
						menu.Items.Add(cloneableItem);

					if (disposableList2 is not null)
					{
						disposableList ??= new List<IDisposable>();
						disposableList.AddRange(disposableList2);
					}
				}
			}

			foreach (var itemObj in ((IVariantSizeItemContainer)parent).Items)
			{
				if (itemObj is ISubContainerVariantSizeItem subContainer && subContainer.IsSubContainer)
				{
					// Dump out previous group
					addGroupOverflow();

					// Reset for new group
					group = subContainer;
					hasMore = false;
					insertedSeparator = false;
				}
				else if (group is not null)
				{
					if (itemObj.VariantSize != VariantSize.Overflow)
						hasMore = true;
					else if (!group.OverflowsToSelf)
					{
						// Insert separator prior to items?
						if (!insertedSeparator)
						{
							insertedSeparator = true;
							// The first group's items get no leading separator because the menu is
							// still empty.
							if (menu.Items.Count > 0)
								menu.Items.Add(MenuHelper.CreateBarMenuSeparator());

							// Insert heading prior to items?
							if (group is AvaloniaObject groupObject)
								menu.Items.Add(MenuHelper.CreateBarMenuHeading(BarControlService.GetLabel(groupObject)));
						}

						var cloneableItem = CloneItemForMenuContext(this.CloneService, itemObj, out var disposableList2);
						if (cloneableItem is not null)
							menu.Items.Add(cloneableItem);

						if (disposableList2 is not null)
						{
							disposableList ??= new List<IDisposable>();
							disposableList.AddRange(disposableList2);
						}
					}
				}
			}

			// Dump out last group
			addGroupOverflow();
		}

		return disposableList;
	}

	/// <summary>
	/// Closing the popup here uses viaKeyboard false, so the tab header is not scrolled on a
	/// minimize toggle. The automation peer is told the new expand/collapse state before the final
	/// visibility update.
	/// </summary>
	private void OnIsMinimizedChanged()
	{
		this.UpdateMinimizedPseudoClass();
		this.UpdateIsTabContentVisible();
		this.UpdatePrimaryContentHost();
		IsBackstageOpen = false;

		using (logger?.BeginScope())
			this.CloseMinimizedPopup(false);

		if (ControlAutomationPeer.FromElement(this) is RibbonAutomationPeer peer)
			peer.RaiseExpandCollapseStatePropertyChangedAutomationEvent(IsMinimized);

		UpdateContentVisibilityAndRaiseIsMinimizedChanged();
	}

	private void UpdateMinimizedPseudoClass()
	{
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":minimized", IsMinimized);
	}

	private void ToggleMinimizedPopup(bool viaKeyboard)
	{
		if (IsMinimizedPopupOpen)
		{
			this.CloseMinimizedPopup(viaKeyboard);
			return;
		}

		this.OpenMinimizedPopup(viaKeyboard);
	}

	/// <summary>
	/// Tab content is shown unless the ribbon is minimized with its popup closed; for example,
	/// minimized with the popup open shows it.
	/// </summary>
	private void UpdateIsTabContentVisible()
	{
		if (tabHeaderItemsControl is null)
			return;

		tabHeaderItemsControl.IsTabContentVisible = !IsMinimized || IsMinimizedPopupOpen;
	}

	/// <summary>
	/// Ignored when the ribbon is not minimized. The keyboard flag is stored so CloseMinimizedPopup
	/// can decide whether to scroll the header, and the value still passes through coercion.
	/// </summary>
	private void OpenMinimizedPopup(bool viaKeyboard)
	{
		if (!IsMinimized)
			return;

		using var scope = logger?.BeginScope();

		if (tabHeaderItemsControl is not null)
			tabHeaderItemsControl.WasPopupOpenedWithKeyboard = viaKeyboard;
		IsMinimizedPopupOpen = true;
	}

	/// <summary>
	/// Moves primaryContent into the popup while minimized and back into the host otherwise. The
	/// guards stop a second move when the content is already in place, and without a tab header
	/// control the content stays where it is.
	/// </summary>
	private void UpdatePrimaryContentHost()
	{
		if (IsMinimized)
		{
			if (primaryContentHost?.Child is null)
				return;

			if (tabHeaderItemsControl is not null)
			{
				primaryContentHost.Child = null;
				tabHeaderItemsControl.MinimizedPopupContent = primaryContent;
			}
		}
		else
		{
			if (primaryContentHost is null || primaryContentHost.Child is not null || tabHeaderItemsControl is null)
				return;

			tabHeaderItemsControl.MinimizedPopupContent = null;
			primaryContentHost.Child = primaryContent;
		}
	}

	/// <summary>
	/// Compares the object's key against the toolbar's containers; a null object or a missing
	/// toolbar gives false.
	/// </summary>
	private bool IsOnQuickAccessToolBar(AvaloniaObject? obj)
	{
		if (obj is null)
			return false;

		var key = BarControlService.GetKey(obj);
		return QuickAccessToolBar?.FindItemContainerWithKey(key) is not null;
	}

	/// <summary>
	/// Does nothing when the ribbon is not minimizable.
	/// </summary>
	internal void ToggleMinimized()
	{
		if (IsMinimizable)
			IsMinimized = !IsMinimized;
	}

	/// <summary>
	/// Gets/sets whether the Ribbon is minimizable. When <c>true</c>, <see cref="IsMinimized">IsMinimized</see>
	/// can be changed through the Ribbon's menus.
	/// </summary>
	public bool IsMinimizable
	{
		get => this.GetValue(IsMinimizableProperty);
		set => SetValue(IsMinimizableProperty, value);
	}

	/// <summary>Gets/sets the minimized visual state of the Ribbon.  This property may be <c>true</c> or <c>false</c>.</summary>
	public bool IsMinimized
	{
		get => this.GetValue(IsMinimizedProperty);
		set
		{
			SetValue(IsMinimizedProperty, value);
		}
	}

	/// <summary>Gets/sets whether the quick access toolbar is visible within the title bar above the ribbon.</summary>
	/// <value>
	/// <c>true</c> if the quick access toolbar is visible within the title bar; otherwise, <c>false</c>.
	/// </value>
	internal bool IsQuickAccessToolBarVisibleAboveInTitleBar
	{
		get
		{
			// Even in Visible mode above, this is true only while the external host actually holds
			// the toolbar as its child.
			if (QuickAccessToolBar is not null
				&& QuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Visible
				&& QuickAccessToolBarLocation == RibbonQuickAccessToolBarLocation.Above)
				return ExternalQuickAccessToolBarHost?.Child == QuickAccessToolBar;
			return false;
		}
	}

	/// <summary>
	/// Unlike the above-title-bar check, no host is consulted here; mode and location decide.
	/// </summary>
	private bool IsQuickAccessToolBarVisibleBelow
		=> QuickAccessToolBar is not null
			&& QuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Visible
			&& QuickAccessToolBarLocation == RibbonQuickAccessToolBarLocation.Below;

	/// <summary>
	/// Gets whether the Ribbon's popup is open when the Ribbon is minimized.
	/// This property may be <c>true</c> or <c>false</c>.
	/// </summary>
	public bool IsMinimizedPopupOpen
	{
		get => this.GetValue(IsMinimizedPopupOpenProperty);
		private set => this.SetValue(IsMinimizedPopupOpenProperty, value);
	}

	/// <summary>Gets a command that sets the <see cref="IsMinimized">IsMinimized</see> property safely.</summary>
	public ICommand SetIsMinimizedCommand => this.setIsMinimizedCommand ??= new DelegateCommand<bool>(this.SetIsMinimized);
}
