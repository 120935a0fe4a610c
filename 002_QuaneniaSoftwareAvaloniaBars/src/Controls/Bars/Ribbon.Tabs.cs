using System;
using System.Collections.Specialized;
using System.Windows.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a ribbon of command controls that defaults to matching the style of Microsoft's Office UI.
/// </summary>
public partial class Ribbon : SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl
{
	/// <summary>
	/// Brings the header of the selected tab into view.
	/// </summary>
	/// <param name="focus">Whether to also focus the tab header.</param>
	private void BringSelectedTabHeaderIntoView(bool focus = false)
	{
		// Does nothing when the header control is missing or no tab is selected.
		if (this.tabHeaderItemsControl == null || this.SelectedIndex == -1)
			return;

		if (this.ContainerFromIndex(this.SelectedIndex) is not RibbonTabItem tabItem)
			return;

		var tabHeader = this.GetTabHeaderForTabItem(tabItem);
		if (tabHeader == null)
			return;

		tabHeader.BringIntoView();
		if (focus)
			tabHeader.Focus(NavigationMethod.Unspecified, KeyModifiers.None);
	}

	/// <summary>
	/// Coerces the toggle minimize command, falling back to the ribbon's default command.
	/// </summary>
	/// <param name="obj">The object whose value is coerced.</param>
	/// <param name="value">The proposed value.</param>
	/// <returns>The coerced value.</returns>
	private static ICommand? CoerceToggleMinimizeCommand(AvaloniaObject obj, ICommand? value)
	{
		// An explicitly set command always wins. A null value falls back to the ribbon's default,
		// and for a non-Ribbon object it stays null.
		if (value != null)
			return value;

		if (obj is Ribbon ribbon)
			return ribbon.DefaultToggleMinimizeCommand;

		return value;
	}

	/// <summary>
	/// Gets the calculated minimized control size, useful in providing the size suggestion to the OS.
	/// </summary>
	private Size MinimizedControlSize
	{
		get
		{
			var scaleUnit = LayoutSettings.Instance.ScaleUnit;
			// A scale unit of 4 or 8 picks a smaller size. Any other value uses 310 by 230.
			return scaleUnit switch
			{
				4 => new Size(270, 170),
				8 => new Size(290, 200),
				_ => new Size(310, 230)
			};
		}
	}

	/// <summary>
	/// Gets or sets the contextual tab group items control.
	/// </summary>
	private RibbonContextualTabGroupItemsControl? ContextualTabGroupItemsControl
	{
		get { return this.contextualTabGroupItemsControl; }
		set
		{
			// Bindings are moved only when the reference actually changes, so the old control is
			// unbound before the new one is bound.
			if (this.contextualTabGroupItemsControl != value)
			{
				var oldValue = this.contextualTabGroupItemsControl;
				if (oldValue != null) BarsHelper.ClearCommonParentElementPropertyBindings(oldValue);

				this.contextualTabGroupItemsControl = value;
				if (this.contextualTabGroupItemsControl != null) BarsHelper.BindToCommonPropertiesFromParentElement(this.contextualTabGroupItemsControl, this);
			}
		}
	}

	/// <summary>
	/// Gets the default command that toggles the minimized state.
	/// </summary>
	private ICommand? DefaultToggleMinimizeCommand
	{
		get { return this.defaultToggleMinimizeCommand; }
	}

	/// <summary>
	/// Gets the footer decorator control.
	/// </summary>
	private RibbonFooterControl? FooterControl
	{
		get { return this.GetValue(FooterControlProperty); }
		set { this.SetValue(FooterControlProperty, value); }
	}

	/// <summary>
	/// Gets or sets the footer presenter.
	/// </summary>
	private ContentPresenter? FooterPresenter
	{
		get { return this.footerPresenter; }
		set { this.footerPresenter = value; }
	}

