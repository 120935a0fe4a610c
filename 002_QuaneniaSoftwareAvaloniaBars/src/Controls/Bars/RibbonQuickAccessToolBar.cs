using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Generators;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

#region RibbonQuickAccessToolBar

/// <summary>
/// Provides a container used by a <see cref="Ribbon"/> to display a tiny toolbar of frequently used commands and controls.
/// </summary>
[TemplatePart(Name = "PART_OverflowCustomizeButton", Type = typeof(RibbonQuickAccessToolBarCustomizeButton))]
[TemplatePart(Name = "PART_InlineOverflowButton", Type = typeof(RibbonQuickAccessToolBarOverflowButton))]
[TemplatePart(Name = "PART_InlineCustomizeButton", Type = typeof(RibbonQuickAccessToolBarCustomizeButton))]
[TemplatePart(Name = "PART_OverflowPanel", Type = typeof(RibbonQuickAccessToolBarOverflowPanel))]
public class RibbonQuickAccessToolBar : ItemsControl, IOverflowingBarItemsControl, IOverflowingItemsControl, IOrientedElement
{
	private readonly Dictionary<string, HashSet<IDisposable>> bindingDisposablesByItemKeyLookup = new();
	private RibbonQuickAccessToolBarCustomizeButton? inlineCustomizeButton;
	private RibbonQuickAccessToolBarOverflowButton? inlineOverflowButton;
	private OverflowingItemsControlOverflowPanel? overflowPanel;
	private RibbonQuickAccessToolBarCustomizeButton? overflowCustomizeButton;

	/// <summary>
	/// Identifies the <see cref="AllowLabels"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> AllowLabelsProperty =
		AvaloniaProperty.Register<RibbonQuickAccessToolBar, bool>(nameof(AllowLabels));

	/// <summary>
	/// Identifies the <see cref="CommonItems"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<IList?> CommonItemsProperty =
		AvaloniaProperty.Register<RibbonQuickAccessToolBar, IList?>(nameof(CommonItems));

	/// <summary>
	/// Identifies the <see cref="CustomizeButtonKeyTipText"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> CustomizeButtonKeyTipTextProperty =
		AvaloniaProperty.Register<RibbonQuickAccessToolBar, string?>(nameof(CustomizeButtonKeyTipText), "00");

	/// <summary>
	/// Identifies the <see cref="CustomizeButtonToolTip"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<object?> CustomizeButtonToolTipProperty =
		AvaloniaProperty.Register<RibbonQuickAccessToolBar, object?>(nameof(CustomizeButtonToolTip));

	/// <summary>
	/// Identifies the <see cref="IsCustomizeButtonVisible"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> IsCustomizeButtonVisibleProperty =
		AvaloniaProperty.Register<RibbonQuickAccessToolBar, bool>(nameof(IsCustomizeButtonVisible), true);

	/// <summary>
	/// Identifies the <see cref="IsInWindowTitleBar"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> IsInWindowTitleBarProperty =
		BarControlService.IsInWindowTitleBarProperty.AddOwner<RibbonQuickAccessToolBar>();

	/// <summary>
	/// Identifies the <see cref="IsOverflowed"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> IsOverflowedProperty =
		AvaloniaProperty.Register<RibbonQuickAccessToolBar, bool>(nameof(IsOverflowed));

	/// <summary>
	/// Identifies the <see cref="KeyTipTextPrefix"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyTipTextPrefixProperty =
		AvaloniaProperty.Register<RibbonQuickAccessToolBar, string?>(nameof(KeyTipTextPrefix));

	/// <summary>
	/// Identifies the <see cref="Location"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<RibbonQuickAccessToolBarLocation> LocationProperty =
		AvaloniaProperty.Register<RibbonQuickAccessToolBar, RibbonQuickAccessToolBarLocation>(
			nameof(Location),
			RibbonQuickAccessToolBarLocation.Below);

	/// <summary>
	/// Identifies the <see cref="OverflowButtonKeyTipText"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> OverflowButtonKeyTipTextProperty =
		AvaloniaProperty.Register<RibbonQuickAccessToolBar, string?>(nameof(OverflowButtonKeyTipText), "00");

