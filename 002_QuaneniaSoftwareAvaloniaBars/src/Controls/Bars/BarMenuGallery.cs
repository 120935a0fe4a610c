using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Data;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.VisualTree;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a gallery control for use within a <see cref="BarMenuItem"/>.
/// </summary>
[ToolboxItem(false)]
[TemplatePart("PART_FilterButton", typeof(BarMenuGalleryFilterButton))]
[PseudoClasses(":no-padding")]
[TemplatePart("PART_ResizablePanel", typeof(BarMenuGalleryResizablePanel))]
public class BarMenuGallery : BarGalleryBase, IDragResizableControl {

	// Declare instance variables
	private BarMenuGalleryFilterButton? filterButton;
	/// <summary>
	/// Keeps the uncoerced ItemsSource value, so a later re-coercion can wrap the original
	/// collection view again instead of an earlier GroupItemUnionEnumerable.
	/// </summary>
	private bool isFilterButtonVisible;
	private IEnumerable? itemsSource;
	/// <summary>
	/// Created lazily on first use by SelectFilterCategoryCommand and then reused.
	/// </summary>
	private DelegateCommand<string>? selectFilterCategoryCommand;

	/// <summary>
	/// Identifies the <see cref="AreSurroundingSeparatorsAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> AreSurroundingSeparatorsAllowedProperty =
		AvaloniaProperty.Register<BarMenuGallery, bool>(
			nameof(AreSurroundingSeparatorsAllowed),
			defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="CanCategorize"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> CanCategorizeProperty =
		AvaloniaProperty.Register<BarMenuGallery, bool>(
			nameof(CanCategorize),
			defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="CanFilter"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> CanFilterProperty =
		AvaloniaProperty.Register<BarMenuGallery, bool>(
			nameof(CanFilter),
			defaultValue: false);

	/// <summary>
	/// Identifies the <see cref="CategoryContainerTheme"/> property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme?> CategoryContainerThemeProperty =
		AvaloniaProperty.Register<BarMenuGallery, ControlTheme?>(
			nameof(CategoryContainerTheme));

	/// <summary>
	/// Identifies the <see cref="CategoryHeaderTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> CategoryHeaderTemplateProperty =
		AvaloniaProperty.Register<BarMenuGallery, IDataTemplate?>(
			nameof(CategoryHeaderTemplate),
			coerce: (o, v) => ((BarMenuGallery)o).CoerceCategoryHeaderTemplate(v));

	/// <summary>
	/// Identifies the <see cref="DefaultCategoryHeaderTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> DefaultCategoryHeaderTemplateProperty =
		AvaloniaProperty.Register<BarMenuGallery, IDataTemplate?>(
			nameof(DefaultCategoryHeaderTemplate));

	/// <summary>
	/// Identifies the <see cref="HasCategoryHeaders"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> HasCategoryHeadersProperty =
		AvaloniaProperty.Register<BarMenuGallery, bool>(
			nameof(HasCategoryHeaders),
			defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="IsFilterButtonVisible"/> property.
	/// </summary>
	public static readonly DirectProperty<BarMenuGallery, bool> IsFilterButtonVisibleProperty =
		AvaloniaProperty.RegisterDirect<BarMenuGallery, bool>(
			nameof(IsFilterButtonVisible),
			o => o.IsFilterButtonVisible);

	/// <summary>
	/// Identifies the <see cref="ItemTemplateSelector"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplateSelector?> ItemTemplateSelectorProperty =
		AvaloniaProperty.Register<BarMenuGallery, IDataTemplateSelector?>(
			nameof(ItemTemplateSelector));

	/// <summary>
	/// Identifies the <see cref="MaxColumnCount"/> property.
	/// </summary>
	public static readonly StyledProperty<int> MaxColumnCountProperty =
		AvaloniaProperty.Register<BarMenuGallery, int>(
			nameof(MaxColumnCount),
			defaultValue: Int32.MaxValue,
			validate: v => v.IsPositive());

	/// <summary>
	/// Identifies the <see cref="MinColumnCount"/> property.
	/// </summary>
	public static readonly StyledProperty<int> MinColumnCountProperty =
		AvaloniaProperty.Register<BarMenuGallery, int>(
			nameof(MinColumnCount),
			defaultValue: 1,
			validate: v => v.IsPositive());

	/// <summary>
	/// Identifies the <see cref="ResizeMode"/> property.
	/// </summary>
	public static readonly StyledProperty<ControlResizeMode> ResizeModeProperty =
		AvaloniaProperty.Register<BarMenuGallery, ControlResizeMode>(
			nameof(ResizeMode));

	/// <summary>
	/// Identifies the <see cref="SelectedFilterCategory"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> SelectedFilterCategoryProperty =
		AvaloniaProperty.Register<BarMenuGallery, string?>(
			nameof(SelectedFilterCategory),
			defaultBindingMode: BindingMode.TwoWay);

	/// <summary>
	/// Identifies the <see cref="UseMenuItemAppearance"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> UseMenuItemAppearanceProperty =
		AvaloniaProperty.Register<BarMenuGallery, bool>(
			nameof(UseMenuItemAppearance),
			defaultValue: false);

	/// <summary>
	/// Identifies the <see cref="UseMenuItemIndent"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> UseMenuItemIndentProperty =
		AvaloniaProperty.Register<BarMenuGallery, bool>(
			nameof(UseMenuItemIndent),
			defaultValue: false);

	/// <summary>
	/// Initializes the <see cref="BarMenuGallery"/> type.
	/// </summary>
	static BarMenuGallery() {
		// Override default property values
		BarControlService.IsMenuControlProperty.OverrideDefaultValue<BarMenuGallery>(true);

		// Create type bindings
		ItemsSourceProperty.OverrideMetadata<BarMenuGallery>(
			new StyledPropertyMetadata<IEnumerable?>(
				coerce: (o, v) => ((BarMenuGallery)o).CoerceItemsSource(v)
			)
		);

		// Create class bindings
		AreSurroundingSeparatorsAllowedProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnAreSurroundingSeparatorsAllowedPropertyChanged());
		// Changing CanCategorize or CanFilter can change whether the source is wrapped and
		// filtered, so ItemsSource is coerced again.
		CanCategorizeProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnCanCategorizePropertyChanged());
		CanFilterProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnCanFilterPropertyChanged());
		CategoryHeaderTemplateProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnCategoryHeaderTemplatePropertyChanged());
		DefaultCategoryHeaderTemplateProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnDefaultCategoryHeaderTemplatePropertyChanged());
		ItemTemplateSelectorProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnItemTemplateSelectorPropertyChanged());
		MaxColumnCountProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnMaxColumnCountPropertyChanged());
		MinColumnCountProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnMinColumnCountPropertyChanged());
		SelectedFilterCategoryProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnSelectedFilterCategoryPropertyChanged());
		UseMenuItemAppearanceProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnUseMenuItemAppearancePropertyChanged());
		UseMenuItemIndentProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnUseMenuItemIndentPropertyChanged());
		// Render draws the gallery panel's content using a transform from the panel to this
		// control, so a scroll offset change has to trigger a repaint here as well.
		ScrollViewer.ScrollChangedEvent.AddClassHandler<BarMenuGallery>((x, e) => x.InvalidateVisual());
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuGallery"/> class.
	/// </summary>
	public BarMenuGallery() {
		// Since this control is instantiated as an element, the items source should be coerced to
		// include the items in the Items collection
		CoerceValue(ItemsSourceProperty);
	}

	/// <summary>
	/// Applies the specified drag resize amount.
	/// </summary>
	/// <param name="horizontalDelta">The horizontal drag amount.</param>
	/// <param name="verticalDelta">The vertical drag amount.</param>
	void IDragResizableControl.ApplyDragResizeDelta(double horizontalDelta, double verticalDelta) {
		// A missing resizable template part makes dragging do nothing.
		var resizablePanel = ResizablePanel;
		if (resizablePanel == null)
			return;

		// Growth starts from the last requested size if there is one, and otherwise from the
		// laid-out bounds. For example, bounds of 200x100 with deltas +30 and -120 give 230x0,
		// because each side is clamped at zero.
		Size? size = null;
		if (resizablePanel.RequestedSize.HasValue)
			size = new Size(
				Math.Max(0, resizablePanel.RequestedSize.Value.Width + horizontalDelta),
				Math.Max(0, resizablePanel.RequestedSize.Value.Height + verticalDelta));
		else if ((resizablePanel.Bounds.Width > 0) && (resizablePanel.Bounds.Height > 0))
			size = new Size(
				Math.Max(0, resizablePanel.Bounds.Width + horizontalDelta),
				Math.Max(0, resizablePanel.Bounds.Height + verticalDelta));

		// No size is available before the first layout pass with positive bounds, so the drag is
		// ignored until then.
		if (size == null)
			return;

		resizablePanel.RequestedSize = size.Value;

		// Measure is invalidated up to the enclosing flyout presenter so that the popup itself
		// resizes to the new requested size.
		resizablePanel.InvalidateMeasureForVisualAncestorPath<BarMenuFlyoutPresenter>(true);
	}

	/// <summary>
	/// Coerces the category header template.
	/// </summary>
	/// <param name="value">The current property value.</param>
	/// <returns>The coerced value.</returns>
	private IDataTemplate? CoerceCategoryHeaderTemplate(IDataTemplate? value)
		=> value ?? DefaultCategoryHeaderTemplate;

	/// <summary>
	/// Coerces the <see cref="ItemsControl.ItemsSource"/> property.
	/// </summary>
	/// <param name="value">The value of the <see cref="ItemsControl.ItemsSource"/> property.</param>
	/// <returns>The value of the <see cref="ItemsControl.ItemsSource"/> property.</returns>
	private IEnumerable? CoerceItemsSource(IEnumerable? value) {
		// Update private member
		this.itemsSource = value;

		// IsCategorizing reads this.itemsSource, so the field must be assigned before this check,
		// or the test would see the previous source.
		if (this.IsCategorizing) {
			// Check if view is already a collection view
			if (value is ICollectionView collectionView) {
				// The filter is reassigned on every coercion; when CanFilter is false it is
				// cleared, so turning filtering off also drops a predicate applied earlier.
				collectionView.Filter = this.CanFilter ? this.IncludeItem : null;

				// Set the source as a union so that categories and items can be mixed together
				value = new GroupItemUnionEnumerable(collectionView);
			}
		}

		// This runs after itemsSource is updated because AreFiltersVisible reads that field.
		this.UpdateFilterButtonVisibility();

		return value;
	}

	/// <summary>
	/// Creates the filter button menu item based on the specified category.
	/// </summary>
	/// <param name="category">The filter category.</param>
	/// <returns>The <see cref="BarMenuItem"/>.</returns>
	private BarMenuItem CreateFilterButtonMenuItem(string? category) {
		// A null category is the "all" entry. It is labelled with the localized all-filter text
		// and checked only while SelectedFilterCategory is null; other entries are checked by
		// exact string equality.
		var headerText = category
			?? Properties.Bars.SR.GetString(SRName.UIRibbonMenuItemAllFilterText);
		var menuItem = MenuHelper.CreateBarMenuItem(
			null,
			headerText,
			this.SelectFilterCategoryCommand,
			category,
			category?.Equals(this.SelectedFilterCategory) ?? (this.SelectedFilterCategory == null)
		);
		// The menu does not close on its own; OnSelectFilterCategory closes the filter button
		// explicitly after the category is set.
		menuItem.StaysOpenOnClick = true;

		return menuItem;
	}

	/// <summary>
	/// Gets or sets the <see cref="BarMenuGalleryFilterButton"/> template part.
	/// </summary>
	internal BarMenuGalleryFilterButton? FilterButton {
		get => this.filterButton;
		set {
			// The old part is unhooked before the new one is hooked, so applying the template
			// again leaves no handlers on a discarded button.
			if (this.filterButton != value) {
				if (this.filterButton != null) {
					this.filterButton.Closed -= this.OnFilterButtonClosedHandler;
					this.filterButton.Opening -= this.OnFilterButtonOpeningHandler;
				}

				this.filterButton = value;

				if (this.filterButton != null) {
					this.filterButton.Closed += this.OnFilterButtonClosedHandler;
					this.filterButton.Opening += this.OnFilterButtonOpeningHandler;

					// Initialize values
					this.UpdateFilterButtonText();
				}
			}
		}
	}

	/// <summary>
	/// Gets the minimum width requested by the enclosing resizable popup content host.
	/// </summary>
	/// <returns>The minimum width, or zero if there is no enclosing host.</returns>
	private double GetEnclosingMenuMinWidth()
		=> this.FindAncestorOfType<ResizablePopupContentHost>()?.RequestedMinWidth ?? 0d;

	/// <summary>
	/// Gets the resolved minimum width of the gallery.
	/// </summary>
	internal double GetResolvedGalleryMinWidth() {
		// Takes the larger of the two widths, and either one counts as zero when absent. For
		// example, an enclosing minimum of 150 and a surrounding item maximum of 220 give 220.
		var enclosingMinWidth = this.GetEnclosingMenuMinWidth();
		var surroundingMenuItemMaxWidth = this.SurroundingMenuItemMaxWidth ?? 0;
		var maxWidth = Math.Max(enclosingMinWidth, surroundingMenuItemMaxWidth);

		return maxWidth;
	}

	/// <summary>
	/// Invalidates layout on the gallery panels.
	/// </summary>
	internal void InvalidateItemsHostPanelLayouts() {
		// Each items panel is invalidated up through the gallery so that the column layout is
		// measured again.
		var panels = this.GetVisualDescendants().OfType<BarMenuGalleryPanel>();
		if (panels != null) {
			foreach (var panel in panels)
				panel.InvalidateMeasureForVisualAncestorPath<BarMenuGallery>(true);
		}

		// Invalidate the parent menu panel
		if (this.GetVisualParent() is BarMenuPanel menuPanel)
			menuPanel.InvalidateMeasure();
	}

	/// <summary>
	/// Gets a value indicating whether the control is categorizing items.
	/// </summary>
	internal bool IsCategorizing => (this.CanCategorize && (this.itemsSource is ICollectionView collectionView) && collectionView.HasGroups);

	/// <summary>
	/// Gets a value indicating whether <see cref="CanFilter"/> is <see langword="true"/>,
	/// <see cref="IsCategorizing"/> is <see langword="true"/>, and the source has filter criteria.
	/// </summary>
	private bool AreFiltersVisible {
		get {
			// The filter button is visible only when all three conditions hold: CanFilter is set,
			// the gallery is categorizing, and the source is a collection view that reports a
			// filter.
			var galleryCollectionView = this.CanFilter
				? ((this.IsCategorizing && (this.itemsSource is ICollectionView collectionView))
					? collectionView
					: null
				)
				: null;
			return (galleryCollectionView != null) && galleryCollectionView.HasFilter;
		}
	}

	/// <summary>
	/// Gets the gallery panel that hosts the items.
	/// </summary>
	private BarMenuGalleryPanel? GalleryPanel
		=> this.ItemsPanelRoot as BarMenuGalleryPanel;

	/// <summary>
	/// Gets or sets the <see cref="BarMenuGalleryResizablePanel"/> template part.
	/// </summary>
	private BarMenuGalleryResizablePanel? ResizablePanel { get; set; }

	/// <summary>
	/// Gets whether the user has resized the gallery (its resizable panel has a requested size).
	/// </summary>
	internal bool HasRequestedSize => this.ResizablePanel?.RequestedSize.HasValue == true;

	/// <summary>
	/// Gets or sets the maximum width of the surrounding menu items.
	/// </summary>
	internal double? SurroundingMenuItemMaxWidth { get; set; }

	/// <summary>
	/// Determines whether the specified item passes the selected filter category.
	/// </summary>
	/// <param name="item">The item to examine.</param>
	/// <returns><see langword="true"/> if the item should be included; otherwise, <see langword="false"/>.</returns>
	private bool IncludeItem(object item) {
		// A null or empty selection means "all", so every item passes.
		var category = this.SelectedFilterCategory;
		if (String.IsNullOrEmpty(category))
			return true;

		var collectionView = this.itemsSource as ICollectionView;
		// Without groups there are no category names to match, so nothing is filtered out.
		if ((collectionView == null) || !collectionView.HasGroups)
			return true;

		// Group names are matched case-insensitively here, while the checked state of the menu
		// entries uses exact equality.
		return String.Compare(collectionView.ResolveGroupName(item), category, StringComparison.OrdinalIgnoreCase) == 0;
	}

	/// <summary>
	/// Invoked when the <see cref="AreSurroundingSeparatorsAllowed"/> property value has changed.
	/// </summary>
	private void OnAreSurroundingSeparatorsAllowedPropertyChanged() {
		// Separator handling changes the surrounding menu layout, so measure is invalidated up to
		// the BarMenuPanel, and the setting also feeds the :no-padding pseudo-class.
		this.InvalidateMeasureForVisualAncestorPath<BarMenuPanel>(true);
		this.UpdatePseudoClasses();
	}

	/// <summary>
	/// Invoked when the <see cref="CanCategorize"/> property value has changed.
	/// </summary>
	private void OnCanCategorizePropertyChanged() {
		// Same re-coercion as for CanCategorize; the filter predicate is attached or removed
		// during coercion.
		this.CoerceValue(ItemsSourceProperty);
		this.UpdateFilterButtonVisibility();
	}

	/// <summary>
	/// Invoked when the <see cref="CanFilter"/> property value has changed.
	/// </summary>
	private void OnCanFilterPropertyChanged() {
		this.CoerceValue(ItemsSourceProperty);
		this.UpdateFilterButtonVisibility();
	}

	/// <summary>
	/// Invoked when the filter button is closed.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">The event arguments.</param>
	private void OnFilterButtonClosedHandler(object? sender, RoutedEventArgs e) {
		// The Closed event can arrive after the template part has been replaced, so the handler
		// uses only the current part.
		if (this.filterButton == null)
			return;

		// Clear items when closed to force them to retranslate when reopened
		this.filterButton.Items.Clear();
	}

	/// <summary>
	/// Invoked when the filter button is opening.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">The event arguments.</param>
	private void OnFilterButtonOpeningHandler(object? sender, CancelRoutedEventArgs e) {
		if (this.filterButton == null)
			return;

		// Without groups, no list is built, so the items cleared on close stay empty.
		var collectionView = this.itemsSource as ICollectionView;
		if (!(collectionView?.HasGroups ?? false))
			return;

		// Null and empty group names are left out, so items without a category get no entry of
		// their own.
		var categories = collectionView.GetGroupNames(true)
			.Where(x => !String.IsNullOrEmpty(x));
		// The "all" entry always comes first, followed by the other categories sorted by name with
		// the default string comparer.
		if ((categories != null) && categories.Any()) {
			// Reset items
			this.filterButton.Items.Clear();

			// Add the special "all" item
			this.filterButton.Items.Add(this.CreateFilterButtonMenuItem(null));

			// Add the rest of the options
			foreach (var categoryItem in categories.OrderBy(x => x))
				this.filterButton.Items.Add(this.CreateFilterButtonMenuItem(categoryItem));
		}
	}

	/// <summary>
	/// Invoked when the <see cref="CategoryHeaderTemplate"/> property value has changed.
	/// </summary>
	private void OnCategoryHeaderTemplatePropertyChanged()
		=> this.CoerceValue(CategoryHeaderTemplateProperty);

	/// <summary>
	/// Invoked when the <see cref="DefaultCategoryHeaderTemplate"/> property value has changed.
	/// </summary>
	private void OnDefaultCategoryHeaderTemplatePropertyChanged()
		=> this.CoerceValue(CategoryHeaderTemplateProperty);

	/// <summary>
	/// Invoked when the <see cref="ItemTemplateSelector"/> property value has changed.
	/// </summary>
	private void OnItemTemplateSelectorPropertyChanged()
		=> this.UpdateItemContainerTemplates();

	/// <summary>
	/// Invoked when the <see cref="MaxColumnCount"/> property value has changed.
	/// </summary>
	private void OnMaxColumnCountPropertyChanged() {
		// MaxColumnCount equal to 1 is one of the :no-padding conditions, so the pseudo-classes
		// are refreshed as well.
		this.InvalidateItemsHostPanelLayouts();
		this.UpdatePseudoClasses();
	}

	/// <summary>
	/// Invoked when the <see cref="MinColumnCount"/> property value has changed.
	/// </summary>
	private void OnMinColumnCountPropertyChanged()
		=> this.InvalidateItemsHostPanelLayouts();

	/// <summary>
	/// Invoked when the <see cref="SelectedFilterCategory"/> property value has changed.
	/// </summary>
	private void OnSelectedFilterCategoryPropertyChanged() {
		// The label is updated first; the filter refresh afterwards reads the same
		// SelectedFilterCategory value.
		this.UpdateFilterButtonText();
		this.UpdateFilterCategory();
	}

	/// <summary>
	/// Invoked when the <see cref="UseMenuItemAppearance"/> property value has changed.
	/// </summary>
	private void OnUseMenuItemAppearancePropertyChanged() {
		// Transfer the value to descendant gallery items
		BarsHelper.TransferPropertyValueToItemsControlChildren<BarGalleryItem>(
			this,
			BarGalleryItem.UseMenuItemAppearanceProperty,
			this.OnGetUseMenuItemAppearance
		);
		this.UpdatePseudoClasses();
	}

	/// <summary>
	/// Invoked when the <see cref="UseMenuItemIndent"/> property value has changed.
	/// </summary>
	private void OnUseMenuItemIndentPropertyChanged()
		=> this.InvalidateItemsHostPanelLayouts();

	/// <summary>
	/// Updates the text of the filter button control.
	/// </summary>
	private void UpdateFilterButtonText() {
		if (this.filterButton != null) {
			var filterButtonText = this.SelectedFilterCategory;
			if (String.IsNullOrEmpty(filterButtonText))
				filterButtonText = Properties.Bars.SR.GetString(SRName.UIRibbonMenuItemAllFilterText);

			// After the fallback above the text is never empty, so the label always names either a
			// category or "all".
			this.filterButton.Label = filterButtonText!;
		}
	}

	/// <summary>
	/// Refreshes the items source so that the selected filter category is applied.
	/// </summary>
	private void UpdateFilterCategory() {
		// IncludeItem reads SelectedFilterCategory whenever it is called, so refreshing the view
		// is enough to apply a new selection.
		if (!this.CanFilter)
			return;

		if ((this.itemsSource is ICollectionView collectionView) && collectionView.HasFilter) {
			collectionView.Refresh();
			// Coercion runs again after the refresh so that ItemsSource is rewrapped and the
			// filter button visibility is recomputed.
			this.CoerceValue(ItemsSourceProperty);
		}
	}

	/// <summary>
	/// Updates the value of the <see cref="IsFilterButtonVisible"/> property.
	/// </summary>
	private void UpdateFilterButtonVisibility()
		=> this.IsFilterButtonVisible = this.AreFiltersVisible;

	/// <summary>
	/// Updates the item templates of the existing item containers.
	/// </summary>
	private void UpdateItemContainerTemplates() {
		// Group header containers are left as they are; their header, items and theme were set in
		// PrepareContainerForItemOverride.
		for (var index = this.Items.Count - 1; index >= 0; index--) {
			var container = this.ContainerFromIndex(index);
			var item = this.Items[index];
			if ((container is GroupItem) && (item is CollectionViewGroup))
				continue;

			// Only containers without a locally set ContentTemplate receive a new template from
			// the selector.
			ApplyItemTemplate(this, container, item);
		}
	}

	/// <summary>
	/// Applies the item template chosen by the gallery's <see cref="ItemTemplateSelector"/> to the specified container.
	/// </summary>
	/// <param name="gallery">The owner gallery.</param>
	/// <param name="container">The item container.</param>
	/// <param name="item">The item.</param>
	private static void ApplyItemTemplate(BarMenuGallery? gallery, Control? container, object? item) {
		// When an item is its own container, it is a control that displays itself, so no template
		// applies.
		if (ReferenceEquals(container, item))
			return;

		// A ContentTemplate set on the container takes precedence over the gallery's selector.
		if ((container is not ContentControl contentControl) || contentControl.IsSet(ContentControl.ContentTemplateProperty))
			return;

		// A null gallery, a null selector, or a null result leaves the container's template
		// unchanged.
		var template = gallery?.ItemTemplateSelector?.SelectTemplate(item, container);
		if (template != null)
			contentControl.SetCurrentValue(ContentControl.ContentTemplateProperty, template);
	}

	/// <summary>
	/// Updates the pseudo-classes of the control.
	/// </summary>
	private void UpdatePseudoClasses() {
		// Padding is removed in three cases: separators are not allowed, the gallery is limited to
		// one column, or items take the menu item appearance.
		var hasNoPadding = !this.AreSurroundingSeparatorsAllowed || (this.MaxColumnCount == 1) || this.UseMenuItemAppearance;
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":no-padding", hasNoPadding);
	}

	/// <summary>
	/// Invalidates the gallery panels and resets the requested size of the resizable panel.
	/// </summary>
	private void ResetResizableLayout() {
		// On detach, the panels are invalidated and the requested size from dragging is reset,
		// both before the base detach runs.
		foreach (var panel in this.GetVisualDescendants().OfType<BarMenuGalleryPanel>())
			panel.InvalidateMeasure();

		this.ResizablePanel?.ResetRequestedSize();
	}

	/// <summary>
	/// When overridden in a derived class, is invoked whenever application
	/// code or internal processes (such as a rebuilding layout pass) call <see cref="M:Avalonia.Controls.Control.ApplyTemplate"/>.
	/// In its simplest form, this method is called when a control's template is expanded.
	/// </summary>
	/// <param name="e">The event data for the <see cref="E:Avalonia.TemplatedControl.TemplateApplied" /> event.</param>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		// The FilterButton setter moves the Opening and Closed handlers to the new part and sets
		// its initial label.
		this.FilterButton = e.NameScope.Find<BarMenuGalleryFilterButton>("PART_FilterButton");
		this.ResizablePanel = e.NameScope.Find<BarMenuGalleryResizablePanel>("PART_ResizablePanel");
	}

	/// <summary>
	/// Returns class-specific automation peer for the BarMenuGallery class.
	/// </summary>
	/// <returns>A class-specific <see cref="T:Avalonia.Automation.Peers.AutomationPeer" /> subclass to return.</returns>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new BarMenuGalleryAutomationPeer(this);

	/// <summary>
	/// Invoked when an <see cref="StyledElement"/> is removed from a visual tree.
	/// </summary>
	/// <param name="e">The event arguments.</param>
	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e) {
		this.ResetResizableLayout();

		base.OnDetachedFromVisualTree(e);
	}

	/// <summary>
	/// Prepares the specified element to display the specified item.
	/// </summary>
	/// <param name="container">The element that's used to display the specified item.</param>
	/// <param name="item">The item to display.</param>
	/// <param name="index">The index of the item in GroupItems.</param>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		// Make sure any existing item is set to use menu item appearance
		BarsHelper.TransferPropertyValueToControlChild<BarGalleryItem>(
			container,
			BarGalleryItem.UseMenuItemAppearanceProperty,
			this.UseMenuItemAppearance
		);

		// Prepare as normal
		base.PrepareContainerForItemOverride(container, item, index);

		// Check the group item
		if ((container is GroupItem groupItem) && (item is CollectionViewGroup group)) {
			// Prepare the group
			groupItem.Header = group.Name;
			// Each group container shows only its own group's items and takes the category
			// container theme.
			groupItem.ItemsSource = group.Items;
			groupItem.Theme = this.CategoryContainerTheme;

			// Group containers return early so the item template selector never replaces their
			// header presentation.
			return;
		}

		ApplyItemTemplate(this, container, item);
	}

	/// <summary>
	/// Renders the control to the specified drawing context.
	/// </summary>
	/// <param name="context">The drawing context.</param>
	/// <remarks>
	/// This override also renders the gallery panel content, transformed into the coordinates of this control.
	/// </remarks>
	public override void Render(DrawingContext context) {
		// The panel content is drawn after the base rendering, in this control's coordinates;
		// nothing extra is drawn unless the items panel is a BarMenuGalleryPanel that implements
		// IRenderingControl.
		base.Render(context);

		var panel = this.GalleryPanel;
		IRenderingControl? renderingControl = panel;
		if (renderingControl == null)
			return;

		// A non-null renderingControl means panel is non-null. The transform has no value when the
		// panel and this control share no common visual ancestor.
		var transform = panel!.TransformToVisual(this);
		if (!transform.HasValue)
			return;

		using (context.PushTransform(transform.Value))
			renderingControl.Render(context);
	}

	/// <summary>
	/// Gets a value indicating if surrounding separators are allowed.
	/// </summary>
	public bool AreSurroundingSeparatorsAllowed {
		get => this.GetValue(AreSurroundingSeparatorsAllowedProperty);
		set => this.SetValue(AreSurroundingSeparatorsAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating if the items can be categorized based on their defined groups.
	/// </summary>
	public bool CanCategorize {
		get => this.GetValue(CanCategorizeProperty);
		set => this.SetValue(CanCategorizeProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating if the items can be filtered by category.
	/// </summary>
	public bool CanFilter {
		get => this.GetValue(CanFilterProperty);
		set => this.SetValue(CanFilterProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="ControlTheme"/> to apply to <see cref="GroupItem"/> containers created automatically for each category.
	/// </summary>
	public ControlTheme? CategoryContainerTheme {
		get => this.GetValue(CategoryContainerThemeProperty);
		set => this.SetValue(CategoryContainerThemeProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="IDataTemplate"/> to use when displaying category headers.
	/// </summary>
	public IDataTemplate? CategoryHeaderTemplate {
		get => this.GetValue(CategoryHeaderTemplateProperty);
		set => this.SetValue(CategoryHeaderTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the default <see cref="IDataTemplate"/> to use when displaying category headers.
	/// </summary>
	public IDataTemplate? DefaultCategoryHeaderTemplate {
		get => this.GetValue(DefaultCategoryHeaderTemplateProperty);
		set => this.SetValue(DefaultCategoryHeaderTemplateProperty, value);
	}

	/// <summary>
	/// When overridden in a derived class, returns a <see cref="T:Avalonia.Controls.Control" /> that is used to display the given item.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <param name="index">The index.</param>
	/// <param name="recycleKey">The data template used to display the item.</param>
	/// <returns>The created container.</returns>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
		// Check for a group item
		if (item is CollectionViewGroup)
			return new BarMenuGalleryGroupItem();

		// Only CollectionViewGroup items get the gallery's group container; all other items use
		// the standard container.
		return base.CreateContainerForItemOverride(item, index, recycleKey);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the item containers can display category headers.
	/// </summary>
	public bool HasCategoryHeaders {
		get => this.GetValue(HasCategoryHeadersProperty);
		set => this.SetValue(HasCategoryHeadersProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether the filter button is visible.
	/// </summary>
	public bool IsFilterButtonVisible {
		get => this.isFilterButtonVisible;
		// SetAndRaise raises the property change only when the value actually differs.
		private set => this.SetAndRaise(IsFilterButtonVisibleProperty, ref this.isFilterButtonVisible, value);
	}

	/// <summary>
	/// Gets or sets data template selection logic.
	/// </summary>
	public IDataTemplateSelector? ItemTemplateSelector {
		get => this.GetValue(ItemTemplateSelectorProperty);
		set => this.SetValue(ItemTemplateSelectorProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum number of columns that will be shown.
	/// </summary>
	public int MaxColumnCount {
		get => this.GetValue(MaxColumnCountProperty);
		set => this.SetValue(MaxColumnCountProperty, value);
	}

	/// <summary>
	/// Gets or sets the minimum number of columns that will be shown.
	/// </summary>
	public int MinColumnCount {
		get => this.GetValue(MinColumnCountProperty);
		set => this.SetValue(MinColumnCountProperty, value);
	}

	/// <summary>
	/// Gets or sets the overall resize direction mode for the <see cref="BarMenuGallery"/>.
	/// </summary>
	public ControlResizeMode ResizeMode {
		get => this.GetValue(ResizeModeProperty);
		set => this.SetValue(ResizeModeProperty, value);
	}

	/// <summary>
	/// Gets or sets the selected filter category.
	/// </summary>
	public string? SelectedFilterCategory {
		get => this.GetValue(SelectedFilterCategoryProperty);
		set => this.SetValue(SelectedFilterCategoryProperty, value);
	}

	/// <summary>
	/// Gets a command that filters by the category based on its command parameter.
	/// </summary>
	public ICommand SelectFilterCategoryCommand
		=> this.selectFilterCategoryCommand ??= new DelegateCommand<string>(this.OnSelectFilterCategory);

	/// <summary>
	/// Gets or sets a value indicating whether items should use their <see cref="MenuItem"/> presenter appearance.
	/// </summary>
	public bool UseMenuItemAppearance {
		get => this.GetValue(UseMenuItemAppearanceProperty);
		set => this.SetValue(UseMenuItemAppearanceProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="MenuItem"/> indent is used.
	/// </summary>
	public bool UseMenuItemIndent {
		get => this.GetValue(UseMenuItemIndentProperty);
		set => this.SetValue(UseMenuItemIndentProperty, value);
	}

	/// <summary>
	/// Performs logic when the <see cref="UseMenuItemAppearance"/> property is transferred.
	/// </summary>
	private object OnGetUseMenuItemAppearance(BarGalleryItem item)
		=> this.UseMenuItemAppearance;

	/// <summary>
	/// Performs logic when the <see cref="SelectFilterCategoryCommand"/> command is invoked.
	/// </summary>
	/// <param name="parameter">The parameter for the command.</param>
	private void OnSelectFilterCategory(string parameter) {
		// Update value
		this.SetSelectedFilterCategory(parameter);

		// Close the filter button if it is open
		if (this.filterButton?.IsOpen ?? false)
			this.filterButton.Close();
	}

	/// <summary>
	/// Sets the <see cref="SelectedFilterCategory"/>, treating an empty category as no category.
	/// </summary>
	/// <param name="category">The category.</param>
	private void SetSelectedFilterCategory(string? category) {
		// An empty category is stored as null, so the "all" entry, which is checked while the
		// selection is null, matches it.
		if (category == String.Empty)
			category = null;

		this.SelectedFilterCategory = category;
	}

	/// <summary>
	/// Describes the internal group item container used for <see cref="BarMenuGallery"/>.
	/// </summary>
	internal class BarMenuGalleryGroupItem : GroupItem {
		/// <summary>
		/// When overridden in a derived class, returns a <see cref="Control" /> that is used to display the given item.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="index">The index.</param>
		/// <param name="recycleKey">The data template used to display the item.</param>
		/// <returns>The created container.</returns>
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
			// Get a custom container
			var gallery = this.FindAncestorOfType<BarMenuGallery>();
			// Outside a gallery there is no container selector to consult, so the default
			// GroupItem container is used.
			if (gallery == null)
				return base.CreateContainerForItemOverride(item, index, recycleKey);

			// A container from the gallery's item container selector is preferred; if none is set
			// or it yields nothing, a plain BarGalleryItem is created.
			var itemContainerTemplateSelector = BarControlService.GetItemContainerTemplateSelector(gallery);
			Control? container = (itemContainerTemplateSelector != null)
				? BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, gallery, item)
				: null;

			// Return the container
			if (container != null)
				return container;
			else
				return new BarGalleryItem();
		}

		/// <summary>
		/// Prepares the specified container based on the specified item.
		/// </summary>
		/// <param name="container">The container.</param>
		/// <param name="item">The item.</param>
		/// <param name="index">The index.</param>
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
			// Base preparation runs first; the template is applied afterwards only if the
			// container still has no ContentTemplate set.
			base.PrepareContainerForItemOverride(container, item, index);
			BarMenuGallery.ApplyItemTemplate(this.FindAncestorOfType<BarMenuGallery>(), container, item);
		}
	}

	/// <summary>
	/// Represents an enumerable collection of both group containers and items which is used as item source collection.
	/// </summary>
	internal class GroupItemUnionEnumerable : IEnumerable {
		private readonly ICollectionView collectionView;

		/// <summary>
		/// Initializes a new instance of the <see cref="GroupItemUnionEnumerable"/> class.
		/// </summary>
		/// <param name="collectionView">The <see cref="ICollectionView"/> to union with group containers.</param>
		public GroupItemUnionEnumerable(ICollectionView collectionView) {
			this.collectionView = collectionView;
		}

		/// <summary>
		/// Gets an IEnumerator instance.
		/// </summary>
		/// <returns>The enumerator.</returns>
		public IEnumerator GetEnumerator() {
			// Groups are read again on every enumeration, so a refresh is reflected. Each group is
			// followed directly by its items: groups A{1, 2} and B{3} yield A, 1, 2, B, 3.
			foreach (var group in this.collectionView.Groups) {
				yield return group!;
				foreach (var item in group.Items)
					yield return item!;
			}
		}
	}
}