	/// <summary>
	/// Gets the contextual <see cref="RibbonContextualTabGroup"/> for a specified key.
	/// </summary>
	/// <param name="key">The key for the <see cref="RibbonContextualTabGroup"/>.</param>
	/// <returns>The associated <see cref="RibbonContextualTabGroup"/> or <c>null</c>.</returns>
	internal RibbonContextualTabGroup? GetContextualTabGroup(string key)
	{
		if (this.ContextualTabGroupItemsControl != null)
		{
			for (var index = 0; index < this.ContextualTabGroupItemsControl.Items.Count; index++)
			{
				if (this.ContextualTabGroupItemsControl.ContainerFromIndex(index) is RibbonContextualTabGroup item)
					if (item.Key == key)
						return item;
			}
		}

		return null;
	}

	/// <summary>
	/// Gets the <see cref="RibbonTabHeader"/> element for a specified <see cref="RibbonTabItem"/>.
	/// </summary>
	/// <param name="tabItem">The tab item to search for.</param>
	/// <returns>The associated <see cref="RibbonTabHeader"/> or <c>null</c> if none was found.</returns>
	internal RibbonTabHeader? GetTabHeaderForTabItem(RibbonTabItem tabItem)
	{
		return this.tabHeaderItemsControl?.ContainerFromItem(tabItem) as RibbonTabHeader;
	}

	/// <summary>
	/// Gets the value of the attached <c>GroupLabelMode</c> property on the specified object.
	/// </summary>
	/// <param name="obj">The object on which to get the property value.</param>
	/// <returns>The property value.</returns>
	internal static RibbonGroupLabelMode GetGroupLabelMode(AvaloniaObject obj)
	{
		return obj.GetValue(GroupLabelModeProperty);
	}

	/// <summary>
	/// Sets the value of the attached <c>GroupLabelMode</c> property on the specified object.
	/// </summary>
	/// <param name="obj">The object to which the property is attached.</param>
	/// <param name="value">The property value to set.</param>
	internal static void SetGroupLabelMode(AvaloniaObject obj, RibbonGroupLabelMode value)
	{
		obj.SetValue(GroupLabelModeProperty, value);
	}

	/// <summary>
	/// Selects the first visible tab when no tab is selected.
	/// </summary>
	private void EnsureSelectedTab()
	{
		if (this.SelectedIndex == -1)
			this.SelectTabUsingStandardNavigation(true);
	}

	/// <summary>
	/// Gets the minimum height for items presenters.
	/// </summary>
	internal double ItemsPresenterMinHeight
	{
		get
		{
			// Normal density is used when no theme or theme definition is available.
			var density = UserInterfaceDensity.Normal;
			if (ModernTheme.TryGetCurrent(out var theme))
			{
				if (theme.Definition != null)
					density = theme.Definition.UserInterfaceDensity;
			}

			// The simplified layout uses single-row heights of 44, 48 or 52, against 106, 128 or
			// 140 for the classic layout.
			if (GetLayoutMode(this) == RibbonLayoutMode.Simplified)
			{
				return density switch
				{
					UserInterfaceDensity.Compact => 44d,
					UserInterfaceDensity.Spacious => 52d,
					_ => 48d
				};
			}

			return density switch
			{
				UserInterfaceDensity.Compact => 106d,
				UserInterfaceDensity.Spacious => 140d,
				_ => 128d
			};
		}
	}

	/// <summary>
	/// Gets the <see cref="RibbonLayoutMode"/> of the ribbon window.
	/// </summary>
	/// <param name="obj">The object to access.</param>
	internal static RibbonLayoutMode GetLayoutMode(AvaloniaObject obj)
	{
		return obj.GetValue(LayoutModeProperty);
	}

	/// <summary>
	/// Sets the <see cref="RibbonLayoutMode"/> of the ribbon window.
	/// </summary>
	/// <param name="obj">The object to access.</param>
	/// <param name="value">The value to set.</param>
	internal static void SetLayoutMode(AvaloniaObject obj, RibbonLayoutMode value)
	{
		obj.SetValue(LayoutModeProperty, value);
	}

