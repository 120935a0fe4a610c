using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System.Collections;
using System.Windows.Input;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Represents a ribbon containing tabs and groups.
	/// </summary>
	/// <remarks>
	/// This control is the root of the main tree that defines the logical ribbon structure.
	/// The logical tree works like this:
	///
	/// Ribbon
	/// |---> ApplicationButton
	/// |---> QuickAccessToolBar
	/// |---> ContextualTabGroups
	/// |---> Tabs (items source)
	///		|---> RibbonTabItem.Groups
	///			|---> RibbonGroup.Items
	/// </remarks>
	public partial class Ribbon : SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl
	{
		/// <summary>
		/// Clears the container for item override.
		/// </summary>
		/// <param name="container">The container element used to display the specified item.</param>
		protected override void ClearContainerForItemOverride(Control container)
		{
			// This undoes what PrepareContainerForItemOverride bound, so a recycled container
			// stops following this ribbon's properties.
			BarsHelper.ClearCommonParentElementPropertyBindings(container, GroupLabelModeProperty, LayoutModeProperty);
			RibbonTabItem? ret = container as RibbonTabItem;
			if (ret != null)
			{
				ret.ClearValue(KeyTipService.IsKeyTipBoundaryProperty);
			}
			base.ClearContainerForItemOverride(container);
		}

		/// <summary>
		/// Gets or sets the clear footer command.
		/// </summary>
		/// <value>The <see cref="ICommand"/> that clears the <see cref="FooterContent"/> property.</value>
		public ICommand ClearFooterCommand
		{
			get => GetValue(ClearFooterCommandProperty);
			set => SetValue(ClearFooterCommandProperty, value);
		}

		/// <summary>
		/// Gets or sets the clone service this control uses to clone its content.
		/// </summary>
		/// <value>
		/// The <see cref="ICloneService"/> that is used when this control clones its content.
		/// The default is an instance of <see cref="BarsCloneService"/>.
		/// </value>
		public ICloneService CloneService
		{
			get
			{
				// The default service is created on first read and cached. Assigning null makes
				// the next read create a fresh default, so the getter never returns null.
				ICloneService? ret = cloneService;
				if (ret != null)
				{
					return ret;
				}
				ret = new BarsCloneService();
				cloneService = ret;
				return ret;
			}
			set => cloneService = value;
		}

		/// <summary>
		/// Gets or sets the contextual tab groups.
		/// </summary>
		/// <value>The <see cref="IList"/> of <see cref="RibbonContextualTabGroup"/> instances, which represent the <see cref="RibbonContextualTabGroup"/> instances this control displays.</value>
		public IList? ContextualTabGroups
		{
			get => (IList)GetValue(ContextualTabGroupsProperty);
			set
			{
				SetValue(ContextualTabGroupsProperty, value);
			}
		}

		/// <summary>
		/// Creates or identifies the element that is used to display the given item.
		/// </summary>
		/// <param name="item">The item for which to create an item container.</param>
		/// <param name="index">The index of the item.</param>
		/// <param name="recycleKey">A key that determines whether or not this container can be recycled.</param>
		/// <returns>Returns the created or identified element.</returns>
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
		{
			var itemContainerTemplateSelector = BarControlService.GetItemContainerTemplateSelector(this);
			// A selector result wins. With no selector, or a null result, a RibbonTabItem is
			// created. The container can therefore be any Control, hence the type checks in
			// prepare and clear.
			Control? ret = (itemContainerTemplateSelector != null) ? BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, item) : null;
			if (ret == null)
			{
				ret = new RibbonTabItem();
			}
			return ret;
		}

		/// <summary>
		/// Gets or sets the footer content.
		/// </summary>
		/// <value>The footer content.</value>
		public object? FooterContent
		{
			get => GetValue(FooterContentProperty);
			set => SetValue(FooterContentProperty, value);
		}

		/// <summary>
		/// Gets or sets the group label mode.
		/// </summary>
		/// <value>The <see cref="RibbonGroupLabelMode"/> that indicates where to show the <see cref="RibbonGroup.Label"/> values.</value>
		public RibbonGroupLabelMode GroupLabelMode
		{
			get => GetValue(GroupLabelModeProperty);
			set => SetValue(GroupLabelModeProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether animation is enabled when tab are displayed or hidden.
		/// </summary>
		/// <value><see langword="true"/> if animation is enabled for tabs; otherwise, <see langword="false"/>.</value>
		public bool IsAnimationEnabled
		{
			get => GetValue<bool>(IsAnimationEnabledProperty);
			set => SetValue<bool>(IsAnimationEnabledProperty, value);
		}

		/// <summary>
		/// Gets a value indicating if the ribbon is collapsed.
		/// </summary>
		/// <value><see langword="true"/> if collapsed; otherwise, <see langword="false"/>.</value>
		public bool IsCollapsed
		{
			get => GetValue<bool>(IsCollapsedProperty);
			private set => SetValue<bool>(IsCollapsedProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the control can enter a reduced size state by collapsing the ribbon gallery or groups.
		/// </summary>
		/// <value><see langword="true"/> if the control can collapse; otherwise, <see langword="false"/>.</value>
		public bool IsCollapsible
		{
			get => GetValue<bool>(IsCollapsibleProperty);
			set
			{
				SetValue<bool>(IsCollapsibleProperty, value);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the content container is visible.
		/// </summary>
		/// <value><see langword="true"/> if the content container is visible; otherwise, <see langword="false"/>.</value>
		public bool IsContentContainerVisible
		{
			get => GetValue<bool>(IsContentContainerVisibleProperty);
			private set
			{
				SetValue<bool>(IsContentContainerVisibleProperty, value);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the footer separator is visible.
		/// </summary>
		/// <value><see langword="true"/> if the footer separator is visible; otherwise, <see langword="false"/>.</value>
		public bool IsFooterSeparatorVisible
		{
			get => GetValue<bool>(IsFooterSeparatorVisibleProperty);
			private set => SetValue<bool>(IsFooterSeparatorVisibleProperty, value);
		}

		/// <summary>
		/// Gets a value indicating whether footer is visible.
		/// </summary>
		/// <value><see langword="true"/> if footer is visible; otherwise, <see langword="false"/>.</value>
		public bool IsFooterVisible
		{
			get => GetValue<bool>(IsFooterVisibleProperty);
			private set => SetValue<bool>(IsFooterVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the options button is visible.
		/// </summary>
		public bool IsOptionsButtonVisible
		{
			get => GetValue<bool>(IsOptionsButtonVisibleProperty);
			set => SetValue<bool>(IsOptionsButtonVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets an object used to select an item container for items.
		/// </summary>
		/// <value>The object used to select an item container for items.</value>
		public IItemContainerTemplateSelector? ItemContainerTemplateSelector
		{
			get => GetValue(ItemContainerTemplateSelectorProperty);
			set => SetValue(ItemContainerTemplateSelectorProperty, value);
		}

		/// <summary>
		/// Gets or sets the layout mode of the ribbon.
		/// </summary>
		/// <value>The <see cref="RibbonLayoutMode"/> of the ribbon.</value>
		public RibbonLayoutMode LayoutMode
		{
			get => GetValue<RibbonLayoutMode>(LayoutModeProperty);
			set
			{
				SetValue<RibbonLayoutMode>(LayoutModeProperty, value);
			}
		}

		/// <summary>
		/// Measures the control and updates whether the ribbon is in collapsed state.
		/// </summary>
		/// <param name="availableSize">The available size.</param>
		/// <returns>The desired size.</returns>
		protected override Size MeasureOverride(Size availableSize)
		{
			if (IsCollapsible && !IsBackstageOpen)
			{
				Size minimumRequiredSize = GetMinimumRequiredSize();
				// Collapse is re-evaluated only while collapsible and the backstage is closed;
				// otherwise IsCollapsed keeps its last value rather than resetting. Either
				// dimension falling short is enough. For example, with a minimum of 600x100, an
				// available size of 500x120 collapses the ribbon because the width is short.
				IsCollapsed = availableSize.Width < minimumRequiredSize.Width || availableSize.Height < minimumRequiredSize.Height;
			}
			return base.MeasureOverride(availableSize);
		}

		/// <summary>
		/// Determines if the specified item is (or is eligible to be) its own container.
		/// </summary>
		/// <param name="item">The item to check.</param>
		/// <param name="index">The index of the item to check.</param>
		/// <param name="recycleKey">The recycle key.</param>
		/// <returns>
		/// Returns true if the item is (or is eligible to be) its own container; otherwise, false.
		/// </returns>
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
		{
			// Non-visual data items get a container with the default recycle key. Any Visual item,
			// of whatever type, is used as its own container.
			if (!(item is Visual))
			{
				recycleKey = ItemsControl.DefaultRecycleKey;
				return true;
			}
			recycleKey = null;
			return false;
		}

		/// <summary>
		/// Provides handling for the <see cref="E:Avalonia.StyledElement.TemplateApplied" /> event.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
		{
			base.OnApplyTemplate(e);
			CoerceValue(ClearFooterCommandProperty);
			// NameScope.Get throws when a part is missing or has the wrong type, so every part
			// looked up here is required in the template.
			ApplicationButtonPresenter = e.NameScope.Get<ContentPresenter>("PART_ApplicationButtonPresenter");
			ContextualTabGroupItemsControl = e.NameScope.Get<RibbonContextualTabGroupItemsControl>("PART_ContextualTabGroupItemsControl");
			FooterPresenter = e.NameScope.Get<ContentPresenter>("PART_FooterPresenter");
			qatAbovePresenter = e.NameScope.Get<ContentPresenter>("PART_QatAbovePresenter");
			qatBelowPresenter = e.NameScope.Get<ContentPresenter>("PART_QatBelowPresenter");
			PrimaryContent = e.NameScope.Get<Control>("PART_PrimaryContent");
			PrimaryContentHost = e.NameScope.Get<Decorator>("PART_PrimaryContentHost");
			TabHeaderItemsControl = e.NameScope.Get<RibbonTabHeaderItemsControl>("PART_TabHeaderItemsControl");
			TabRowToolBarPresenter = e.NameScope.Get<ContentPresenter>("PART_TabRowToolBarPresenter");
			// These updates must follow the part lookups, because they write into presenters that
			// would still be null before them.
			updateApplicationButton();
			updateBackstage();
			UpdatePrimaryContentHost();
			UpdateFooter();
			UpdateTabRowToolBar();
			UpdateContentVisibility();
		}

		/// <summary>
		/// Called when control is attached to visual tree.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
		{
			base.OnAttachedToVisualTree(e);
			BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);
			KeyTipService.UpdateIsActiveRootKeyTipScope(this);
			// The remaining work is queued on the UI dispatcher so it runs after the current
			// attach completes. The returned operation is not awaited.
			_ = Dispatcher.UIThread.InvokeAsync(handleOnAttachedToVisualTreeDoWorkAction);
		}

		/// <summary>
		/// Creates the automation peer for this element.
		/// </summary>
		protected override AutomationPeer? OnCreateAutomationPeer() => new RibbonAutomationPeer(this);

		/// <summary>
		/// Called when control is detached from visual tree.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
		{
			base.OnDetachedFromVisualTree(e);
			// Detaching notifies the focus manager and key tip scope just as attaching does, so
			// both see the ribbon leave its parent.
			BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);
			KeyTipService.UpdateIsActiveRootKeyTipScope(this);
			_ = Dispatcher.UIThread.InvokeAsync(handleOnDetachedFromVisualTreeDoWorkAction);
		}

		/// <summary>
		/// Called just before the <see cref="E:Avalonia.Input.InputElement.KeyDown" /> event occurs.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled)
			{
				return;
			}
			processKeyDown(e);
		}

		/// <summary>
		/// Called when control is loaded.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnLoaded(RoutedEventArgs e)
		{
			base.OnLoaded(e);
			CoerceValue(ApplicationButtonContentProperty);
			CoerceValue(QuickAccessToolBarContentProperty);
			CoerceValue(QuickAccessToolBarModeProperty);
			processIsBackstageOpen();
		}

		/// <summary>
		/// Called when pointer wheel is changed.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
		{
			base.OnPointerWheelChanged(e);
			if (e.Handled)
			{
				return;
			}

			// Only vertical wheel input counts here. It also needs no keyboard focus inside, a
			// closed backstage, visible tabs, and a source inside this ribbon.
			var vector = e.Delta;
			if (vector.Y == 0.0 || IsKeyboardFocusWithin)
			{
				return;
			}

			if (IsBackstageOpen)
			{
				return;
			}

			if (!AreTabsVisible)
			{
				return;
			}

			var visual = e.Source as Visual;
			// Sources outside this ribbon's visual subtree are ignored. A negative Y, meaning the
			// wheel scrolled down, passes true; for example, Delta.Y = -1 gives true.
			if (visual != null && this.IsVisualAncestorOf(visual))
			{
				vector = e.Delta;
				handlePointerWheelForMinimizedRibbon(vector.Y < 0.0);
			}
		}

		/// <summary>
		/// Gets or sets the tooltip shown for the key tip for the options button.
		/// </summary>
		/// <value>The string shown in the tooltip for the key tip.</value>
		public string OptionsButtonKeyTipText
		{
			get => GetValue(OptionsButtonKeyTipTextProperty);
			set => SetValue(OptionsButtonKeyTipTextProperty, value);
		}

		/// <summary>
		/// Gets or sets the string shown in the Label for the options button.
		/// </summary>
		/// <value>The string shown in the Label for the options button.</value>
		public string OptionsButtonLabel
		{
			get => GetValue(OptionsButtonLabelProperty);
			set
			{
				SetValue(OptionsButtonLabelProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the string shown in a tooltip for the options button.
		/// </summary>
		/// <value>The string shown in a tooltip for the options button.</value>
		public object? OptionsButtonToolTip
		{
			get => GetValue(OptionsButtonToolTipProperty);
			set
			{
				SetValue(OptionsButtonToolTipProperty, value);
			}
		}

		/// <summary>
		/// Prepares the specified element to display the specified item.
		/// </summary>
		/// <param name="container">The element used to display the specified item.</param>
		/// <param name="item">The item to display.</param>
		/// <param name="index">The index of the item.</param>
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
		{
			BarsHelper.BindToCommonPropertiesFromParentElement(container, this, GroupLabelModeProperty, LayoutModeProperty);
			RibbonTabItem? obj = container as RibbonTabItem;
			if (obj != null)
			{
				// The key tip boundary follows AreTabsVisible one way. Containers that are not
				// RibbonTabItem get only the common bindings.
				obj.BindToProperty(KeyTipService.IsKeyTipBoundaryProperty, this, AreTabsVisibleProperty, BindingMode.OneWay);
			}
			base.PrepareContainerForItemOverride(container, item, index);
		}

		/// <summary>
		/// Processes a key press, closing the minimized popup when Escape or Alt is pressed.
		/// </summary>
		/// <param name="e">The event args.</param>
		private void processKeyDown(KeyEventArgs e)
		{
			if (e.Handled)
			{
				return;
			}

			var key = e.Key;
			if (key == Key.Escape)
			{
				// On Escape, focus returns to the main focus scope only when no minimized popup
				// was closed. So a first Escape can close the popup and a second one leave the
				// ribbon.
				if (!CloseMinimizedPopup(true))
				{
					BarsFocusManager.RestoreFocusToMainFocusScope();
				}
			}
			else if (key == Key.LeftAlt || key == Key.RightAlt)
			{
				// Alt closes the minimized popup but never moves focus.
				CloseMinimizedPopup(true);
			}
		}

		/// <summary>
		/// Gets the SetLayoutModeCommand property value.
		/// </summary>
		/// <value>The <see cref="ICommand"/> instance that sets the <see cref="LayoutMode"/> property to a value.</value>
		public ICommand SetLayoutModeCommand
		{
			get
			{
				// The command is created once and the same instance is returned afterwards.
				if (setLayoutModeCommand == null)
				{
					setLayoutModeCommand = new DelegateCommand<RibbonLayoutMode>(executeSetLayoutModeCommand);
				}
				return setLayoutModeCommand;
			}
		}

		/// <summary>
		/// Returns the string representation of this control for debugging purposes.
		/// </summary>
		/// <returns>A string representation of this control.</returns>
		public override string ToString() => GetType().FullName + "[SelectedTab='" + (SelectedTabItem?.Label ?? "<null>") + "']";

		/// <summary>
		/// Registers the class handlers for the application button and backstage properties.
		/// </summary>
		private static void registerApplicationButtonAndBackstageClassHandlers()
		{
			// Content changes rebuild the button or backstage, while button or backstage changes
			// move bindings from the old instance to the new one.
			ApplicationButtonProperty.Changed.AddClassHandler<Ribbon>((sender, e) => sender.applicationButtonProperty_OnValueChanged(e));
			ApplicationButtonContentProperty.Changed.AddClassHandler<Ribbon>((sender, e) => sender.updateApplicationButton());
			BackstageProperty.Changed.AddClassHandler<Ribbon>((sender, e) => sender.backstageProperty_OnValueChanged(e));
			BackstageContentProperty.Changed.AddClassHandler<Ribbon>((sender, e) => sender.updateBackstage());
		}

		/// <summary>
		/// Gets a reference to the ribbon's application button.
		/// </summary>
		internal RibbonApplicationButton? ApplicationButton
		{
			get => GetValue(ApplicationButtonProperty);
			private set
			{
				SetValue(ApplicationButtonProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets a reference to the ribbon's application button presenter.
		/// </summary>
		internal ContentPresenter? ApplicationButtonPresenter
		{
			get => applicationButtonPresenter;
			private set
			{
				applicationButtonPresenter = value;
			}
		}

		/// <summary>
		/// Gets a reference to the ribbon's backstage.
		/// </summary>
		internal RibbonBackstage? Backstage
		{
			get => GetValue(BackstageProperty);
			private set => SetValue(BackstageProperty, value);
		}

		/// <summary>
		/// Called to coerce the application button value.
		/// </summary>
		/// <param name="d">The object on which to query the property value.</param>
		/// <param name="value">The property value to coerce.</param>
		/// <returns>The new value.</returns>
		private static object? coerceApplicationButton(AvaloniaObject d, object? value)
		{
			// Null is replaced by a new RibbonApplicationButton, so each coercion of null yields a
			// distinct instance.
			if (value == null)
			{
				return new RibbonApplicationButton();
			}
			return value;
		}

		/// <summary>
		/// Gets a value indicating whether the backstage is open.
		/// </summary>
		internal bool IsBackstageOpen
		{
			// Without a backstage this reads false, and setting it does nothing.
			get => Backstage?.IsOpen ?? false;
			set
			{
				RibbonBackstage? backstage = Backstage;
				if (backstage == null)
				{
					return;
				}
				backstage.IsOpen = value;
			}
		}

		/// <summary>
		/// Called when the ApplicationButtonProperty value changes.
		/// </summary>
		/// <param name="e">The event args.</param>
		private void applicationButtonProperty_OnValueChanged(AvaloniaPropertyChangedEventArgs e)
		{
			var oldApplicationButton = e.OldValue as RibbonApplicationButton;
			if (oldApplicationButton != null)
			{
				BarsHelper.ClearCommonParentElementPropertyBindings(oldApplicationButton);
				// Only a button this ribbon created has its DataContext cleared, because this
				// ribbon set it in updateApplicationButton. The theme binding is removed in every
				// case.
				if (isApplicationButtonCreatedInternally)
				{
					oldApplicationButton.DataContext = null;
				}
				oldApplicationButton.ClearValue(StyledElement.ThemeProperty);
			}

			var newApplicationButton = e.NewValue as RibbonApplicationButton;
			if (newApplicationButton != null)
			{
				BarsHelper.BindToCommonPropertiesFromParentElement(newApplicationButton, this);
				newApplicationButton.BindToProperty(StyledElement.ThemeProperty, this, ApplicationButtonThemeProperty, BindingMode.OneWay);
			}
		}

		/// <summary>
		/// Called when the BackstageProperty value changes.
		/// </summary>
		/// <param name="e">The event args.</param>
		private void backstageProperty_OnValueChanged(AvaloniaPropertyChangedEventArgs e)
		{
			var oldBackstage = e.OldValue as RibbonBackstage;
			if (oldBackstage != null)
			{
				// The old backstage is closed first so its overlay is hidden before its bindings
				// are removed.
				oldBackstage.CloseInternal(false);
				BarsHelper.ClearCommonParentElementPropertyBindings(oldBackstage);
				// There are three cases. A created backstage has the DataContext this ribbon set,
				// so it is nulled. An inherited DataContext has its binding removed. A DataContext
				// set by the caller is left untouched.
				if (isBackstageCreatedInternally)
				{
					oldBackstage.DataContext = null;
				}
				else if (isBackstageDataContextBound)
				{
					BarsHelper.ClearParentElementPropertyBindings(oldBackstage, StyledElement.DataContextProperty);
				}
				oldBackstage.ClearValue(StyledElement.ThemeProperty);
			}

			var newBackstage = e.NewValue as RibbonBackstage;
			if (newBackstage != null)
			{
				BarsHelper.BindToCommonPropertiesFromParentElement(newBackstage, this);
				// The flag is reset for each new backstage. The DataContext is inherited from the
				// ribbon only when the backstage has none, so a DataContext set beforehand wins.
				isBackstageDataContextBound = false;
				if (newBackstage.DataContext == null)
				{
					isBackstageDataContextBound = true;
					BarsHelper.BindToPropertiesFromParentElement(newBackstage, this, StyledElement.DataContextProperty);
				}
				newBackstage.BindToProperty(StyledElement.ThemeProperty, this, BackstageThemeProperty, BindingMode.OneWay);
			}
		}

		/// <summary>
		/// Processes the <see cref="IsBackstageOpen" /> property.
		/// </summary>
		private void processIsBackstageOpen()
		{
			// This replays open processing on load for a backstage that was already open
			// beforehand. It raises IsOpenChanged again.
			if (IsBackstageOpen)
			{
				var backstage = Backstage;
				if (backstage != null)
				{
					backstage.ProcessIsOpenChange();
				}
			}
		}

		/// <summary>
		/// Updates the <see cref="ApplicationButton" /> property based on any specified content.
		/// </summary>
		private void updateApplicationButton()
		{
			object? applicationButtonContent = ApplicationButtonContent;
			// The flag is reset before ApplicationButton is assigned and is set to true only on
			// the template path, just before that assignment.
			isApplicationButtonCreatedInternally = false;
			if (applicationButtonContent is RibbonApplicationButton ribbonApplicationButton)
			{
				ApplicationButton = ribbonApplicationButton;
			}
			else
			{
				var itemContainerTemplateSelector = ItemContainerTemplateSelector;
				Control? controlFromTemplate = (itemContainerTemplateSelector != null)
					? BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, applicationButtonContent)
					: null;
				var createdApplicationButton = controlFromTemplate as RibbonApplicationButton;
				if (createdApplicationButton != null)
				{
					// The created button's DataContext is the content object itself, so its
					// template bindings resolve against that content.
					createdApplicationButton.DataContext = applicationButtonContent;
					isApplicationButtonCreatedInternally = true;
					ApplicationButton = createdApplicationButton;
				}
				else
				{
					ApplicationButton = null;
				}
			}

			var presenter = ApplicationButtonPresenter;
			if (presenter != null)
			{
				// The presenter shows the resolved button when there is one; otherwise it shows
				// the raw content as given.
				presenter.Content = ApplicationButton ?? applicationButtonContent;
			}
		}

		/// <summary>
		/// Updates the <see cref="Backstage" /> property based on any specified content.
		/// </summary>
		private void updateBackstage()
		{
			object? backstageContent = BackstageContent;
			isBackstageCreatedInternally = false;
			// Content that is already a RibbonBackstage is used directly. Otherwise the template
			// selector may build one. Anything else leaves Backstage null.
			if (backstageContent is RibbonBackstage ribbonBackstage)
			{
				Backstage = ribbonBackstage;
				return;
			}

			var itemContainerTemplateSelector = ItemContainerTemplateSelector;
			Control? content = (itemContainerTemplateSelector != null)
				? BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, backstageContent)
				: null;
			var createdBackstage = content as RibbonBackstage;
			if (createdBackstage == null)
			{
				Backstage = null;
				return;
			}

			createdBackstage.DataContext = backstageContent;
			isBackstageCreatedInternally = true;
			Backstage = createdBackstage;
		}

		/// <summary>
		/// Gets or sets the application button content.
		/// </summary>
		/// <value>The application button content.</value>
		public object? ApplicationButtonContent
		{
			get => GetValue(ApplicationButtonContentProperty);
			set => SetValue(ApplicationButtonContentProperty, value);
		}
	}
}
