#pragma warning disable IDE0005 // Using directive is unnecessary.
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using System;
using System.Collections.Specialized;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// <c>RibbonGallery</c> represents a standard ribbon gallery element that is meant to be added to <see cref="RibbonGroup"/> objects.
/// </summary>
[TemplatePart(Name = "PART_MoreButton", Type = typeof(RibbonGalleryMoreButton))]
[TemplatePart(Name = "PART_CollapsedButton", Type = typeof(BarPopupButton))]
[TemplatePart(Name = "PART_ExpandedElement", Type = typeof(Control))]
[PseudoClasses(":layout-mode-classic", ":layout-mode-simplified")]
public class RibbonGallery : BarMenuGalleryHostBase, IOrientedElement, IVariantSizeItem
{
	/// <summary>
	/// Identifies the <see cref="CanAutoScrollToSelectedItem"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> CanAutoScrollToSelectedItemProperty = AvaloniaProperty.Register<RibbonGallery, bool>(
		nameof(CanAutoScrollToSelectedItem));

	/// <summary>
	/// Identifies the <see cref="CollapsedButtonToolTip"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<object?> CollapsedButtonToolTipProperty = AvaloniaProperty.Register<RibbonGallery, object?>(
		nameof(CollapsedButtonToolTip));

	/// <summary>
	/// Identifies the <see cref="IsScrolling"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> IsScrollingProperty = AvaloniaProperty.Register<RibbonGallery, bool>(
		nameof(IsScrolling));

	/// <summary>
	/// Identifies the KeyTipText attached dependency property.
	/// </summary>
	public static readonly StyledProperty<string> KeyTipTextProperty = AvaloniaProperty.Register<RibbonGallery, string>(
		nameof(KeyTipText),
		string.Empty,
		validate: KeyTipService.ValidateKeyTipTextPropertyValue,
		coerce: OnCoerceKeyTipText);

	/// <summary>
	/// Identifies the <see cref="LayoutMode"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<RibbonLayoutMode> LayoutModeProperty = Ribbon.LayoutModeProperty.AddOwner<RibbonGallery>();

	/// <summary>
	/// Identifies the <see cref="MaxColumnCount"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<int> MaxColumnCountProperty = AvaloniaProperty.Register<RibbonGallery, int>(
		nameof(MaxColumnCount),
		15,
		validate: s => s.IsPositive());

	/// <summary>
	/// Identifies the <see cref="MaxItemsPresenterHeight"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<double> MaxItemsPresenterHeightProperty = AvaloniaProperty.Register<RibbonGallery, double>(
		nameof(MaxItemsPresenterHeight),
		double.PositiveInfinity);

	/// <summary>
	/// Identifies the <see cref="MinLargeColumnCount"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<int> MinLargeColumnCountProperty = AvaloniaProperty.Register<RibbonGallery, int>(
		nameof(MinLargeColumnCount),
		5,
		validate: s => s.IsPositive());

	/// <summary>
	/// Identifies the <see cref="MinMediumColumnCount"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<int> MinMediumColumnCountProperty = AvaloniaProperty.Register<RibbonGallery, int>(
		nameof(MinMediumColumnCount),
		3,
		validate: s => s.IsPositive());

	/// <summary>
	/// Identifies the <see cref="ToolBarItemCollapseBehavior"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<ItemCollapseBehavior> ToolBarItemCollapseBehaviorProperty =
		BarControlService.ToolBarItemCollapseBehaviorProperty.AddOwner<RibbonGallery>();

	/// <summary>
	/// Identifies the <see cref="ToolBarItemVariantBehavior"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<ItemVariantBehavior> ToolBarItemVariantBehaviorProperty =
		BarControlService.ToolBarItemVariantBehaviorProperty.AddOwner<RibbonGallery>();

	/// <summary>
	/// Identifies the <see cref="VariantSize"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<VariantSize> VariantSizeProperty = BarControlService.VariantSizeProperty.AddOwner<RibbonGallery>(
		new StyledPropertyMetadata<VariantSize>(defaultValue: VariantSize.Large));

	private Control? expandedElement;
	private DispatcherTimer? scrollTimer;
	private RibbonGalleryCollapsedButton? collapsedButton;
	private int currentStepIndex;
	private bool needsScrollingToSelectedItem;
	private RibbonGalleryMoreButton? moreButton;
	private DelegateCommand<object>? scrollDownCommand;
	private DelegateCommand<object>? scrollUpCommand;

	/// <summary>
	/// Initializes the <see cref="RibbonGallery"/> type.
	/// </summary>
	static RibbonGallery()
	{
		// Add property change handlers
		LabelProperty.Changed.AddClassHandler<RibbonGallery>((x, e) => x.OnLabelPropertyValueChanged(e));
		LayoutModeProperty.Changed.AddClassHandler<RibbonGallery>((x, e) => x.UpdateChromeLayoutModePseudoClasses());
		// Column limits feed the step counts and the column count, so any change needs a new
		// measure and a fresh scroll to the selection.
		MaxColumnCountProperty.Changed.AddClassHandler<RibbonGallery>((x, e) => x.UpdateLayoutAndMeasureGalleryHostAncestors());
		MinLargeColumnCountProperty.Changed.AddClassHandler<RibbonGallery>((x, e) => x.UpdateLayoutAndMeasureGalleryHostAncestors());
		MinMediumColumnCountProperty.Changed.AddClassHandler<RibbonGallery>((x, e) => x.UpdateLayoutAndMeasureGalleryHostAncestors());
		VariantSizeProperty.Changed.AddClassHandler<RibbonGallery>((x, e) => x.OnVariantSizePropertyValueChanged(e));
		// Entering or leaving the quick access toolbar changes the collapsed button's size.
		BarControlService.IsInRibbonQuickAccessToolBarProperty.Changed.AddClassHandler<RibbonGallery>((x, e) => x.UpdateExpandedElementAndCollapsedButtonVariant());

		// Override Visual.IsVisibleProperty metadata
		Visual.IsVisibleProperty.OverrideMetadata<RibbonGallery>(
			new StyledPropertyMetadata<bool>(coerce: OnCoerceIsVisible));
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonGallery"/> class.
	/// </summary>
	public RibbonGallery()
	{
		Items.CollectionChanged += this.OnItemsCollectionChanged;

		// Hook up events
		Loaded += this.OnLoaded;
		SelectionChanged += this.OnSelectionChanged;

		// Add handler to scroll items into view when they request it
		AddHandler(
			Control.RequestBringIntoViewEvent,
			this.OnBringItemIntoView,
			RoutingStrategies.Direct | RoutingStrategies.Bubble);

		// The Changed handler does not run for the default value, so the pseudo classes are set
		// once here.
		this.UpdateChromeLayoutModePseudoClasses();
	}

	/// <summary>
	/// Auto-scrolls the selected item into view.
	/// </summary>
	/// <param name="useDelayed"><see langword="true"/> to wait a period of time before auto-scrolling; otherwise, <see langword="false"/>.</param>
	private void AutoScrollToSelectedItem(bool useDelayed = false)
	{
		// Nothing scrolls before load; OnLoaded makes the first attempt once the gallery is
		// loaded.
		if (!this.CanAutoScrollToSelectedItem)
			return;

		if (!this.IsLoaded)
			return;

		// Any pending delayed scroll is stopped first. Repeated requests therefore restart the 500
		// ms wait, and only the last one scrolls.
		this.scrollTimer?.Stop();

		if (useDelayed)
		{
			if (this.scrollTimer == null)
			{
				// The timer is created once and reused, so the Tick handler is attached only a
				// single time.
				this.scrollTimer = new DispatcherTimer(DispatcherPriority.Loaded)
				{
					Interval = TimeSpan.FromMilliseconds(500),
				};
				this.scrollTimer.Tick += this.OnScrollTimerTick;
			}
			this.scrollTimer.Start();
		}
		else
		{
			this.ScrollToSelectedItem(false);
		}
	}

	/// <summary>
	/// Gets a value indicating whether the more button can scroll down.
	/// </summary>
	/// <value><c>true</c> if the more button can scroll down; otherwise, <c>false</c>.</value>
	private bool CanScrollDown
	{
		get
		{
			// Without an items host panel, neither scroll direction is available.
			return this.ItemsHostPanel is { } itemsHostPanel && itemsHostPanel.FirstRowIndex < itemsHostPanel.MaxFirstRowIndex;
		}
	}

	/// <summary>
	/// Gets a value indicating whether the more button can scroll up.
	/// </summary>
	/// <value><c>true</c> if the more button can scroll up; otherwise, <c>false</c>.</value>
	private bool CanScrollUp
	{
		get
		{
			return this.ItemsHostPanel is { } itemsHostPanel && itemsHostPanel.FirstRowIndex > 0;
		}
	}

	/// <summary>
	/// Coerces the <see cref="Visual.IsVisibleProperty"/> value.
	/// </summary>
	/// <param name="sender">The object whose value is coerced.</param>
	/// <param name="isVisible">The property value to coerce.</param>
	/// <returns>The coerced value.</returns>
	private static bool OnCoerceIsVisible(AvaloniaObject sender, bool isVisible)
	{
		// A Collapsed gallery is always hidden, whatever value is set for IsVisible.
		return ((RibbonGallery)sender).VariantSize == VariantSize.Collapsed ? false : isVisible;
	}

	/// <summary>
	/// Coerces the <see cref="KeyTipTextProperty"/> value.
	/// </summary>
	/// <param name="obj">The object whose value is coerced.</param>
	/// <param name="value">The property value to coerce.</param>
	/// <returns>The coerced value.</returns>
	private static string OnCoerceKeyTipText(AvaloniaObject obj, string value)
	{
		// If key tip coercion does not succeed, the value is kept as given.
		return KeyTipService.TryCoerceKeyTipTextPropertyValue(obj, value, false, out string coercedValue) ? coercedValue : value;
	}

	/// <summary>
	/// Gets or sets the collapsed button.
	/// </summary>
	/// <value>The collapsed button.</value>
	internal RibbonGalleryCollapsedButton? CollapsedButton
	{
		get
		{
			return this.collapsedButton;
		}
		private set
		{
			if (this.collapsedButton == value)
				return;

			// Bindings and the Opening handler are removed from the old part before the swap. This
			// keeps a reapplied template from leaving handlers on a discarded button.
			if (this.collapsedButton != null)
			{
				BarsHelper.ClearCommonParentElementPropertyBindings(
					this.collapsedButton,
					BarControlService.IsInRibbonQuickAccessToolBarProperty,
					Ribbon.LayoutModeProperty,
					ThemeProperties.IsOverflowedProperty);
				this.collapsedButton.Opening -= this.OnCollapsedButtonOpening;
			}

			this.collapsedButton = value;

			if (this.collapsedButton != null)
			{
				BarsHelper.BindToCommonPropertiesFromParentElement(
					this.collapsedButton,
					this,
					BarControlService.IsInRibbonQuickAccessToolBarProperty,
					Ribbon.LayoutModeProperty,
					ThemeProperties.IsOverflowedProperty);
				this.collapsedButton.Opening += this.OnCollapsedButtonOpening;
			}
		}
	}

	/// <summary>
	/// Gets or sets the logical index steps available.
	/// </summary>
	/// <value>The logical index steps available.</value>
	internal int CurrentStepIndex
	{
		get => this.currentStepIndex;
		set
		{
			// Setting the same index is ignored. A real change remeasures up to the containing
			// RibbonGroup.
			if (this.currentStepIndex == value)
				return;

			this.currentStepIndex = value;

			this.UpdateLayoutAndMeasureGalleryHostAncestors();
		}
	}

	/// <summary>
	/// Scrolls the specified item into view.
	/// </summary>
	/// <param name="item">The item to scroll into view.</param>
	/// <returns><c>true</c> if the item was scrolled into view; otherwise, <c>false</c>.</returns>
	private bool EnsureIndexIsVisible(BarGalleryItem? item)
	{
		if (item == null)
			return false;

		// A zero extent means the gallery has not been laid out yet, so the row figures would not
		// be meaningful.
		if (this.IsLoaded == false || OrientedElementExtensions.GetSizeExtent(this, this.Bounds) <= 0d)
			return false;

		var itemsHostPanel = this.ItemsHostPanel;

		if (itemsHostPanel == null)
			return false;

		// Only direct children of the items host panel can be located; anything else returns -1
		// and is ignored.
		var index = itemsHostPanel.Children.IndexOf(item);
		if (index == -1)
			return false;

		// This maps the child index to a row and compares it with the arranged window. Example:
		// index 17 with 5 columns is row 3. If the first row is 1 and 2 rows are arranged, the
		// last row is 2, so row 3 is out of view.
		int firstRowIndex = itemsHostPanel.FirstRowIndex,
			lastRowIndex = firstRowIndex + itemsHostPanel.ArrangedRowCount - 1,
			currentRowIndex = index / itemsHostPanel.ArrangedColumnCount;

		// An item already in the arranged rows returns false, so the bring-into-view request stays
		// unhandled and keeps routing.
		if (currentRowIndex >= firstRowIndex && currentRowIndex <= lastRowIndex)
			return false;

		int scrollSize;
		try
		{
			// IsScrolling is true only for the scroll and the synchronous layout pass that follows
			// it. The finally block resets it even if either one throws.
			this.IsScrolling = true;

			// The scroll amount is signed. It is negative when the item lies above the window and
			// positive when it lies below. It moves just far enough to bring that row to the
			// nearest edge, which is 3 - 2 = 1 in the example above.
			if (currentRowIndex < firstRowIndex)
			{
				scrollSize = currentRowIndex - firstRowIndex;
			}
			else
			{
				scrollSize = currentRowIndex - lastRowIndex;
			}

			itemsHostPanel?.Scroll(scrollSize);

			// This forces layout now, so FirstRowIndex and the arranged rows reflect the scroll
			// before the method returns.
			this.UpdateLayout();
		}
		finally
		{
			this.IsScrolling = false;
		}

		return true;
	}

	/// <summary>
	/// Gets or sets the expanded element.
	/// </summary>
	/// <value>The expanded element.</value>
	internal Control? ExpandedElement
	{
		get
		{
			return this.expandedElement;
		}
		private set
		{
			if (this.expandedElement == value)
				return;

			this.expandedElement = value;
		}
	}

	/// <summary>
	/// Returns the number of columns to display.
	/// </summary>
	/// <returns>The number of columns to display.</returns>
	internal int GetCurrentColumnCount()
	{
		// The column count is the size's minimum plus the resolved step, capped by MaxColumnCount.
		// Example: Medium at step 2 gives 3 + 2 = 5. Large at step 3 gives max(5, 3) + 3 = 8, so a
		// Large gallery never starts below the Medium minimum. Sizes other than Medium and Large
		// always show one column.
		return Math.Min(this.MaxColumnCount, this.VariantSize switch
		{
			VariantSize.Medium => Math.Max(1, this.MinMediumColumnCount + this.GetCurrentStepIndexResolved()),
			VariantSize.Large => Math.Max(1, Math.Max(this.MinLargeColumnCount, this.MinMediumColumnCount) + this.GetCurrentStepIndexResolved()),
			_ => 1,
		});
	}

	/// <summary>
	/// Returns the logical index steps available.
	/// </summary>
	/// <returns>The logical index steps available.</returns>
	internal int GetCurrentStepIndexResolved()
	{
		// The index is clamped into 0..count-1. Example: with 4 steps, a stored CurrentStepIndex
		// of 7 resolves to 3.
		var count = this.GetVariantStepCount(this.VariantSize);

		// Do not use clamp because if count is 0 then an exception will be thrown
		return Math.Max(0, Math.Min(this.CurrentStepIndex, count - 1));
	}

	/// <summary>
	/// Returns the variant step count.
	/// </summary>
	/// <param name="variantSize">The related <see cref="VariantSize"/>.</param>
	/// <returns>The variant step count.</returns>
	internal int GetVariantStepCount(VariantSize variantSize)
	{
		// Step counts give one step per extra column the current size can add beyond its minimum.
		// Example: 8 items, MaxColumnCount 15, MinLargeColumnCount 5, MinMediumColumnCount 3.
		// Large gives 1 + (8 - 5) = 4 steps, and Medium gives 1 + (min(8, 5) - 3) = 3 steps. With
		// only 2 items, both sizes give 1. The result is never below 1.
		return variantSize switch
		{
			VariantSize.Large => 1 + Math.Max(0, Math.Min(this.Items.Count, this.MaxColumnCount) - this.MinLargeColumnCount),
			VariantSize.Medium => 1 + Math.Max(
				0,
				Math.Min(
					Math.Min(this.Items.Count, this.MaxColumnCount),
					this.MinLargeColumnCount) - this.MinMediumColumnCount),
			_ => 1,
		};
	}

	/// <summary>
	/// Moves the menu items source from the <see cref="MoreButton"/> to the <see cref="CollapsedButton"/>.
	/// </summary>
	private void AssignMenuItemsSourceToCollapsedButton()
	{
		// The menu items source is attached to only one button at a time. It is detached from the
		// other button before being given to this one, and the assignment happens when a button
		// opens, so whichever button opens owns the source.
		if (this.moreButton != null)
			((ItemsControl)this.moreButton).ItemsSource = null;

		if (this.collapsedButton != null)
			((ItemsControl)this.collapsedButton).ItemsSource = MenuItemsSource;
	}

	/// <summary>
	/// Moves the menu items source from the <see cref="CollapsedButton"/> to the <see cref="MoreButton"/>.
	/// </summary>
	private void AssignMenuItemsSourceToMoreButton()
	{
		if (this.collapsedButton != null)
			((ItemsControl)this.collapsedButton).ItemsSource = null;

		if (this.moreButton != null)
			((ItemsControl)this.moreButton).ItemsSource = MenuItemsSource;
	}

	/// <summary>
	/// Flags the selected item for scrolling and invalidates the measure of the ancestor path up to the containing group.
	/// </summary>
	private void UpdateLayoutAndMeasureGalleryHostAncestors()
	{
		// The flag is consumed by the next ArrangeOverride. Measure is invalidated from the items
		// panel up to the containing RibbonGroup, because a column change alters the group's
		// width.
		this.needsScrollingToSelectedItem = true;
		VisualExtensions.InvalidateMeasureForVisualAncestorPath<RibbonGroup>(this.ItemsHostPanel, true);
	}

	/// <summary>
	/// Gets or sets the more button.
	/// </summary>
	/// <value>The more button.</value>
	internal RibbonGalleryMoreButton? MoreButton
	{
		get
		{
			return this.moreButton;
		}
		private set
		{
			if (this.moreButton == value)
				return;

			if (this.moreButton != null)
			{
				// The more button is bound and unbound with the helper's default property set,
				// unlike the collapsed button's explicit list.
				BarsHelper.ClearCommonParentElementPropertyBindings(this.moreButton);
				this.moreButton.Opening -= this.OnMoreButtonOpening;
			}

			this.moreButton = value;

			if (this.moreButton != null)
			{
				BarsHelper.BindToCommonPropertiesFromParentElement(this.moreButton, this);
				this.moreButton.Opening += this.OnMoreButtonOpening;
			}
		}
	}

	/// <summary>
	/// Gets or sets whether the popup of the visible collapsed or more button is open.
	/// </summary>
	internal bool IsPopupOpen
	{
		get
		{
			if (this.collapsedButton?.IsOpen ?? false)
				return true;

			return this.moreButton?.IsOpen ?? false;
		}
		set
		{
			// The setter acts only on the visible button and checks the collapsed button first. If
			// neither button is visible, setting the value does nothing. The getter, by contrast,
			// reports an open popup on either button.
			if (this.collapsedButton?.IsVisible ?? false)
			{
				if (value)
				{
					this.collapsedButton.Open();
				}
				else if (this.collapsedButton.IsOpen)
				{
					this.collapsedButton.Close();
				}
			}
			else
			{
				if (this.moreButton?.IsVisible ?? false)
				{
					if (value)
					{
						this.moreButton.Open();
					}
					else if (this.moreButton.IsOpen)
					{
						this.moreButton.Close();
					}
				}
			}
		}
	}

	/// <summary>
	/// Gets the related <see cref="RibbonGalleryPanel"/>.
	/// </summary>
	/// <value>The related <see cref="RibbonGalleryPanel"/>.</value>
	internal RibbonGalleryPanel? ItemsHostPanel => this.ItemsPanelRoot as RibbonGalleryPanel;

	/// <summary>
	/// Called when the scroll timer ticks.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">Event arguments.</param>
	private void OnScrollTimerTick(object? sender, EventArgs e)
	{
		// The timer is one-shot, so each scheduled scroll runs exactly once.
		this.scrollTimer?.Stop();
		this.ScrollToSelectedItem(false);
	}

	/// <summary>
	/// Called when the collapsed button opens.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">Event arguments.</param>
	private void OnCollapsedButtonOpening(object? sender, CancelRoutedEventArgs e)
	{
		this.AssignMenuItemsSourceToCollapsedButton();
	}

	/// <summary>
	/// Called when the more button opens.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">Event arguments.</param>
	private void OnMoreButtonOpening(object? sender, CancelRoutedEventArgs e)
	{
		// Layout is brought up to date before the more button takes the menu items source and its
		// popup opens.
		this.UpdateLayout();
		this.AssignMenuItemsSourceToMoreButton();
	}

	/// <summary>
	/// Called when the item collection changes.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">Event arguments.</param>
	private void OnItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		// Step counts depend on Items.Count, so the containing tab's variants are invalidated
		// whenever items change.
		var tabItem = this.FindAncestorOfType<RibbonTabItem>(false);
		tabItem?.InvalidateVariantsIfLoaded();
	}

	/// <summary>
	/// Called when this element has been loaded.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">Event arguments.</param>
	private void OnLoaded(object? sender, RoutedEventArgs e)
	{
		this.AutoScrollToSelectedItem(false);
	}

	/// <summary>
	/// Called when the label property value has changed.
	/// </summary>
	/// <param name="e">The event arguments.</param>
	private void OnLabelPropertyValueChanged(AvaloniaPropertyChangedEventArgs e)
	{
		BarControlService.OnLabelPropertyValueChanged(this, e);
		// The key tip text is coerced again on every label change.
		this.CoerceValue(KeyTipTextProperty);
	}

	/// <summary>
	/// Called when a descendant item requests that it be brought into view.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">Event arguments.</param>
	private void OnBringItemIntoView(object? sender, RequestBringIntoViewEventArgs e)
	{
		// Only requests from gallery items inside this gallery are handled. The event is marked
		// handled only when a scroll actually happened.
		if (e.Source is BarGalleryItem item && this.IsVisualAncestorOf(item))
			e.Handled = this.EnsureIndexIsVisible(item);
	}

	/// <summary>
	/// Called when the selection changed.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">Event arguments.</param>
	private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
	{
		// SelectionChanged is routed, so events raised by nested selectors are ignored here. Only
		// this gallery's own selection triggers the delayed scroll.
		if (e.Source == this)
			this.AutoScrollToSelectedItem(true);
	}

	/// <summary>
	/// Occurs when the related variant size changes and resets the <see cref="CurrentStepIndex"/> to final value.
	/// </summary>
	/// <param name="e">Event arguments.</param>
	private void OnVariantSizePropertyValueChanged(AvaloniaPropertyChangedEventArgs e)
	{
		var (oldValue, newValue) = e.GetOldAndNewValue<VariantSize>();
		// The comparison uses the enum's order. Moving to a higher value restarts at step 0.
		// Moving to a lower or equal value starts at the last step of the new size, which is
		// computed from the new size rather than the current one.
		if (oldValue < newValue)
			this.CurrentStepIndex = 0;
		else
			this.CurrentStepIndex = Math.Max(0, this.GetVariantStepCount(newValue) - 1);

		// The visibility of the expanded element and the collapsed button depends on VariantSize,
		// so it has to follow every size change.
		this.UpdateExpandedElementAndCollapsedButtonVariant();
	}

	/// <summary>
	/// Updates the layout mode of <c>RibbonGallery</c> chrome.
	/// </summary>
	private void UpdateChromeLayoutModePseudoClasses()
	{
		bool isSimplified;

		// Get the current layout mode
		var layoutMode = this.LayoutMode;
		isSimplified = layoutMode == RibbonLayoutMode.Simplified;

		// Update the pseudo classes
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":layout-mode-simplified", isSimplified);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":layout-mode-classic", layoutMode == RibbonLayoutMode.Classic);
	}

	/// <summary>
	/// Updates the scrolling commands.
	/// </summary>
	internal void UpdateScrollCommands()
	{
		// Only commands that have already been created are notified. Callers use this after the
		// first row changes so the scroll buttons update their enabled state.
		scrollUpCommand?.RaiseCanExecuteChanged();
		scrollDownCommand?.RaiseCanExecuteChanged();
	}

	/// <summary>
	/// Updates the expanded element and collapsed button variant.
	/// </summary>
	private void UpdateExpandedElementAndCollapsedButtonVariant()
	{
		// Small swaps in the collapsed button for the expanded element. Every other size shows the
		// expanded element and hides the collapsed button.
		var isSmall = this.VariantSize == VariantSize.Small;

		if (this.CollapsedButton != null)
		{
			this.CollapsedButton.IsVisible = isSmall;
			// The collapsed button's own size is Small in the quick access toolbar, Medium in
			// Simplified layout, and Large otherwise.
			this.CollapsedButton.VariantSize = BarControlService.GetIsInRibbonQuickAccessToolBar(this) ?
				VariantSize.Small :
				this.LayoutMode == RibbonLayoutMode.Simplified ? VariantSize.Medium : VariantSize.Large;
		}

		if (this.ExpandedElement != null)
			this.ExpandedElement.IsVisible = !isSmall;
	}

	/// <summary>
	/// Called when arranging the content of the element has been invoked.
	/// </summary>
	/// <param name="arrangeBounds">The arrange bounds.</param>
	protected override Size ArrangeOverride(Size arrangeBounds)
	{
		var result = base.ArrangeOverride(arrangeBounds);

		// This scroll runs after arrange, so the panel's row and column counts already reflect the
		// new layout. The flag is cleared only after the delayed scroll has been scheduled.
		if (this.needsScrollingToSelectedItem)
		{
			this.AutoScrollToSelectedItem(true);
			this.needsScrollingToSelectedItem = false;
		}

		return result;
	}

	/// <summary>
	/// Gets or sets a value that indicates whether a <c>RibbonGallery</c> auto-scrolls the selected item into view as it changes or initially appears.
	/// </summary>
	/// <value>
	/// <c>true</c> if a <c>RibbonGallery</c> auto-scrolls the selected item into view as it changes or initially appears; otherwise, <c>false</c>.
	/// </value>
	public bool CanAutoScrollToSelectedItem
	{
		get
		{
			return this.GetValue(CanAutoScrollToSelectedItemProperty);
		}
		set
		{
			this.SetValue(CanAutoScrollToSelectedItemProperty, value);
		}
	}

	/// <summary>
	/// Gets or sets the collapsed button's tool tip.
	/// </summary>
	/// <value>The collapsed button's tool tip.</value>
	public object? CollapsedButtonToolTip
	{
		get
		{
			return this.GetValue(CollapsedButtonToolTipProperty);
		}
		set
		{
			this.SetValue(CollapsedButtonToolTipProperty, value);
		}
	}

	/// <summary>
	/// Gets a value indicating whether the <c>RibbonGallery</c> is currently in the middle of scrolling.
	/// </summary>
	/// <value><c>true</c> if the <c>RibbonGallery</c> is currently in the middle of scrolling; otherwise, <c>false</c>.</value>
	public bool IsScrolling
	{
		get
		{
			return this.GetValue(IsScrollingProperty);
		}
		private set
		{
			this.SetValue(IsScrollingProperty, value);
		}
	}

	/// <summary>
	/// Gets or sets the visible key tip text for the element.
	/// </summary>
	/// <value>The visible key tip text.</value>
	public string KeyTipText
	{
		get => this.GetValue(KeyTipTextProperty);
		set => this.SetValue(KeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the layout mode, which affects the look of some controls.
	/// </summary>
	/// <value>The layout mode, which affects the look of some controls.</value>
	public RibbonLayoutMode LayoutMode
	{
		get
		{
			return this.GetValue(LayoutModeProperty);
		}
		set => this.SetValue(LayoutModeProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum number of columns to display.
	/// </summary>
	/// <value>The maximum number of columns to display.</value>
	public int MaxColumnCount
	{
		get
		{
			return this.GetValue(MaxColumnCountProperty);
		}
		set
		{
			this.SetValue(MaxColumnCountProperty, value);
		}
	}

	/// <summary>
	/// Gets or sets the maximum height the items presenter will occupy before scrolling begins.
	/// </summary>
	/// <value>The maximum height the items presenter will occupy before scrolling begins.</value>
	public double MaxItemsPresenterHeight
	{
		get
		{
			return this.GetValue(MaxItemsPresenterHeightProperty);
		}
		set => this.SetValue(MaxItemsPresenterHeightProperty, value);
	}

	/// <summary>
	/// Gets or sets the minimum number of large columns to display.
	/// </summary>
	/// <value>The minimum number of large columns to display.</value>
	public int MinLargeColumnCount
	{
		get
		{
			return this.GetValue(MinLargeColumnCountProperty);
		}
		set => this.SetValue(MinLargeColumnCountProperty, value);
	}

	/// <summary>
	/// Gets or sets the minimum number of medium columns to display.
	/// </summary>
	/// <value>The minimum number of medium columns to display.</value>
	public int MinMediumColumnCount
	{
		get
		{
			return this.GetValue(MinMediumColumnCountProperty);
		}
		set => this.SetValue(MinMediumColumnCountProperty, value);
	}

	/// <summary>
	/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="Control.ApplyTemplate"/>.
	/// </summary>
	/// <param name="e">Provides information about the <see cref="Control.ApplyTemplate"/> event.</param>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);
		// All three template parts are looked up here. They are assigned before the variant update
		// below because that update reads them.
		this.ExpandedElement = e.NameScope.Get<Control>("PART_ExpandedElement");
		this.CollapsedButton = e.NameScope.Get<RibbonGalleryCollapsedButton>("PART_CollapsedButton");
		this.MoreButton = e.NameScope.Get<RibbonGalleryMoreButton>("PART_MoreButton");
		this.UpdateExpandedElementAndCollapsedButtonVariant();
	}

	/// <summary>
	/// Called when an automation peer representing this <c>RibbonGallery</c> is required.
	/// </summary>
	/// <returns>The owner's automation peer.</returns>
	protected override AutomationPeer OnCreateAutomationPeer()
	{
		return new RibbonGalleryAutomationPeer(this);
	}

	/// <summary>
	/// Called when the value of the <see cref="ControlsHelper.ItemSpacingProperty"/> property value changes.
	/// </summary>
	/// <param name="e">Event arguments.</param>
	protected override void OnItemSpacingPropertyValueChanged(AvaloniaPropertyChangedEventArgs e)
	{
		this.UpdateLayoutAndMeasureGalleryHostAncestors();
	}

	/// <summary>
	/// Called when the value of the <see cref="ControlsHelper.MinItemHeightProperty"/> property value changes.
	/// </summary>
	/// <param name="e">Event arguments.</param>
	protected override void OnMinItemHeightPropertyValueChanged(AvaloniaPropertyChangedEventArgs e)
	{
		this.UpdateLayoutAndMeasureGalleryHostAncestors();
	}

	/// <summary>
	/// Called when the value of the <see cref="ControlsHelper.MinItemWidthProperty"/> property value changes.
	/// </summary>
	/// <param name="e">Event arguments.</param>
	protected override void OnMinItemWidthPropertyValueChanged(AvaloniaPropertyChangedEventArgs e)
	{
		this.UpdateLayoutAndMeasureGalleryHostAncestors();
	}

	/// <summary>
	/// Scrolls the content of the <c>RibbonGalleryPanel</c> down.
	/// </summary>
	public void ScrollDown()
	{
		try
		{
			this.IsScrolling = true;
			// Scrolling goes one row at a time; ScrollUp passes -1.
			this.ItemsHostPanel?.Scroll(1);

			this.UpdateLayout();
		}
		finally
		{
			this.IsScrolling = false;
		}
	}

	/// <summary>
	/// Gets the command used to scroll down.
	/// </summary>
	/// <value>The command used to scroll down.</value>
	public ICommand ScrollDownCommand
	{
		get
		{
			// The command is created on first access and then reused, so UpdateScrollCommands can
			// only reach commands that have been requested.
			return this.scrollDownCommand ??= new DelegateCommand<object>(this.OnScrollDownCommand, this.OnCanScrollDownCommand);
		}
	}

	/// <summary>
	/// Scrolls the content of the <c>RibbonGalleryPanel</c> up.
	/// </summary>
	public void ScrollUp()
	{
		try
		{
			this.IsScrolling = true;
			this.ItemsHostPanel?.Scroll(-1);

			this.UpdateLayout();
		}
		finally
		{
			this.IsScrolling = false;
		}
	}

	/// <summary>
	/// Gets the command used to scroll up.
	/// </summary>
	/// <value>The command used to scroll up.</value>
	public ICommand ScrollUpCommand
	{
		get
		{
			return this.scrollUpCommand ??= new DelegateCommand<object>(this.OnScrollUpCommand, this.OnCanScrollUpCommand);
		}
	}

	/// <summary>
	/// Gets or sets a value that indicates the menu collapse behavior to use for the <c>RibbonGallery</c> 
	/// in <see cref="BarToolBar"/> element.
	/// </summary>
	/// <value>The menu collapse behavior to use for the <c>RibbonGallery</c> in <see cref="BarToolBar"/> element.</value>
	public ItemCollapseBehavior ToolBarItemCollapseBehavior
	{
		get
		{
			return this.GetValue(ToolBarItemCollapseBehaviorProperty);
		}
		set
		{
			this.SetValue(ToolBarItemCollapseBehaviorProperty, value);
		}
	}

	/// <summary>
	/// Gets or sets a value that indicates the menu item variant behavior to use for the <c>RibbonGallery</c> 
	/// in <see cref="BarToolBar"/> element.
	/// </summary>
	/// <value>The menu item variant behavior to use for the <c>RibbonGallery</c> in <see cref="BarToolBar"/> element.</value>
	public ItemVariantBehavior ToolBarItemVariantBehavior
	{
		get
		{
			return this.GetValue(ToolBarItemVariantBehaviorProperty);
		}
		set
		{
			this.SetValue(ToolBarItemVariantBehaviorProperty, value);
		}
	}

	/// <summary>
	/// Gets or sets the variant size.
	/// </summary>
	/// <value>The variant size.</value>
	public VariantSize VariantSize
	{
		get => this.GetValue(VariantSizeProperty);
		set
		{
			this.SetValue(VariantSizeProperty, value);
		}
	}

	/// <summary>
	/// Executes the scroll down command.
	/// </summary>
	/// <param name="obj">The command parameter.</param>
	private void OnScrollDownCommand(object? obj)
	{
		this.ScrollDown();
	}

	/// <summary>
	/// Executes the can scroll down command.
	/// </summary>
	/// <param name="obj">The command parameter.</param>
	private bool OnCanScrollDownCommand(object? obj)
	{
		return this.CanScrollDown;
	}

	/// <summary>
	/// Executes the scroll up command.
	/// </summary>
	/// <param name="obj">The command parameter.</param>
	private void OnScrollUpCommand(object? obj)
	{
		this.ScrollUp();
	}

	/// <summary>
	/// Executes the can scroll up command.
	/// </summary>
	/// <param name="obj">The command parameter.</param>
	private bool OnCanScrollUpCommand(object? obj)
	{
		return this.CanScrollUp;
	}

	/// <summary>
	/// Gets the orientation.
	/// </summary>
	/// <value>The orientation.</value>
	Orientation IOrientedElement.Orientation => Orientation.Vertical;

	/// <summary>
	/// Gets the variant step count.
	/// </summary>
	/// <param name="variantSize">The related variant size to get the step count for.</param>
	/// <returns>The step count.</returns>
	int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize)
	{
		return this.GetVariantStepCount(variantSize);
	}

	/// <summary>
	/// Returns whether this item supports showing the variant size.
	/// </summary>
	/// <param name="container">The <see cref="IVariantSizeItemContainer"/> that contains the item.</param>
	/// <param name="variantSize">The variant size.</param>
	/// <returns><c>true</c> if the variant size is supported; otherwise, <c>false</c>.</returns>
	bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize)
	{
		// In Simplified layout, support follows the toolbar collapse and variant behaviors. In
		// Classic layout, every size except Collapsed is supported.
		if (this.LayoutMode == RibbonLayoutMode.Simplified)
			return BarControlService.IsToolBarVariantSizeSupportedByBehavior(this.ToolBarItemCollapseBehavior, this.ToolBarItemVariantBehavior, variantSize);
		else
			return variantSize != VariantSize.Collapsed;
	}

	/// <summary>
	/// Measures the element to get its desired size given the specified available size.
	/// </summary>
	/// <param name="container">The <see cref="IVariantSizeItemContainer"/> that contains the item.</param>
	/// <param name="availableSize">The available size.</param>
	/// <returns>The measured <see cref="Size"/>.</returns>
	Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize)
	{
		// Validate
		if (container is null)
			throw new ArgumentNullException(nameof(container));

		// Only constrain height
		var orientedContainer = (IOrientedElement)container;
		// The constrained side takes the container's ascent, and the other side gets infinite
		// space, so the desired size follows the current column count rather than the space
		// offered.
		this.Measure(orientedContainer.CreateSize(double.PositiveInfinity, orientedContainer.GetSizeAscent(availableSize)));

		return this.DesiredSize;
	}

	/// <summary>
	/// Gets or sets the currently active variant step index.
	/// </summary>
	/// <value>The currently active variant step index.</value>
	int IVariantSizeItem.VariantStepIndex
	{
		get => this.CurrentStepIndex;
		// The variant size container drives the step index through this member.
		set => this.CurrentStepIndex = value;
	}
}