	/// <summary>
	/// Occurs when a specific tab header is focused.
	/// </summary>
	internal void NotifyTabHeaderFocused(RibbonTabHeader tabHeader)
	{
		// Focusing a header only selects its tab. Unlike a click, it does not close the backstage
		// or toggle the minimized state.
		var tabHeaderIndex = this.tabHeaderItemsControl?.IndexFromContainer(tabHeader) ?? -1;
		if (tabHeaderIndex != -1)
		{
			if (this.SelectedIndex != tabHeaderIndex)
				this.SelectedIndex = tabHeaderIndex;
		}
	}

	/// <summary>
	/// Occurs when a tab header is selected.
	/// </summary>
	/// <param name="tabHeader">The sender of the event.</param>
	/// <param name="clickCount">Determines how to treat the tab header's click based on a provided click count.</param>
	internal void NotifyTabHeaderSelected(RibbonTabHeader tabHeader, int clickCount = 1)
	{
		// The backstage is closed first, even when the header is null or not found.
		this.IsBackstageOpen = false;

		var tabHeaderIndex = (tabHeader != null ? this.tabHeaderItemsControl?.IndexFromContainer(tabHeader) : null) ?? -1;
		if (tabHeaderIndex != -1)
		{
			// A click count of 0 or 1 selects the tab, and 0 also focuses its header. Clicking the
			// tab that is already selected toggles the minimized state instead.
			if (clickCount == 0 || clickCount == 1)
			{
				var focus = clickCount == 0;
				if (this.SelectedIndex != tabHeaderIndex)
				{
					this.SelectedIndex = tabHeaderIndex;
					// Deferred at Input priority so the header is scrolled into view after the new
					// selection has been applied. The focus flag is captured from this call.
					_ = Dispatcher.UIThread.InvokeAsync(() => this.BringSelectedTabHeaderIntoView(focus), DispatcherPriority.Input);
				}
				else
					this.ToggleIsMinimizedFromSelectedTab(focus);
			}
			else if (clickCount >= 2 && clickCount % 2 == 0)
				this.ToggleMinimized();
		}
	}

	/// <summary>
	/// Occurs after a container is prepared.
	/// </summary>
	private void OnContainerPreparedInternal(object? sender, ContainerPreparedEventArgs e)
	{
		// The flag is set before IsMinimized is coerced, so the coercion runs with containers
		// known to exist. The tab is selected before the realized list is rebuilt.
		this.hasPreparedContainers = true;
		this.CoerceValue(IsMinimizedProperty);

		this.EnsureSelectedTab();
		this.UpdateRealizedTabItems();
	}

	/// <summary>
	/// Occurs when the items collection has changed.
	/// </summary>
	private void OnItemsCollectionChangedInternal(object? sender, NotifyCollectionChangedEventArgs e)
	{
		this.RequestUpdateContextualTabGroups();
	}

	/// <summary>
	/// Occurs when the <c>Items</c> property has changed.
	/// </summary>
	private void OnItemsChanged(AvaloniaPropertyChangedEventArgs e)
	{
		// Unsubscribe from the old value
		if (e.OldValue is INotifyCollectionChanged notifyCollectionChanged)
			notifyCollectionChanged.CollectionChanged -= this.OnItemsCollectionChangedInternal;

		// An update is requested only when the old or new list had items. Two non-empty lists
		// still queue a single update because requests are coalesced.
		if (e.OldValue is System.Collections.IList oldValueList)
			if (oldValueList.Count > 0)
				this.RequestUpdateContextualTabGroups();

		if (e.NewValue is System.Collections.IList newValueList)
			if (newValueList.Count > 0)
				this.RequestUpdateContextualTabGroups();

		// Subscribe to the new value
		if (e.NewValue is not INotifyCollectionChanged navigateCollectionChanged)
			return;

		navigateCollectionChanged.CollectionChanged += this.OnItemsCollectionChangedInternal;
	}

	/// <summary>
	/// Occurs when the footer control changes.
	/// </summary>
	/// <param name="e"></param>
	private void OnFooterControlChanged(AvaloniaPropertyChangedEventArgs e)
	{
		// DataContext is cleared only when UpdateFooter assigned it from the footer content. A
		// footer control supplied directly keeps its own DataContext.
		if (e.OldValue is RibbonFooterControl footerControl && this.isFooterControlDataContextFromContent)
			footerControl.DataContext = null;
	}