	/// <summary>
	/// Identifies the <see cref="OverflowButtonToolTip"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<object?> OverflowButtonToolTipProperty =
		AvaloniaProperty.Register<RibbonQuickAccessToolBar, object?>(nameof(OverflowButtonToolTip));

	static RibbonQuickAccessToolBar()
	{
		// The coerce callback hides the toolbar only while the owning ribbon's backstage is open,
		// and only if this instance is that ribbon's own QuickAccessToolBar. The toolbar must also
		// sit above the ribbon in the title bar, and the backstage must ask for it to be hidden.
		// In every other case the incoming value is kept. Coercion runs again only when IsVisible
		// changes or CoerceIsVisible is called, so a change to any of these conditions must be
		// followed by CoerceIsVisible.
		IsVisibleProperty.OverrideMetadata<RibbonQuickAccessToolBar>(
			new StyledPropertyMetadata<bool>(
				coerce: (b, c) =>
				{
					var qatb = (RibbonQuickAccessToolBar)b;
					if (qatb.Ribbon is { IsBackstageOpen: true } ribbon &&
					    ribbon.QuickAccessToolBar == qatb)
					{
						if (ribbon.IsQuickAccessToolBarVisibleAboveInTitleBar &&
						    ribbon.Backstage?.ShouldHideQuickAccessToolBarWhenOpen == true)
						{
							return false;
						}
					}

					return c;
				}));

		// IsOverflowed follows the overflowed item count reported on this control. For example, a
		// count of 3 sets it to true, and a count of 0 sets it back to false.
		OverflowingItemsControlPanelBase.OverflowedItemCountProperty.Changed.AddClassHandler<RibbonQuickAccessToolBar>((x, e) => x.OnOverflowedItemCountChanged(e));
		LocationProperty.Changed.AddClassHandler<RibbonQuickAccessToolBar>((x, _) => x.OnLocationChanged());
		AllowLabelsProperty.Changed.AddClassHandler<RibbonQuickAccessToolBar>((x, _) => x.OnAllowLabelsChanged());
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonQuickAccessToolBar"/> class.
	/// </summary>
	public RibbonQuickAccessToolBar()
	{
		// Each toolbar gets its own collection here rather than a default from the property
		// registration, so instances never share one list.
		CommonItems = new ObservableCollection<object?>();

		// Containers bind their own flag to this value in PrepareContainerForItemOverride.
		BarControlService.SetIsInRibbonQuickAccessToolBar(this, true);
	}

	Orientation IOrientedElement.Orientation => Orientation.Horizontal;

	bool IOverflowingBarItemsControl.IsOverflowed => IsOverflowed;

	double IOverflowingBarItemsControl.ItemSpacing => 2;

	bool IOverflowingItemsControl.CanOverflow => true;

	/// <summary>
	/// Gets the <see cref="Panel"/> hosting the toolbar items.
	/// </summary>
	Panel IOverflowingItemsControl.ItemsHostPanel => this.ItemsHostPanel;

	/// <summary>
	/// Gets the <see cref="Panel"/> used for the overflow.
	/// </summary>
	Panel? IOverflowingItemsControl.OverflowPanel => this.OverflowPanel;

	/// <summary>
	/// Clones the item for the <see cref="RibbonQuickAccessToolBar"/>.
	/// </summary>
	[UnconditionalSuppressMessage("Trimming", "IL2026:Members annotated with 'RequiresUnreferencedCodeAttribute' require dynamic access otherwise can break functionality when trimming application code", Justification = "Unreferenced code primarily applies to XAML configurations only and documentation warns against the use of trimming.")]
	internal static object? CloneItemForQuickAccessToolBar(ICloneService? cloneService, object? original)
	{
		// Only Avalonia objects are cloned. Any other object is taken to be a data item and is
		// returned unchanged, so it is added as is and gets its own container. An Avalonia object
		// with no clone service gives null, which callers treat as a failed add.
		if (original is AvaloniaObject)
		{
			if (cloneService != null)
			{
				var cloneOptions = new CloneOptions();
				if (original is BarSplitMenuItem splitMenuItem)
				{
					// A split menu item keeps its split shape, and becomes a toggle variant only
					// when it is checkable.
					cloneOptions.CloneType = splitMenuItem.IsCheckable
						? typeof(BarSplitToggleButton)
						: typeof(BarSplitButton);
				}
				else if (original is MenuItem menuItem)
				{
					// A menu item maps to a button type by two tests: whether it has child items
					// and whether it toggles. With child items and a toggle it becomes a split
					// toggle button, and with child items only a popup button. With a toggle only
					// it becomes a toggle button, and with neither a plain button.
					cloneOptions.CloneType = menuItem.ItemCount > 0
						? menuItem.ToggleType != MenuItemToggleType.None
							? typeof(BarSplitToggleButton)
							: typeof(BarPopupButton)
						: menuItem.ToggleType != MenuItemToggleType.None
							? typeof(BarToggleButton)
							: typeof(BarButton);
				}

				return cloneService.CreateClone(original, cloneOptions);
			}

			return null;
		}

		return original;
	}

	/// <summary>
	/// Coerces the <see cref="Visual.IsVisibleProperty"/>.
	/// </summary>
	internal void CoerceIsVisible()
		=> this.CoerceValue(IsVisibleProperty);

	/// <summary>
	/// Finds the item container with the specified key, if present.
	/// </summary>
	/// <param name="key">The key for the item.</param>
	/// <returns>
	/// The item container if found; otherwise, <see langword="null"/>.  Note that the item container
	/// may be a <see cref="Control"/> or <see cref="ContentPresenter"/>.
	/// </returns>
	internal AvaloniaObject? FindItemContainerWithKey(string? key)
	{
		AvaloniaObject? container = null;

		// A null or empty key never matches, and no search is done for it.
		if (!string.IsNullOrEmpty(key))
		{
			// Check for an exact match on the key
			this.ExecuteOnItemsControlChildren<Control>(
				obj =>
				{
					// The walk cannot be stopped early, so this guard keeps the first match and
					// ignores later containers with the same key.
					if (container != null)
					{
						return;
					}

					if (BarControlService.GetKey(obj) == key)
					{
						container = obj;
					}
				});
		}

		return container;
	}

	private VariantSize GetVariantSizeForItemContainer(AvaloniaObject control)
	{
		// Groups are checked first, so a group is always Collapsed whatever AllowLabels and
		// Location are.
		if (control is RibbonGroup)
		{
			return VariantSize.Collapsed;
		}

		// Medium is used only when all three hold: labels are allowed, the toolbar is below the
		// ribbon, and the item supports Medium. For example, with AllowLabels true but Location
		// not Below, every item is Small.
		if (!(this.AllowLabels && this.Location == RibbonQuickAccessToolBarLocation.Below &&
		      control is IVariantSizeItem variantSizeChild &&
		      variantSizeChild.IsVariantSizeSupported(null, VariantSize.Medium)))
		{
			return VariantSize.Small;
		}

		return VariantSize.Medium;
	}

	/// <summary>
	/// Gets or sets the customize button.
	/// </summary>
	internal RibbonQuickAccessToolBarCustomizeButton? InlineCustomizeButton
	{
		get => this.inlineCustomizeButton;
		private set
		{
			// The old button's bindings are cleared before the new one binds, so a replaced
			// template part stops following this toolbar. Assigning the same button again does
			// nothing.
			if (this.inlineCustomizeButton != value)
			{
				this.inlineCustomizeButton?.ClearCommonParentElementPropertyBindings();
				this.inlineCustomizeButton = value;

				if (this.inlineCustomizeButton != null)
				{
					this.inlineCustomizeButton.BindToCommonPropertiesFromParentElement(this);
				}
			}
		}
	}

	/// <summary>
	/// Gets or sets the overflow button.
	/// </summary>
	internal RibbonQuickAccessToolBarOverflowButton? InlineOverflowButton
	{
		get => this.inlineOverflowButton;
		private set
		{
			if (this.inlineOverflowButton != value)
			{
				this.inlineOverflowButton?.ClearCommonParentElementPropertyBindings();
				this.inlineOverflowButton = value;
				if (this.inlineOverflowButton != null)
				{
					this.inlineOverflowButton.BindToCommonPropertiesFromParentElement(this);
				}
			}
		}
	}

	/// <summary>
	/// Gets the panel hosting the toolbar items.
	/// </summary>
	internal Panel ItemsHostPanel
	{
		get { return this.ItemsPanelRoot!; }  // Should always be a panel
	}

	private void OnAllowLabelsChanged()
	{
		// Outside the Below location, AllowLabels has no effect on any item's size, so containers
		// are only refreshed here when Location is Below.
		if (this.Location == RibbonQuickAccessToolBarLocation.Below)
		{
			// Refresh variant sizes
			this.UpdateVariantSizeForItemContainers();
		}
	}

	/// <summary>
	/// Location always gates the Medium size, so any change re-evaluates every container.
	/// </summary>
	private void OnLocationChanged()
		=> this.UpdateVariantSizeForItemContainers();

	/// <summary>
	/// When implemented in a derived class, returns class-specific <see cref="AutomationPeer"/> implementations
	/// for the Avalonia automation infrastructure.
	/// </summary>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new RibbonQuickAccessToolBarAutomationPeer(this);

	/// <summary>
	/// Occurs when the value of a dependency property changes.
	/// </summary>
	/// <param name="e">Event arguments for the event.</param>
	private void OnOverflowedItemCountChanged(AvaloniaPropertyChangedEventArgs e)
		=> this.IsOverflowed = e.GetNewValue<int>() > 0;

	/// <summary>
	/// Gets or sets the <see cref="RibbonQuickAccessToolBarCustomizeButton"/> used to toggle the overflow panel.
	/// </summary>
	private RibbonQuickAccessToolBarCustomizeButton? OverflowCustomizeButton
	{
		get => this.overflowCustomizeButton;
		set
		{
			// As with the inline buttons, the old button is unbound before the new one is bound,
			// and a null value only unbinds.
			if (this.overflowCustomizeButton != value)
			{
				this.overflowCustomizeButton?.ClearCommonParentElementPropertyBindings();

				this.overflowCustomizeButton = value;

				this.overflowCustomizeButton?.BindToCommonPropertiesFromParentElement(this);
			}
		}
	}

	/// <summary>
	/// Gets the panel used for the overflow.
	/// </summary>
	internal OverflowingItemsControlOverflowPanel? OverflowPanel
	{
		get => this.overflowPanel;
		private set => this.overflowPanel = value;
	}

	/// <summary>
	/// Gets the owner ribbon.
	/// </summary>
	internal Ribbon? Ribbon => BarControlService.GetRootBarControl(this) as Ribbon;

	private IList GetEffectiveItems()
		=> (this.ItemsSource as IList) ?? this.Items;

	/// <summary>
	/// Attempts to add an element to the quick access toolbar.
	/// </summary>
	/// <param name="key">The key for the element to add.</param>
	/// <returns><see langword="true"/> if the element was added; otherwise, <see langword="false"/>.</returns>
	internal bool TryAddElement(string key)
	{
		if (key is null)
		{
			throw new ArgumentNullException(nameof(key));
		}

		// Adding by key needs an owning ribbon and a writable item list. The duplicate check reads
		// keys only from items that are Avalonia objects, so plain data items in the list never
		// count as matches.
		if (this.Ribbon is { } ribbon && this.GetEffectiveItems() is { } items && !items.IsReadOnly)
		{
			// Quit if an item with the same key is already present
			if (items.OfType<AvaloniaObject>().FirstOrDefault(obj => BarControlService.GetKey(obj) == key) is not null)
			{
				return false;
			}

			// The element is looked up first in the ribbon's toolbar CommonItems, which may belong
			// to another toolbar instance, and then through the keyed object resolver. It may
			// still be null here; the adding event can supply an item in its place.
			var element = ribbon.QuickAccessToolBar?.CommonItems?.OfType<AvaloniaObject>().FirstOrDefault(obj => BarControlService.GetKey(obj) == key)
				?? BarKeyedObjectResolver.Find(ribbon, key) as AvaloniaObject;
			return this.TryAddElementToQuickAccessToolBar(ribbon, items, key, element, true);
		}

		return false;
	}

	/// <summary>
	/// Attempts to add an element to the quick access toolbar.
	/// </summary>
	/// <param name="element">The element to add.</param>
	/// <param name="canAdd">
	/// <see langword="true"/> to really add the element; <see langword="false"/> to only test that the element could be added.
	/// </param>
	/// <returns>
	/// <see langword="true"/> if the element was (or can be) added; otherwise, <see langword="false"/>.
	/// </returns>
	internal bool TryAddElement(AvaloniaObject element, bool canAdd)
	{
		// Elements already inside a quick access toolbar, and elements without a non-empty key,
		// are never added. This keeps a clone from being cloned again.
		if (this.Ribbon is { } ribbon && this.GetEffectiveItems() is { } items && !items.IsReadOnly &&
		    element is not null && !BarControlService.GetIsInRibbonQuickAccessToolBar(element) &&
		    BarControlService.GetKey(element) is { } key && !String.IsNullOrEmpty(key))
		{
			return this.TryAddElementToQuickAccessToolBar(ribbon, items, key, element, canAdd);
		}

		return false;
	}

	private bool TryAddElementToQuickAccessToolBar(Ribbon ribbon, IList items, string key, AvaloniaObject? element, bool canAdd)
	{
		object? dataItem = null;
		if (element is not null)
		{
			// Handlers of the adding event see the element's view model when it has one, and
			// otherwise the element itself.
			dataItem = BarsHelper.GetViewModel(element) ?? element;
		}

		// Raise an event that allows the item to be switched or the add to be cancelled
		var itemAddingArgs = new RibbonQuickAccessToolBarItemAddingEventArgs(key, dataItem);
		ribbon.RaiseQuickAccessToolBarItemAddingEvent(itemAddingArgs);

		// Cancelled?
		if (itemAddingArgs.Cancel)
		{
			return false;
		}

		// An event handler may have replaced the item; a null item ends the add.
		var item = itemAddingArgs.Item;
		if (item is null)
		{
			return false;
		}

		// In test mode the adding event is still raised, so handlers can veto the add. Nothing is
		// cloned or added, and the binding lookup is left as it was.
		if (!canAdd)
		{
			return true;
		}

		// Clone the item and determine which type of button should be created
		var clone = CloneItemForQuickAccessToolBar(ribbon.CloneService, item);
		if (clone is null)
		{
			return false;
		}

		// The clone's text is bound two-way to the original's, so editing either control updates
		// the other. The binding disposables are kept under the item key, so that a later remove
		// or clear can dispose them.
		if (item is BarTextBox && clone is BarTextBox cloneTextBox)
		{
			var bindingDisposables = new HashSet<IDisposable>()
			{
				cloneTextBox.BindToProperty(TextBox.TextProperty, item, TextBox.TextProperty, BindingMode.TwoWay),
			};

			this.bindingDisposablesByItemKeyLookup[key] = bindingDisposables;
		}
		else if (item is BarComboBox && clone is BarComboBox cloneComboBox)
		{
			var bindingDisposables = new HashSet<IDisposable>()
			{
				cloneComboBox.BindToProperty(SelectingItemsControl.SelectedIndexProperty, item, SelectingItemsControl.SelectedIndexProperty, BindingMode.TwoWay),
				cloneComboBox.BindToProperty(BarComboBox.TextProperty, item, BarComboBox.TextProperty, BindingMode.TwoWay),
			};

			this.bindingDisposablesByItemKeyLookup[key] = bindingDisposables;
		}

		// The clone is added only after its bindings exist. The added event carries the clone, not
		// the original item.
		items.Add(clone);
		ribbon.RaiseQuickAccessToolBarItemAddedEvent(new RibbonQuickAccessToolBarItemAddedEventArgs(key, clone));

		return true;
	}

	/// <summary>
	/// Attempts to clear all the items from the quick access toolbar.
	/// </summary>
	/// <returns><see langword="true"/> if the items were cleared; otherwise, <see langword="false"/>.</returns>
	internal bool TryClearItems()
	{
		if (this.GetEffectiveItems() is {} items && !items.IsReadOnly)
		{
			// The list is cleared first, and then every stored binding is disposed, so no clone
			// stays tied to its original.
			items.Clear();

			foreach (var bindDisposables in this.bindingDisposablesByItemKeyLookup.Values)
			{
				foreach (var bindDisposable in bindDisposables)
				{
					bindDisposable?.Dispose();
				}
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Tries to find an element to clone from the source element.
	/// </summary>
	/// <returns><see langword="true"/> if an element was found; otherwise, <see langword="false"/>.</returns>
	internal static bool TryFindElementToClone(
		AvaloniaObject? sourceElement,
		out AvaloniaObject? elementToClone,
		out bool isRoutedToParentGallery)
	{
		elementToClone = null;
		isRoutedToParentGallery = false;

		if (sourceElement == null)
		{
			return false;
		}

		// Gallery items are routed to their parent gallery
		if (sourceElement is BarGalleryItem galleryItem)
		{
			// A gallery item is replaced by the items control that hosts it. If it has no such
			// host, the null check below returns false.
			sourceElement = ItemsControl.ItemsControlFromItemContainer(galleryItem);
			isRoutedToParentGallery = true;
		}

		if (sourceElement == null || !BarControlService.GetCanCloneToRibbonQuickAccessToolBar(sourceElement))
		{
			return false;
		}

		var strategy = BarControlService.GetCloneToRibbonQuickAccessToolBarStrategy(sourceElement);
		switch (strategy)
		{
			case CloneToRibbonQuickAccessToolBarStrategy.Default:
				elementToClone = sourceElement;
				return true;

			case CloneToRibbonQuickAccessToolBarStrategy.Parent:
			{
				// The parent is the control whose template contains the nearest items presenter
				// above the source element.
				var sourceParent = sourceElement is Visual visual
					? visual.FindAncestorOfType<ItemsPresenter>()?.TemplatedParent
					: null;

				if (sourceParent == null)
				{
					return false;
				}

				// For a gallery's more button, only the gallery that templates the button may be
				// cloned. If that gallery cannot be cloned, the search ends without trying the
				// other cases.
				if (sourceParent is RibbonGalleryMoreButton moreButton)
				{
					if (moreButton.TemplatedParent is RibbonGallery gallery &&
					    BarControlService.GetCanCloneToRibbonQuickAccessToolBar(gallery))
					{
						elementToClone = gallery;
						isRoutedToParentGallery = true;
						return true;
					}

					return false;
				}

				if (sourceParent is BarPopupButtonBase button &&
				    BarControlService.GetCanCloneToRibbonQuickAccessToolBar(button))
				{
					elementToClone = button;

					// Route to the gallery if the popup hosts a menu gallery
					isRoutedToParentGallery = button.Popup is ChromedPopup chromedPopup &&
						chromedPopup.ChromeChild is ResizablePopupContentHost resizablePopupContentHost &&
						resizablePopupContentHost.DragResizableControl is BarMenuGallery;
					return true;
				}

				if (sourceParent is BarMenuItem menuItem &&
				    BarControlService.GetCanCloneToRibbonQuickAccessToolBar(menuItem))
				{
					elementToClone = menuItem;

					// Route to the gallery if the popup hosts a menu gallery
					isRoutedToParentGallery = menuItem.Popup is ChromedPopup chromedPopup &&
						chromedPopup.ChromeChild is ResizablePopupContentHost resizablePopupContentHost &&
						resizablePopupContentHost.DragResizableControl is BarMenuGallery;
					return true;
				}

				return false;
			}

			default:
				return false;
		}
	}

	/// <summary>
	/// Attempts to remove an element to the quick access toolbar.
	/// </summary>
	/// <param name="element">The element to remove.</param>
	/// <param name="canRemove">
	/// <see langword="true"/> to really remove the element; <see langword="false"/> to only test that the element could be removed.
	/// </param>
	/// <returns>
	/// <see langword="true"/> if the element was (or can be) removed; otherwise, <see langword="false"/>.
	/// </returns>
	internal bool TryRemoveElement(AvaloniaObject? element, bool canRemove)
	{
		if (this.Ribbon is { } ribbon &&
		    element is Control elementAsControl &&
		    this.GetEffectiveItems() is {} items &&
		    !items.IsReadOnly &&
		    BarControlService.GetIsInRibbonQuickAccessToolBar(element) &&
		    BarControlService.GetRootBarControl(element) == ribbon)
		{
			// A container is mapped back to its item because the list holds items, not containers.
			// A visual item is its own container.
			var itemToRemove = base.ItemFromContainer(elementAsControl);
			if (itemToRemove != null)
			{
				var indexToRemove = items.IndexOf(itemToRemove);
				if (indexToRemove != -1)
				{
					// In test mode the item is found but left in place.
					if (canRemove)
					{
						items.RemoveAt(indexToRemove);

						// The key is read from the container, and any bindings recorded for it
						// when it was added are disposed.
						if (BarControlService.GetKey(elementAsControl) is {} bindingKey &&
						    this.bindingDisposablesByItemKeyLookup.TryGetValue(bindingKey, out var bindingDisposables))
						{
							// Dispose of any bindings in the hash set
							foreach (var bindingDisposable in bindingDisposables)
							{
								bindingDisposable?.Dispose();
							}
						}
					}

					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Transfers variant sizes to item containers.
	/// </summary>
	private void UpdateVariantSizeForItemContainers()
	{
		this.TransferPropertyValueToItemsControlChildren<Control>(BarControlService.VariantSizeProperty, c => this.GetVariantSizeForItemContainer(c));
	}

	/// <summary>
	/// Gets or sets whether parts of an item that use text can show their labels.
	/// </summary>
	/// <remarks>
	/// When this property is set to <see langword="true"/> and the <see cref="Location"/> property is set to
	/// <see cref="RibbonQuickAccessToolBarLocation.Below"/>. Items that support labels will use <see cref="VariantSize.Medium"/>.
	/// You could also set the <see cref="BarControlService.VariantSizeProperty"/> attached property on individual
	/// items as needed.
	/// </remarks>
	public bool AllowLabels
	{
		get => this.GetValue(AllowLabelsProperty);
		set => this.SetValue(AllowLabelsProperty, value);
	}

	/// <inheritdoc />
	protected override void ClearContainerForItemOverride(Control container)
	{
		// These are the same three properties bound in PrepareContainerForItemOverride, so a
		// recycled container stops following this toolbar.
		BarsHelper.ClearCommonParentElementPropertyBindings(container,
			BarControlService.IsInRibbonQuickAccessToolBarProperty,
			BarControlService.IsInWindowTitleBarProperty,
			ThemeProperties.IsActiveProperty);

		base.ClearContainerForItemOverride(container);
	}

	/// <summary>
	/// Gets or sets a list of items to use for the <see cref="RibbonQuickAccessToolBar"/>.
	/// Any items in this list are used in addition to any items specified for the <see cref="ItemsControl.Items"/> or <see cref="ItemsControl.ItemsSource"/>
	/// properties.
	/// </summary>
	public IList? CommonItems
	{
		get => this.GetValue(CommonItemsProperty);
		set => this.SetValue(CommonItemsProperty, value);
	}

	/// <summary>
	/// Gets or sets the key tip text for the customize button.
	/// </summary>
	public string? CustomizeButtonKeyTipText
	{
		get => this.GetValue(CustomizeButtonKeyTipTextProperty);
		set => this.SetValue(CustomizeButtonKeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the content to display in the tool tip for the customize button.
	/// </summary>
	public object? CustomizeButtonToolTip
	{
		get => this.GetValue(CustomizeButtonToolTipProperty);
		set => this.SetValue(CustomizeButtonToolTipProperty, value);
	}

	/// <inheritdoc />
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
		=> BarControlService.GetItemContainerTemplateSelector(this) is { } templateSelector &&
		   BarsHelper.CreateItemsControlContainer(templateSelector, this, item) is { } container
			? container
			: base.CreateContainerForItemOverride(item, index, recycleKey);

	/// <summary>
	/// Gets or sets whether to show the customize button.
	/// </summary>
	public bool IsCustomizeButtonVisible
	{
		get => this.GetValue(IsCustomizeButtonVisibleProperty);
		set => this.SetValue(IsCustomizeButtonVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets whether this control is contained in the window title bar.
	/// </summary>
	public bool IsInWindowTitleBar
	{
		get => this.GetValue(IsInWindowTitleBarProperty);
		internal set => this.SetValue(IsInWindowTitleBarProperty, value);
	}

	/// <inheritdoc />
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
	{
		// Visual items act as their own containers. Every other item always gets a container with
		// the default recycle key.
		if (item is Visual)
		{
			recycleKey = null;
			return false;
		}

		// Always force containers, to help avoid Recycle key collisions with a derived container type
		recycleKey = DefaultRecycleKey;
		return true;
	}

	/// <summary>
	/// Gets whether the contents overflow the available space.
	/// </summary>
	public bool IsOverflowed
	{
		get => this.GetValue(IsOverflowedProperty);
		private set => this.SetValue(IsOverflowedProperty, value);
	}

	/// <summary>
	/// Gets or sets an optional key tip text prefix to use for overflowing items.
	/// </summary>
	public string? KeyTipTextPrefix
	{
		get => this.GetValue(KeyTipTextPrefixProperty);
		set => this.SetValue(KeyTipTextPrefixProperty, value);
	}

	/// <summary>
	/// Gets or sets the location of the quick access toolbar.
	/// </summary>
	public RibbonQuickAccessToolBarLocation Location
	{
		get => this.GetValue(LocationProperty);
		set => this.SetValue(LocationProperty, value);
	}

	/// <inheritdoc />
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		// A missing template part gives null, which only clears the bindings of the previous
		// button.
		this.InlineOverflowButton = e.NameScope.Find<RibbonQuickAccessToolBarOverflowButton>("PART_InlineOverflowButton");
		this.InlineCustomizeButton = e.NameScope.Find<RibbonQuickAccessToolBarCustomizeButton>("PART_InlineCustomizeButton");

		this.OverflowCustomizeButton = e.NameScope.Find<RibbonQuickAccessToolBarCustomizeButton>("PART_OverflowCustomizeButton");
		this.OverflowPanel = e.NameScope.Find<RibbonQuickAccessToolBarOverflowPanel>("PART_OverflowPanel");
	}

	/// <summary>
	/// Gets or sets the overflow button's key tip text.
	/// </summary>
	public string? OverflowButtonKeyTipText
	{
		get => this.GetValue(OverflowButtonKeyTipTextProperty);
		set => this.SetValue(OverflowButtonKeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the content to display in the tool tip for the overflow button.
	/// </summary>
	public object? OverflowButtonToolTip
	{
		get => this.GetValue(OverflowButtonToolTipProperty);
		set => this.SetValue(OverflowButtonToolTipProperty, value);
	}

	/// <inheritdoc />
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
	{
		// The container takes its size from the current AllowLabels and Location. Later changes
		// reach it through UpdateVariantSizeForItemContainers.
		BarsHelper.BindToCommonPropertiesFromParentElement(container, this,
			BarControlService.IsInRibbonQuickAccessToolBarProperty,
			BarControlService.IsInWindowTitleBarProperty,
			ThemeProperties.IsActiveProperty);

		BarsHelper.TransferPropertyValueToControlChild<Control>(container, BarControlService.VariantSizeProperty, this.GetVariantSizeForItemContainer(container));

		base.PrepareContainerForItemOverride(container, item, index);
	}
}

#endregion
