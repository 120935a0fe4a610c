using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
/// <summary>
/// Represents the base class for controls that host a <see cref="BarMenuGallery"/> on their menu.
/// </summary>
public abstract class BarMenuGalleryHostBase : BarGalleryBase
{
	/// <summary>
	/// Created only on the first read of MenuItemsSource. Until then it stays null, and
	/// CreateMenuItemsSource does nothing.
	/// </summary>
	private ObservableCollection<object>? menuItemsSource;

	// Property
	/// <summary>
	/// The defined <c>AboveMenuItems</c> property.
	/// </summary>
	public static readonly StyledProperty<IList?> AboveMenuItemsProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, IList?>(nameof(AboveMenuItems));

	/// <summary>
	/// The defined <c>AreSurroundingSeparatorsAllowedOnMenu</c> property.
	/// </summary>
	public static readonly StyledProperty<bool> AreSurroundingSeparatorsAllowedOnMenuProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(AreSurroundingSeparatorsAllowedOnMenu), true);
	
	/// <summary>
	/// The defined <c>BelowMenuItems</c> property.
	/// </summary>
	public static readonly StyledProperty<IList?> BelowMenuItemsProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, IList?>(nameof(BelowMenuItems));

	/// <summary>
	/// The defined <c>CanCategorizeOnMenu</c> property.
	/// </summary>
	public static readonly StyledProperty<bool> CanCategorizeOnMenuProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(CanCategorizeOnMenu), true);
	
	/// <summary>
	/// The defined <c>CanFilterOnMenu</c> property.
	/// </summary>
	public static readonly StyledProperty<bool> CanFilterOnMenuProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(CanFilterOnMenu));

	/// <summary>
	/// The defined <c>CategoryHeaderTemplate</c> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> CategoryHeaderTemplateProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, IDataTemplate?>(nameof(CategoryHeaderTemplate));

	/// <summary>
	/// The defined <c>HasCategoryHeadersOnMenu</c> property.
	/// </summary>
	public static readonly StyledProperty<bool> HasCategoryHeadersOnMenuProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(HasCategoryHeadersOnMenu), true);

	/// <summary>
	/// The defined <c>ItemTemplateSelector</c> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplateSelector?> ItemTemplateSelectorProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, IDataTemplateSelector?>(nameof(ItemTemplateSelector));

	/// <summary>
	/// The defined <c>MaxMenuColumnCount</c> property.
	/// </summary>
	public static readonly StyledProperty<int> MaxMenuColumnCountProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, int>(nameof(MaxMenuColumnCount), int.MaxValue, validate: QuaneniaSoftware.Extensions.Int32Extensions.IsPositive);

	/// <summary>
	/// The defined <c>MaxMenuGalleryHeight</c> property.
	/// </summary>
	public static readonly StyledProperty<double> MaxMenuGalleryHeightProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, double>(nameof(MaxMenuGalleryHeight), 1000, validate: QuaneniaSoftware.Extensions.DoubleExtensions.IsNonnegative);

	/// <summary>
	/// The defined <c>MenuResizeMode</c> property.
	/// </summary>
	public static readonly StyledProperty<ControlResizeMode> MenuResizeModeProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, ControlResizeMode>(nameof(MenuResizeMode));

	/// <summary>
	/// The defined <c>MinMenuColumnCount</c> property.
	/// </summary>
	public static readonly StyledProperty<int> MinMenuColumnCountProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, int>(nameof(MinMenuColumnCount), 1, validate: QuaneniaSoftware.Extensions.Int32Extensions.IsPositive);

	/// <summary>
	/// The defined <c>PopupOpeningCommand</c> property.
	/// </summary>
	public static readonly StyledProperty<System.Windows.Input.ICommand?> PopupOpeningCommandProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, System.Windows.Input.ICommand?>(nameof(PopupOpeningCommand));
	
	/// <summary>
	/// The defined <c>SelectedFilterCategory</c> property.
	/// </summary>
	public static readonly StyledProperty<string?> SelectedFilterCategoryProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, string?>(nameof(SelectedFilterCategory), defaultBindingMode: BindingMode.TwoWay);
	
	/// <summary>
	/// The defined <c>UseMenuItemAppearance</c> property.
	/// </summary>
	public static readonly StyledProperty<bool> UseMenuItemAppearanceProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(UseMenuItemAppearance));

	/// <summary>
	/// The defined <c>UseMenuItemIndent</c> property.
	/// </summary>
	public static readonly StyledProperty<bool> UseMenuItemIndentProperty = AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(UseMenuItemIndent));

	/// <summary>
	/// Initializes static members of the <see cref="BarMenuGalleryHostBase"/> class.
	/// </summary>
	static BarMenuGalleryHostBase()
	{
		// Class handlers run for every instance whenever either list is replaced. They move the
		// change subscription to the new list and rebuild the menu items.
		AboveMenuItemsProperty.Changed.AddClassHandler<BarMenuGalleryHostBase>((x, e) => x.OnMenuItemsChanged(e));
		BelowMenuItemsProperty.Changed.AddClassHandler<BarMenuGalleryHostBase>((x, e) => x.OnMenuItemsChanged(e));
	}
	
	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuGalleryHostBase"/> class.
	/// </summary>
	protected BarMenuGalleryHostBase()
	{
		// Each instance gets its own collections instead of a shared default value. These
		// assignments already raise the change handler, but the rebuild is a no-op because
		// menuItemsSource is still null.
		this.AboveMenuItems = new ObservableCollection<object>();
		this.BelowMenuItems = new ObservableCollection<object>();
	}
	
	/// <summary>
	/// Gets whether an item container is created for the data context, in which case the data context is the menu gallery itself.
	/// </summary>
	private bool IsMenuGalleryItself()
	{
		// The data context is treated as the gallery itself only when the container template
		// selector produces a container for it. Without a selector this is always false.
		var templateSelector = BarControlService.GetItemContainerTemplateSelector(this);
		return (templateSelector != null ? BarsHelper.CreateItemsControlContainer(templateSelector, this, this.DataContext) : null) != null;
	}
	
	/// <summary>
	/// Creates a new instance of the <see cref="BarMenuGallery"/> control, or returns the data context when it is the menu gallery itself.
	/// </summary>
	private object? CreateMenuGallery()
	{
		// The data context is returned as is, without any of the bindings below. If it is null, no
		// gallery entry is added to the menu.
		if (this.IsMenuGalleryItself())
			return this.DataContext;

		// Every rebuild creates a fresh gallery with fresh bindings. The previous one is dropped
		// when menuItemsSource is cleared.
		var control = new BarMenuGallery();

		// All bindings flow one way from host to gallery, except SelectedItem and
		// SelectedFilterCategory. Those are two-way so choices made on the menu reach the host.
		control.BindToProperty(ItemContainerThemeProperty, this, ItemContainerThemeProperty, BindingMode.OneWay);
		control.BindToProperty(ItemSpacingProperty, this, ItemSpacingProperty, BindingMode.OneWay);
		control.BindToProperty(BarMenuGallery.AreSurroundingSeparatorsAllowedProperty, this, AreSurroundingSeparatorsAllowedOnMenuProperty, BindingMode.OneWay);
		control.BindToProperty(BarMenuGallery.CategoryHeaderTemplateProperty, this, CategoryHeaderTemplateProperty, BindingMode.OneWay);
		control.BindToProperty(CommandProperty, this, CommandProperty, BindingMode.OneWay);
		control.BindToProperty(BarMenuGallery.UseMenuItemAppearanceProperty, this, UseMenuItemAppearanceProperty, BindingMode.OneWay);
		control.BindToProperty(BarMenuGallery.CanFilterProperty, this, CanFilterOnMenuProperty, BindingMode.OneWay);
		control.BindToProperty(ItemsPanelProperty, this, ItemsPanelProperty, BindingMode.OneWay);
		control.BindToProperty(StaysOpenOnClickProperty, this, StaysOpenOnClickProperty, BindingMode.OneWay);
		control.BindToProperty(ItemTemplateProperty, this, ItemTemplateProperty, BindingMode.OneWay);
		control.BindToProperty(SelectedItemProperty, this, SelectedItemProperty, BindingMode.TwoWay);
		control.BindToProperty(BarMenuGallery.SelectedFilterCategoryProperty, this, SelectedFilterCategoryProperty, BindingMode.TwoWay);
		control.BindToProperty(BarMenuGallery.HasCategoryHeadersProperty, this, HasCategoryHeadersOnMenuProperty, BindingMode.OneWay);
		control.BindToProperty(UseAccentedItemBorderProperty, this, UseAccentedItemBorderProperty, BindingMode.OneWay);
		control.BindToProperty(BarMenuGallery.MinColumnCountProperty, this, MinMenuColumnCountProperty, BindingMode.OneWay);
		control.BindToProperty(BarMenuGallery.CanCategorizeProperty, this, CanCategorizeOnMenuProperty, BindingMode.OneWay);
		control.BindToProperty(BarMenuGallery.ResizeModeProperty, this, MenuResizeModeProperty, BindingMode.OneWay);
		control.BindToProperty(InitialPreviewDelayProperty, this, InitialPreviewDelayProperty, BindingMode.OneWay);
		control.BindToProperty(ItemsSourceProperty, this, ItemsSourceProperty, BindingMode.OneWay);
		control.BindToProperty(BarMenuGallery.MaxColumnCountProperty, this, MaxMenuColumnCountProperty, BindingMode.OneWay);
		// Menu-prefixed host properties map onto the gallery's plain ones. For example,
		// MaxMenuGalleryHeight drives the gallery's MaxHeight.
		control.BindToProperty(Layoutable.MaxHeightProperty, this, MaxMenuGalleryHeightProperty, BindingMode.OneWay);
		control.BindToProperty(IsSelectionSupportedProperty, this, IsSelectionSupportedProperty, BindingMode.OneWay);
		control.BindToProperty(BarMenuGallery.UseMenuItemIndentProperty, this, UseMenuItemIndentProperty, BindingMode.OneWay);
		control.BindToProperty(BarMenuGallery.ItemTemplateSelectorProperty, this, ItemTemplateSelectorProperty, BindingMode.OneWay);
		control.BindToProperty(BetweenPreviewDelayProperty, this, BetweenPreviewDelayProperty, BindingMode.OneWay);

		return control;
	}
	
	/// <summary>
	/// Occurs when the menu items have changed.
	/// </summary>
	private void OnMenuItemsChanged(AvaloniaPropertyChangedEventArgs e)
	{
		// Detaches from the replaced list so that later edits to it no longer trigger rebuilds of
		// this host.
		static void OnMenuItemsChangedOfType(BarMenuGalleryHostBase instance, IList? items)
		{
			if (items is INotifyCollectionChanged notifyCollectionChanged)
				notifyCollectionChanged.CollectionChanged -= instance.MenuItems_CollectionChanged;
		}
		
		var (oldValue, newValue) = e.GetOldAndNewValue<IList?>();
		OnMenuItemsChangedOfType(this, oldValue);
		// Lists without INotifyCollectionChanged are read only during a rebuild. Later edits to
		// them are not noticed until something else triggers one.
		if (newValue is INotifyCollectionChanged notifyCollectionChanged)
			notifyCollectionChanged.CollectionChanged += MenuItems_CollectionChanged;
		
		this.CreateMenuItemsSource();
	}
	
	/// <summary>
	/// Occurs when the menu's items have changed.
	/// </summary>
	private void MenuItems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		// Any change, whatever its kind, rebuilds the whole list, including a new gallery
		// instance.
		this.CreateMenuItemsSource();
	}
	
	/// <summary>
	/// Creates the <see cref="MenuItemsSource"/>.
	/// </summary>
	private void CreateMenuItemsSource()
	{
		// Does nothing until MenuItemsSource has been read once.
		if (this.menuItemsSource != null)
		{
			// The same collection instance is cleared and refilled, so anything holding the
			// reference sees a reset followed by adds rather than a new object.
			this.menuItemsSource.Clear();

			// Add the above items
			if (this.AboveMenuItems != null)
			{
				foreach (var item in this.AboveMenuItems)
				{
					// Null entries in the above and below lists are skipped.
					if (item != null)
						this.menuItemsSource.Add(item);
				}
			}

			// The resulting order is always above items, then the gallery, then below items.
			var menuGallery = this.CreateMenuGallery();
			if (menuGallery != null)
				this.menuItemsSource.Add(menuGallery);

			// Add the below items
			if (this.BelowMenuItems != null)
			{
				foreach (var item in this.BelowMenuItems)
				{
					if (item != null)
						this.menuItemsSource.Add(item);
				}
			}
		}
	}
	
	/// <summary>
	/// Occurs when a container is prepared to display a specified item.
	/// </summary>
	/// <param name="container">The container element used to display the specified item.</param>
	/// <param name="item">The item to display.</param>
	/// <param name="index">The index of the item to display.</param>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
	{
		base.PrepareContainerForItemOverride(container, item, index);
		
		// Applies only when the container wraps the item rather than being the item, is a
		// ContentControl, and has no ContentTemplate value set yet.
		if (container != item && container is ContentControl contentControl && !contentControl.IsSet(ContentControl.ContentTemplateProperty))
		{
			// When the selector is missing or returns null, the template is left untouched.
			// SetCurrentValue does not replace the value's priority.
			var dataTemplate = this.ItemTemplateSelector?.SelectTemplate(item, container);
			if (dataTemplate != null)
				contentControl.SetCurrentValue(ContentControl.ContentTemplateProperty, dataTemplate);
		}
	}
	
	/// <summary>
	/// Gets the menu items source.
	/// </summary>
	internal System.Collections.IEnumerable MenuItemsSource
	{
		get
		{
			if (this.menuItemsSource == null)
			{
				this.menuItemsSource = new ObservableCollection<object>();
				this.CreateMenuItemsSource();
			}
			return this.menuItemsSource;
		}
	}

	/// <summary>
	/// Gets or sets a collection items that are placed above the <see cref="BarMenuGallery"/> on the menu.
	/// </summary>
	public IList? AboveMenuItems
	{
		get { return this.GetValue(AboveMenuItemsProperty); }
		set { this.SetValue(AboveMenuItemsProperty, value); }
	}
	
	/// <summary>
	/// Gets or sets whether surrounding separators are allowed on the above and below <see cref="BarMenuGallery"/> menu items.
	/// </summary>
	public bool AreSurroundingSeparatorsAllowedOnMenu
	{
		get { return this.GetValue(AreSurroundingSeparatorsAllowedOnMenuProperty); }
		set { this.SetValue(AreSurroundingSeparatorsAllowedOnMenuProperty, value); }
	}
	
	/// <summary>
	/// Gets or sets a collection items that are placed below the <see cref="BarMenuGallery"/> on the menu.
	/// </summary>
	public IList? BelowMenuItems
	{
		get { return this.GetValue(BelowMenuItemsProperty); }
		set { this.SetValue(BelowMenuItemsProperty, value); }
	}
	
	/// <summary>
	/// Gets or sets whether any of the <see cref="BarMenuGallery"/> items can be categorized on its menu.
	/// </summary>
	public bool CanCategorizeOnMenu
	{
		get { return this.GetValue(CanCategorizeOnMenuProperty); }
		set { this.SetValue(CanCategorizeOnMenuProperty, value); }
	}
	
	/// <summary>
	/// Gets or sets whether any of the <see cref="BarMenuGallery"/> items can be filtered on its menu.
	/// </summary>
	public bool CanFilterOnMenu
	{
		get { return this.GetValue(CanFilterOnMenuProperty); }
		set { this.SetValue(CanFilterOnMenuProperty, value); }
	}
	
	/// <summary>
	/// Gets or sets the template used to display the content of category headers.
	/// </summary>
	public IDataTemplate? CategoryHeaderTemplate
	{
		get { return this.GetValue(CategoryHeaderTemplateProperty); }
		set { this.SetValue(CategoryHeaderTemplateProperty, value); }
	}
	
	/// <summary>
	/// Gets or sets whether categories headers will display the in the <see cref="BarMenuGallery"/>'s menu items.
	/// </summary>
	public bool HasCategoryHeadersOnMenu
	{
		get { return this.GetValue(HasCategoryHeadersOnMenuProperty); }
		set { this.SetValue(HasCategoryHeadersOnMenuProperty, value); }
	}
	
	/// <summary>
	/// Gets or sets the data template selector used to choose the template that is applied to the items in the <see cref="BarMenuGallery"/>'s menu.
	/// </summary>
	public QuaneniaSoftware.UI.Avalonia.Controls.Templates.IDataTemplateSelector? ItemTemplateSelector
	{
		get { return this.GetValue(ItemTemplateSelectorProperty); }
		set { this.SetValue(ItemTemplateSelectorProperty, value); }
	}
	
	/// <summary>
	/// Gets or sets the maximum number of columns that will be displayed for the <see cref="BarMenuGallery"/>'s menu items.
	/// </summary>
	public int MaxMenuColumnCount
	{
		get { return this.GetValue(MaxMenuColumnCountProperty); }
		set { this.SetValue(MaxMenuColumnCountProperty, value); }
	}
	
	/// <summary>
	/// Gets or sets the maximum height of the <see cref="BarMenuGallery"/>'s menu.
	/// </summary>
	public double MaxMenuGalleryHeight
	{
		get { return this.GetValue(MaxMenuGalleryHeightProperty); }
		set { this.SetValue(MaxMenuGalleryHeightProperty, value); }
	}
	
	/// <summary>
	/// Gets or sets the resize thumb mode of the <see cref="BarMenuGallery"/>'s menu.
	/// </summary>
	public QuaneniaSoftware.UI.Avalonia.Controls.Bars.ControlResizeMode MenuResizeMode
	{
		get { return this.GetValue(MenuResizeModeProperty); }
		set { this.SetValue(MenuResizeModeProperty, value); }
	}
	
	/// <summary>
	/// Gets or sets the minimum number of columns that will be displayed for the <see cref="BarMenuGallery"/>'s menu items.
	/// </summary>
	public int MinMenuColumnCount
	{
		get { return this.GetValue(MinMenuColumnCountProperty); }
		set { this.SetValue(MinMenuColumnCountProperty, value); }
	}
	
	/// <summary>
	/// Gets or sets the command that is executed when the <see cref="BarMenuGallery"/>'s menu is opened.
	/// </summary>
	public System.Windows.Input.ICommand? PopupOpeningCommand
	{
		get { return this.GetValue(PopupOpeningCommandProperty); }
		set { this.SetValue(PopupOpeningCommandProperty, value); }
	}
	
	/// <summary>
	/// Gets or sets the category that is selected for any filter on the <see cref="BarMenuGallery"/>'s menu.
	/// </summary>
	public string? SelectedFilterCategory
	{
		get { return this.GetValue(SelectedFilterCategoryProperty); }
		set { this.SetValue(SelectedFilterCategoryProperty, value); }
	}
	
	/// <summary>
	/// Gets or sets whether <see cref="BarMenuGallery"/> items will use the appearance of a standard menu item in the menu.
	/// </summary>
	public bool UseMenuItemAppearance
	{
		get { return this.GetValue(UseMenuItemAppearanceProperty); }
		set { this.SetValue(UseMenuItemAppearanceProperty, value); }
	}
	
	/// <summary>
	/// Gets or sets whether <see cref="BarMenuGallery"/> items always use the leading space of a standard menu item in the menu.
	/// </summary>
	public bool UseMenuItemIndent
	{
		get { return this.GetValue(UseMenuItemIndentProperty); }
		set { this.SetValue(UseMenuItemIndentProperty, value); }
	}
}
}