	/// <summary>
	/// Updates the content of the ribbon's presenters.
	/// </summary>
	private void UpdateContentPresenters()
	{
		this.updateApplicationButton();
		this.UpdateQuickAccessToolBar();
		this.RefreshContainersForTemplateSelector();
		this.UpdateTabRowToolBar();
		this.UpdateVisualStates();
	}

	/// <summary>
	/// Occurs when the collection of items in the items view changes.
	/// </summary>
	private void OnItemsViewCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		switch (e.Action)
		{
			// Replace and Reset can remove the selected tab, so a visible tab is reselected when
			// the selection was lost.
			case NotifyCollectionChangedAction.Replace:
			case NotifyCollectionChangedAction.Reset:
				this.EnsureSelectedTab();
				break;
			case NotifyCollectionChangedAction.Remove:
				this.EnsureSelectedTab();
				this.UpdateRealizedTabItems();
				break;
			case NotifyCollectionChangedAction.Move:
				// A move only matters when the moved item had a realized container.
				if (e.OldStartingIndex != -1 && this.ContainerFromIndex(e.OldStartingIndex) != null)
					this.UpdateRealizedTabItems();
				break;
		}
	}

	/// <summary>
	/// Occurs when a RequestBringIntoView event happens.
	/// </summary>
	private void OnRequestBringIntoViewInternal(object? sender, RequestBringIntoViewEventArgs e)
	{
		// Only requests that target a tab item are marked handled, so ancestors do not scroll to
		// them. Other requests pass through.
		if (e.TargetObject is not RibbonTabItem)
			return;

		e.Handled = true;
	}

	/// <summary>
	/// Occurs when the selected index changes in the selection-based items control.
	/// </summary>
	private void OnSelectionChangedInternal(object? sender, SelectionChangedEventArgs e)
	{
		// Selection changes bubbling from nested selecting controls are ignored.
		if (e.Source != this) return;

		this.BringSelectedTabHeaderIntoView(false);
		this.AnimateTabSelectionIndicator();
		this.UpdateTabSelectionStates();

		if (this.tabHeaderItemsControl != null)
		{
			var tabHeaderAutomationPeer = ControlAutomationPeer.FromElement(this.tabHeaderItemsControl) as RibbonTabHeaderItemsControlAutomationPeer;
			tabHeaderAutomationPeer?.NotifySelectionChanged();
		}
	}

	/// <summary>
	/// Gets or sets the primary content.
	/// </summary>
	private Control? PrimaryContent
	{
		get { return this.primaryContent; }
		set { this.primaryContent = value; }
	}

	/// <summary>
	/// Gets or sets the primary content host.
	/// </summary>
	private Decorator? PrimaryContentHost
	{
		get { return this.primaryContentHost; }
		set { this.primaryContentHost = value; }
	}

	/// <summary>
	/// Handles a "request to update contextual tab groups" event, firing it asynchronously.
	/// </summary>
	internal void RequestUpdateContextualTabGroups()
	{
		// Requests made before the queued update runs collapse into one dispatch. This relies on
		// the pending flag being cleared when the update runs; otherwise no later request is
		// queued.
		if (!this.isUpdateContextualTabGroupsPending)
		{
			this.isUpdateContextualTabGroupsPending = true;
			_ = Dispatcher.UIThread.InvokeAsync(this.UpdateContextualTabGroups, DispatcherPriority.Render);
		}
	}

	/// <summary>
	/// Selects the first tab with visibility.
	/// </summary>
	internal void SelectFirstTab()
	{
		if (this.Items.Count == 0)
		{
			this.SelectedIndex = -1;
			return;
		}

		for (var index = 0; index < this.Items.Count; index++)
		{
			// Tabs without a realized container count as hidden. When no tab is visible, the
			// selection becomes -1.
			var container = this.ContainerFromIndex(index) as RibbonTabItem;
			if (container?.IsVisible != true) continue;
			this.SelectedIndex = index;
			return;
		}

		this.SelectedIndex = -1;
	}

	/// <summary>
	/// Selects a different tab based on navigation from within the currently selected tab.
	/// </summary>
	/// <param name="forward">
	/// Whether to select the next tab (<c>true</c>) or previous (<c>false</c>).
	/// </param>
	private void SelectTabUsingStandardNavigation(bool forward)
	{
		// Navigation stops at either end without wrapping, and the selection is left unchanged
		// when no visible tab is found. From a SelectedIndex of -1, forward navigation starts at
		// index 0, which is what EnsureSelectedTab relies on.
		var tabCount = this.Items.Count;
		if (forward)
		{
			var newTabIndex = this.SelectedIndex + 1;
			while (newTabIndex < tabCount)
			{
				// Find the next visible tab
				var candidateTab = this.ContainerFromIndex(newTabIndex) as RibbonTabItem;
				if (candidateTab?.IsVisible != true)
				{
					newTabIndex++;
					continue;
				}

				this.SelectedIndex = newTabIndex;
				return;
			}
		}
		else
		{
			var newTabIndex = this.SelectedIndex - 1;
			while (newTabIndex >= 0)
			{
				// Find the previous visible tab
				var candidateTab = this.ContainerFromIndex(newTabIndex) as RibbonTabItem;
				if (candidateTab?.IsVisible != true)
				{
					newTabIndex--;
					continue;
				}

				this.SelectedIndex = newTabIndex;
				return;
			}
		}
	}

	/// <summary>
	/// Gets the <see cref="RibbonTabItem"/> instance that is selected.
	/// </summary>
	internal RibbonTabItem? SelectedTabItem
	{
		get
		{
			var selectedIndex = this.SelectedIndex;
			// Returns null for an out-of-range index or for a container that is not a tab item.
			if (selectedIndex >= 0 && selectedIndex < this.Items.Count)
				return this.ContainerFromIndex(selectedIndex) as RibbonTabItem;

			return null;
		}
	}

	/// <summary>
	/// Gets the tab header items control.
	/// </summary>
	private RibbonTabHeaderItemsControl? TabHeaderItemsControl
	{
		get { return this.tabHeaderItemsControl; }
		set
		{
			if (this.tabHeaderItemsControl != value)
			{
				var oldValue = this.tabHeaderItemsControl;
				if (oldValue != null)
				{
					BarsHelper.ClearCommonParentElementPropertyBindings(oldValue);
					// ItemsSource is detached only if it is the realized list. A header control
					// given its own source keeps it.
					if (oldValue.ItemsSource == this.realizedTabItems)
						oldValue.ItemsSource = null;
				}

				this.tabHeaderItemsControl = value;

				if (this.tabHeaderItemsControl != null)
				{
					BarsHelper.BindToCommonPropertiesFromParentElement(this.tabHeaderItemsControl, this);
					// The realized list is assigned only when no source is already set.
					if (this.tabHeaderItemsControl.ItemsSource == null)
						this.tabHeaderItemsControl.ItemsSource = this.realizedTabItems;
				}
			}
		}
	}

	/// <summary>
	/// Updates the visibility of the content container and separators.
	/// </summary>
	private void UpdateContentVisibility()
	{
		var isPopupOpen = this.IsMinimizedPopupOpen;
		// The content container stays visible while minimized if the popup is open or a footer is
		// shown. The footer separator needs both a footer and visible ribbon content.
		this.IsContentContainerVisible = !this.IsMinimized || isPopupOpen || this.IsFooterVisible;
		this.UpdateIsQuickAccessToolBarSeparatorVisible();
		this.IsFooterSeparatorVisible = this.IsFooterVisible && (!this.IsMinimized || isPopupOpen);
	}

	/// <summary>
	/// Refreshes the item containers when an item container template selector is in use.
	/// </summary>
	private void RefreshContainersForTemplateSelector()
	{
		// Containers are rebuilt only when a selector is set, since only then can the container
		// type depend on the item.
		if (this.ItemContainerTemplateSelector != null)
			this.RefreshContainers();
	}

	/// <summary>
	/// Updates which tabs are flagged as the last tab in their contextual tab group.
	/// </summary>
	private void UpdateLastTabInContextualTabGroupFlags()
	{
		RibbonTabItem? lastTabItem = null;
		// Tabs are walked in order, and the flag for each tab is set once the next tab is seen. A
		// tab is last in its group when it has a key and the next tab's key differs. For example,
		// keys A, A, B and none give false, true, true, false.
		BarsHelper.ExecuteOnItemsControlChildren<RibbonTabItem>(this, tabItem =>
		{
			if (lastTabItem != null)
				lastTabItem.IsLastTabInContextualTabGroup = !string.IsNullOrEmpty(lastTabItem.ContextualTabGroupKey)
					&& lastTabItem.ContextualTabGroupKey != tabItem.ContextualTabGroupKey;

			lastTabItem = tabItem;
		});

		// The final tab has no successor, so it is last whenever it has any key.
		if (lastTabItem != null)
			lastTabItem.IsLastTabInContextualTabGroup = !string.IsNullOrEmpty(lastTabItem.ContextualTabGroupKey);
	}

	/// <summary>
	/// Updates the footer content.
	/// </summary>
	private void UpdateFooter()
	{
		var content = this.FooterContent;
		this.isFooterControlDataContextFromContent = false;

		if (content is RibbonFooterControl footerControl)
		{
			this.FooterControl = footerControl;
		}
		else
		{
			// Determine what content to show for the footer
			var selector = this.ItemContainerTemplateSelector;
			// When there is no selector, or it yields no container, the raw content is used.
			var itemContainer = (selector != null ? BarsHelper.CreateItemsControlContainer(selector, this, content) : null) ?? content;

			if (itemContainer is RibbonFooterControl containerFooterControl)
			{
				containerFooterControl.DataContext = content;
				this.isFooterControlDataContextFromContent = true;
				this.FooterControl = containerFooterControl;
			}
			else if (itemContainer == null)
				this.FooterControl = null;
			else
				this.FooterControl = new RibbonFooterControl { Content = itemContainer };
		}

		if (this.FooterPresenter != null)
		{
			// Update the UI
			this.FooterPresenter.Content = this.FooterControl;
			// The footer counts as visible only when a presenter exists and it has content.
			this.IsFooterVisible = this.FooterPresenter.Content != null;
		}
		else
			this.IsFooterVisible = false;
	}

	/// <summary>
	/// Updates the collection of realized tab items shown in the tab header area.
	/// </summary>
	private void UpdateRealizedTabItems()
	{
		var realizedCount = 0;
		var count = this.Items.Count;
		for (var index = 0; index < count; index++)
		{
			if (this.ContainerFromIndex(index) is not RibbonTabItem tabItem)
				continue;

			realizedCount++;
			// Existing slots are overwritten in place, and extra slots are trimmed afterwards.
			if (realizedCount <= this.realizedTabItems.Count)
				this.realizedTabItems[realizedCount - 1] = tabItem;
			else
				this.realizedTabItems.Add(tabItem);
		}

		// Removal runs from the end so indices stay valid. With 5 slots and 3 realized tabs,
		// indices 4 and 3 are removed.
		for (var index = this.realizedTabItems.Count - 1; index >= realizedCount; index--)
			this.realizedTabItems.RemoveAt(index);
	}

	/// <summary>
	/// Gets or sets whether tabs are visible in the tab header area.
	/// </summary>
	public bool AreTabsVisible
	{
		get => this.GetValue(AreTabsVisibleProperty);
		set => this.SetValue(AreTabsVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the layout mode of the <see cref="Ribbon"/> can be changed by the user.
	/// </summary>
	public bool CanChangeLayoutMode
	{
		get => this.GetValue(CanChangeLayoutModeProperty);
		set => this.SetValue(CanChangeLayoutModeProperty, value);
	}
}
