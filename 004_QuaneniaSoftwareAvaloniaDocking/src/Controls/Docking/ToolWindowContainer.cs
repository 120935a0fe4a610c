#nullable disable

using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Properties.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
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
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using Avalonia.Metadata;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents a <see cref="ToolWindow"/> container that supports side-by-side and stacked layouts.
/// </summary>
[TemplatePart("PART_TitleBar", typeof(Control))]
[PseudoClasses(":titlebar")]
[TemplatePart("PART_Icon", typeof(Control))]
[TemplatePart("PART_OptionsButton", typeof(Button))]
public class ToolWindowContainer : DockingWindowContainerBase, IDockTabStripTarget, DockGuide, IDockTarget, IOrientedElement
{
	// Private members
	private InputElement pointerMoveElement;
	private Control icon;
	/// <summary>
	/// True only while OnOptionsMenuOpening shows the docking menu, so the Opening that showing
	/// raises is let through instead of cancelled again.
	/// </summary>
	private bool isOptionsButtonShowing;
	private Button optionsButton;
	private MenuFlyout optionsMenu;
	private ToolWindow selectedToolWindow;
	private Control titleBar;
	/// <summary>
	/// The pointer, its start point in title bar coordinates and the press args are set together
	/// when a title bar press is watched and cleared by DetachPointerHandlers.
	/// </summary>
	private IPointer titlePointer;
	private Point? titlePointerStartPoint;
	private PointerPressedEventArgs titlePointerStartEventArgs;

	#region Constructors/Destructor

	/// <summary>
	/// Initializes static members of the <see cref="ToolWindowContainer"/> class.
	/// </summary>
	static ToolWindowContainer()
	{
		// All properties are assigned here rather than at their declarations; the class handlers
		// at the end of this constructor need them assigned first.
		CloseButtonContentTemplateProperty = AvaloniaProperty.Register<ToolWindowContainer, IDataTemplate>(nameof(CloseButtonContentTemplate));
		CloseKeyGestureProperty = AvaloniaProperty.Register<ToolWindowContainer, KeyGesture>(nameof(CloseKeyGesture), new KeyGesture(Key.Escape, KeyModifiers.Shift));
		EmbeddedButtonThemeProperty = AvaloniaProperty.Register<ToolWindowContainer, ControlTheme>(nameof(EmbeddedButtonTheme));
		HasCloseButtonProperty = AvaloniaProperty.Register<ToolWindowContainer, bool>(nameof(HasCloseButton), true);
		HasTitleBarGripperProperty = AvaloniaProperty.Register<ToolWindowContainer, bool>(nameof(HasTitleBarGripper));
		HasTitleBarIconProperty = AvaloniaProperty.Register<ToolWindowContainer, bool>(nameof(HasTitleBarIcon));
		HasToggleAutoHideButtonProperty = AvaloniaProperty.Register<ToolWindowContainer, bool>(nameof(HasToggleAutoHideButton), true);
		IsCloseButtonVisibleProperty = AvaloniaProperty.Register<ToolWindowContainer, bool>(nameof(IsCloseButtonVisible), true);
		IsMaximizeButtonVisibleProperty = AvaloniaProperty.Register<ToolWindowContainer, bool>(nameof(IsMaximizeButtonVisible));
		IsMinimizeButtonVisibleProperty = AvaloniaProperty.Register<ToolWindowContainer, bool>(nameof(IsMinimizeButtonVisible));
		IsOptionsButtonVisibleProperty = AvaloniaProperty.Register<ToolWindowContainer, bool>(nameof(IsOptionsButtonVisible), true);
		IsRestoreButtonVisibleProperty = AvaloniaProperty.Register<ToolWindowContainer, bool>(nameof(IsRestoreButtonVisible));
		IsToggleAutoHideButtonVisibleProperty = AvaloniaProperty.Register<ToolWindowContainer, bool>(nameof(IsToggleAutoHideButtonVisible), true);
		MaximizeButtonContentTemplateProperty = AvaloniaProperty.Register<ToolWindowContainer, IDataTemplate>(nameof(MaximizeButtonContentTemplate));
		MenuButtonContentTemplateProperty = AvaloniaProperty.Register<ToolWindowContainer, IDataTemplate>(nameof(MenuButtonContentTemplate));
		MinimizeButtonContentTemplateProperty = AvaloniaProperty.Register<ToolWindowContainer, IDataTemplate>(nameof(MinimizeButtonContentTemplate));
		OpenOptionsMenuKeyGestureProperty = AvaloniaProperty.Register<ToolWindowContainer, KeyGesture>(nameof(OpenOptionsMenuKeyGesture), new KeyGesture(Key.OemMinus, KeyModifiers.Alt));
		PinButtonContentTemplateProperty = AvaloniaProperty.Register<ToolWindowContainer, IDataTemplate>(nameof(PinButtonContentTemplate));
		RestoreButtonContentTemplateProperty = AvaloniaProperty.Register<ToolWindowContainer, IDataTemplate>(nameof(RestoreButtonContentTemplate));
		// A direct property backed by the field; it is set only through SetAndRaise, so listeners
		// are notified.
		SelectedToolWindowProperty = AvaloniaProperty.RegisterDirect<ToolWindowContainer, ToolWindow>(nameof(SelectedToolWindow), x => x.SelectedToolWindow);
		TitleBarMinHeightProperty = AvaloniaProperty.Register<ToolWindowContainer, double>(nameof(TitleBarMinHeight), 22);
		TitleBarContextContentAlignmentProperty = AvaloniaProperty.Register<ToolWindowContainer, ContextContentAlignment>(nameof(TitleBarContextContentAlignment), ContextContentAlignment.Far);
		// The title font defaults follow the TextBlock defaults as seen for this type.
		TitleFontFamilyProperty = AvaloniaProperty.Register<ToolWindowContainer, FontFamily>(nameof(TitleFontFamily), TextBlock.FontFamilyProperty.GetDefaultValue(typeof(ToolWindowContainer)));
		TitleFontSizeProperty = AvaloniaProperty.Register<ToolWindowContainer, double>(nameof(TitleFontSize), TextBlock.FontSizeProperty.GetDefaultValue(typeof(ToolWindowContainer)));
		TitleFontWeightProperty = AvaloniaProperty.Register<ToolWindowContainer, FontWeight>(nameof(TitleFontWeight), FontWeight.Regular);
		UnpinButtonContentTemplateProperty = AvaloniaProperty.Register<ToolWindowContainer, IDataTemplate>(nameof(UnpinButtonContentTemplate));

		// Override base control properties
		CornerRadiusProperty.OverrideMetadata<ToolWindowContainer>(new StyledPropertyMetadata<CornerRadius>(coerce: (obj, value) =>
		{
			// The single container of a floating tool host always gets square corners, whatever
			// radius is set.
			if (obj is ToolWindowContainer instance && 
			    instance.IsFloatingSingleTab() && 
			    !value.IsZero())
			    return new CornerRadius();

			return value;
		}));
		MarginProperty.OverrideMetadata<ToolWindowContainer>(new StyledPropertyMetadata<Thickness>(coerce: (obj, value) =>
		{
			// In that same floating state with more than one window the margin becomes 0,0,0,2
			// whatever is set; it is re-coerced when the windows or the button visibility change.
			if (obj is ToolWindowContainer instance && 
			    instance.IsFloatingSingleTab() && 
			    instance.Windows.Count > 1)
				return new Thickness(0, 0, 0, 2);

			return value;
		}));

		#region Class Handlers

		HasCloseButtonProperty.Changed.AddClassHandler<ToolWindowContainer>((x, _) => x.UpdateTitleBarButtonVisibility());
		HasToggleAutoHideButtonProperty.Changed.AddClassHandler<ToolWindowContainer>((x, _) => x.UpdateTitleBarButtonVisibility());
		// SelectedToolWindow is derived from the base SelectedWindow each time it changes.
		SelectedWindowProperty.Changed.AddClassHandler<ToolWindowContainer>((x, _) => x.UpdateSelectedToolWindow());
		ToolWindow.HasTitleBarResolvedProperty.Changed.AddClassHandler<ToolWindowContainer>((x, _) => x.UpdatePseudoClasses());

		#endregion // Class Handlers
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ToolWindowContainer"/> class.
	/// </summary>
	public ToolWindowContainer()
	{
		// The settings keep only a weak reference back to this container.
		this.TemplateSettings = new ToolWindowContainerTemplateSettings(this);
	}

	#endregion // Constructors/Destructor

	#region Properties

	/// <summary>
	/// Returns whether auto-hide operations apply to the entire container.
	/// </summary>
	private bool AutoHidePerContainer => DockSite?.AutoHidePerContainer ?? true;

	/// <summary>
	/// Returns the auto-hide side of the container within its dock host.
	/// </summary>
	/// <returns>The auto-hide side, if the container is auto-hidden.</returns>
	internal Dock? GetAutoHideSide() => DockHost?.GetAutoHideSide(this);

	/// <summary>
	/// Returns whether all windows in the container can be dragged.
	/// </summary>
	private bool CanDragAllWindows => Windows.All(x => x is null || x.CanDragTabResolved);

	/// <summary>
	/// Gets/sets the owned icon <see cref="Control"/>.
	/// </summary>
	private Control Icon
	{
		get => this.icon;
		set
		{
			// Handlers move from the old part to the new one, so a replaced template leaves no
			// handler behind.
			if (this.icon == value)
				return;

			if (this.icon is not null)
				this.icon.PointerPressed -= this.OnIconPointerPressed;

			this.icon = value;

			if (this.icon is not null)
				this.icon.PointerPressed += this.OnIconPointerPressed;
		}
	}

	/// <summary>
	/// Opens the docking menu of the selected tool window, if one is available.
	/// </summary>
	/// <returns>
	/// <c>true</c> if a docking menu was opened; otherwise <c>false</c>.
	/// </returns>
	[SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "e")]
	internal bool ShowContextMenu()
	{
		var dockSite = this.DockSite;
		// The docking menu event lets handlers replace or cancel the menu; only an uncancelled,
		// non-empty menu shows, placed at the pointer.
		if (dockSite is not null && this.SelectedToolWindow is { } selectedToolWindow)
		{
			var dockingMenuEventArgs = new DockingMenuEventArgs(DockingMenuKind.ToolWindowContainerTabContextMenu)
			{
				Menu = dockSite.CreateDockingMenu(selectedToolWindow),
				Window = selectedToolWindow,
			};
			dockSite.RaiseDockingMenu(dockingMenuEventArgs);

			if (!dockingMenuEventArgs.Cancel &&
			    dockingMenuEventArgs.Menu is { } menu && menu.Items.Any())
			{
				menu.Placement = PlacementMode.Pointer;
				menu.ShowAt(this);

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Gets/sets the <see cref="Button"/> used to represent the overflow button.
	/// </summary>
	private Button OptionsButton
	{
		get => this.optionsButton;
		set
		{
			this.optionsButton = value;

			// Setup the menu flyout
			if (this.optionsButton is not null)
			{
				// The placeholder flyout gives the button something to open; its Opening is where
				// the real docking menu is built.
				this.optionsButton.Flyout = MenuFactory.Current.CreateMenuFlyout(new MenuFactoryCreateMenuFlyoutOptions()
				{
					MenuItems = new SingleItemList<Control>(MenuFactory.Current.CreateMenuItem(new MenuFactoryCreateMenuItemOptions()
					{
						Name = "TEMPORARY", // Temporary menu item so the Options button will work with a flyout
					})),
				});
			}

			// A null button passes a null menu, which unhooks the previous one.
			this.OptionsMenu = this.optionsButton?.Flyout as MenuFlyout;
		}
	}

	/// <summary>
	/// Gets/sets the options menu flyout.
	/// </summary>
	private MenuFlyout OptionsMenu
	{
		get => this.optionsMenu;
		set
		{
			// The old menu is unhooked before the new one is hooked, so each menu carries at most
			// one handler from here.
			if (this.optionsMenu is not null)
				this.optionsMenu.Opening -= this.OnOptionsMenuOpening;

			this.optionsMenu = value;

			if (this.optionsMenu is not null)
				this.optionsMenu.Opening += this.OnOptionsMenuOpening;

			// Keep the options button flyout in sync
			var button = this.OptionsButton;
			// The button's flyout follows the menu, so a menu adopted in OnOptionsMenuOpening
			// opens from the button next time.
			if (button is not null && button.Flyout != this.optionsMenu)
				button.Flyout = this.optionsMenu;
		}
	}

	/// <summary>
	/// Gets/sets the owned title bar <see cref="Control"/>.
	/// </summary>
	private Control TitleBar
	{
		get => this.titleBar;
		set
		{
			if (this.titleBar == value)
				return;

			if (this.titleBar is not null)
				this.titleBar.DoubleTapped -= this.OnTitleBarDoubleTapped;

			this.titleBar = value;

			if (this.titleBar is not null)
				this.titleBar.DoubleTapped += this.OnTitleBarDoubleTapped;
		}
	}

	/// <summary>
	/// Gets the collection of docking windows in the container.
	/// </summary>
	[Content]
	public ObservableCollection<DockingWindow> Windows => this.WindowsCore;

	#endregion // Properties

	#region Dependency Properties

	/// <summary>
	/// Identifies the <see cref="CloseButtonContentTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate> CloseButtonContentTemplateProperty;

	/// <summary>
	/// Gets or sets the tool window container's active tool window close button content template.
	/// </summary>
	/// <value>
	/// The active tool window close button content template.
	/// The default value is <see langword="null"/>.
	/// </value>
	public IDataTemplate CloseButtonContentTemplate
	{
		get => this.GetValue(ToolWindowContainer.CloseButtonContentTemplateProperty);
		set => this.SetValue(ToolWindowContainer.CloseButtonContentTemplateProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="CloseKeyGesture"/> property.
	/// </summary>
	public static readonly StyledProperty<KeyGesture> CloseKeyGestureProperty;

	/// <summary>
	/// Gets or sets the active tool window's close key gesture.
	/// </summary>
	/// <value>
	/// The active tool window's close key gesture. The default value is <c>Shift+Escape</c>.
	/// </value>
	public KeyGesture CloseKeyGesture
	{
		get => this.GetValue(ToolWindowContainer.CloseKeyGestureProperty);
		set => this.SetValue(ToolWindowContainer.CloseKeyGestureProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="EmbeddedButtonTheme"/> property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme> EmbeddedButtonThemeProperty;

	/// <summary>
	/// Gets or sets a <see cref="ControlTheme"/> to apply to embedded buttons.
	/// </summary>
	/// <value>
	/// The theme to be applied to embedded buttons.
	/// The default value is <see langword="null"/>.
	/// </value>
	/// <remarks>
	/// Buttons include items such as the overflow button, close button, and pin unpin button.
	/// </remarks>
	public ControlTheme EmbeddedButtonTheme
	{
		get => this.GetValue(ToolWindowContainer.EmbeddedButtonThemeProperty);
		set => this.SetValue(ToolWindowContainer.EmbeddedButtonThemeProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="HasCloseButton"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> HasCloseButtonProperty;

	/// <summary>
	/// Gets or sets whether tool windows have close buttons.
	/// </summary>
	/// <value>
	/// <c>true</c> if tool windows have close buttons; otherwise <c>false</c>. The default value is <c>true</c>.
	/// </value>
	public bool HasCloseButton
	{
		get => this.GetValue(ToolWindowContainer.HasCloseButtonProperty);
		set => this.SetValue(ToolWindowContainer.HasCloseButtonProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="HasTitleBarGripper"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> HasTitleBarGripperProperty;

	/// <summary>
	/// Gets or sets whether the tool window container will show a title bar gripper as needed.
	/// </summary>
	/// <value>
	/// <c>true</c> if the tool window container will show a title bar gripper as needed; otherwise <c>false</c>.
	/// The default value is <c>false</c>.
	/// </value>
	public bool HasTitleBarGripper
	{
		get => this.GetValue(ToolWindowContainer.HasTitleBarGripperProperty);
		set => this.SetValue(ToolWindowContainer.HasTitleBarGripperProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="HasTitleBarIcon"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> HasTitleBarIconProperty;

	/// <summary>
	/// Gets or sets whether tool windows have title bar icons.
	/// </summary>
	/// <value>
	/// <c>true</c> if tool windows have title bar icons; otherwise <c>false</c>. The default value is <c>false</c>.
	/// </value>
	public bool HasTitleBarIcon
	{
		get => this.GetValue(ToolWindowContainer.HasTitleBarIconProperty);
		set => this.SetValue(ToolWindowContainer.HasTitleBarIconProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="HasToggleAutoHideButton"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> HasToggleAutoHideButtonProperty;

	/// <summary>
	/// Gets or sets whether tool windows have toggle auto-hide buttons (pin unpin buttons).
	/// </summary>
	/// <value>
	/// <c>true</c> if tool windows have toggle auto-hide buttons; otherwise <c>false</c>. 
	/// The default value is <c>true</c>.
	/// </value>
	public bool HasToggleAutoHideButton
	{
		get => this.GetValue(ToolWindowContainer.HasToggleAutoHideButtonProperty);
		set => this.SetValue(ToolWindowContainer.HasToggleAutoHideButtonProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="IsCloseButtonVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsCloseButtonVisibleProperty;

	/// <summary>
	/// Gets whether the close button, if available, is visible.
	/// </summary>
	/// <value>
	/// <c>true</c> if the close button, if available, is visible; otherwise <c>false</c>.
	/// </value>
	public bool IsCloseButtonVisible
	{
		get => this.GetValue(ToolWindowContainer.IsCloseButtonVisibleProperty);
		private set => this.SetValue(ToolWindowContainer.IsCloseButtonVisibleProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="IsMaximizeButtonVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMaximizeButtonVisibleProperty;

	/// <summary>
	/// Gets whether the maximize button, if available, is visible.
	/// </summary>
	/// <value>
	/// <c>true</c> if the maximize button, if available, is visible; otherwise <c>false</c>.
	/// </value>
	public bool IsMaximizeButtonVisible
	{
		get => this.GetValue(ToolWindowContainer.IsMaximizeButtonVisibleProperty);
		private set => this.SetValue(ToolWindowContainer.IsMaximizeButtonVisibleProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="IsMinimizeButtonVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMinimizeButtonVisibleProperty;

	/// <summary>
	/// Gets whether the minimize button, if available, is visible.
	/// </summary>
	/// <value>
	/// <c>true</c> if the minimize button, if available, is visible; otherwise <c>false</c>.
	/// </value>
	public bool IsMinimizeButtonVisible
	{
		get => this.GetValue(ToolWindowContainer.IsMinimizeButtonVisibleProperty);
		private set => this.SetValue(ToolWindowContainer.IsMinimizeButtonVisibleProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="IsOptionsButtonVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsOptionsButtonVisibleProperty;

	/// <summary>
	/// Gets whether the options button, if available, is visible.
	/// </summary>
	/// <value>
	/// <c>true</c> if the options button, if available, is visible; otherwise <c>false</c>.
	/// </value>
	public bool IsOptionsButtonVisible
	{
		get => this.GetValue(ToolWindowContainer.IsOptionsButtonVisibleProperty);
		private set => this.SetValue(ToolWindowContainer.IsOptionsButtonVisibleProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="IsRestoreButtonVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsRestoreButtonVisibleProperty;

	/// <summary>
	/// Gets whether the restore button, if available, is visible.
	/// </summary>
	/// <value>
	/// <c>true</c> if the restore button, if available, is visible; otherwise <c>false</c>.
	/// </value>
	public bool IsRestoreButtonVisible
	{
		get => this.GetValue(ToolWindowContainer.IsRestoreButtonVisibleProperty);
		private set => this.SetValue(ToolWindowContainer.IsRestoreButtonVisibleProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="IsToggleAutoHideButtonVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsToggleAutoHideButtonVisibleProperty;

	/// <summary>
	/// Gets whether the toggle auto-hide button, if available, is visible.
	/// </summary>
	/// <value>
	/// <c>true</c> if the toggle auto-hide button, if available, is visible; otherwise <c>false</c>.
	/// </value>
	public bool IsToggleAutoHideButtonVisible
	{
		get => this.GetValue(ToolWindowContainer.IsToggleAutoHideButtonVisibleProperty);
		private set => this.SetValue(ToolWindowContainer.IsToggleAutoHideButtonVisibleProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="MaximizeButtonContentTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate> MaximizeButtonContentTemplateProperty;

	/// <summary>
	/// Gets or sets the tool window container's active tool window maximize button content template.
	/// </summary>
	/// <value>
	/// The active tool window maximize button content template.
	/// The default value is <see langword="null"/>.
	/// </value>
	public IDataTemplate MaximizeButtonContentTemplate
	{
		get => this.GetValue(ToolWindowContainer.MaximizeButtonContentTemplateProperty);
		set => this.SetValue(ToolWindowContainer.MaximizeButtonContentTemplateProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="MenuButtonContentTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate> MenuButtonContentTemplateProperty;

	/// <summary>
	/// Gets or sets the tool window container's active tool window overflow menu button content template.
	/// </summary>
	/// <value>
	/// The active tool window overflow menu button content template.
	/// The default value is <see langword="null"/>.
	/// </value>
	public IDataTemplate MenuButtonContentTemplate
	{
		get => this.GetValue(ToolWindowContainer.MenuButtonContentTemplateProperty);
		set => this.SetValue(ToolWindowContainer.MenuButtonContentTemplateProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="MinimizeButtonContentTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate> MinimizeButtonContentTemplateProperty;

	/// <summary>
	/// Gets or sets the tool window container's active tool window minimize button content template.
	/// </summary>
	/// <value>
	/// The active tool window minimize button content template.
	/// The default value is <see langword="null"/>.
	/// </value>
	public IDataTemplate MinimizeButtonContentTemplate
	{
		get => this.GetValue(ToolWindowContainer.MinimizeButtonContentTemplateProperty);
		set => this.SetValue(ToolWindowContainer.MinimizeButtonContentTemplateProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="OpenOptionsMenuKeyGesture"/> property.
	/// </summary>
	public static readonly StyledProperty<KeyGesture> OpenOptionsMenuKeyGestureProperty;

	/// <summary>
	/// Gets or sets the tool window container's active tool window options menu key gesture.
	/// </summary>
	/// <value>
	/// The active tool window options menu key gesture.
	/// The default value is <c>Alt+-</c>.
	/// </value>
	public KeyGesture OpenOptionsMenuKeyGesture
	{
		get => this.GetValue(ToolWindowContainer.OpenOptionsMenuKeyGestureProperty);
		set => this.SetValue(ToolWindowContainer.OpenOptionsMenuKeyGestureProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="PinButtonContentTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate> PinButtonContentTemplateProperty;

	/// <summary>
	/// Gets or sets the tool window container's active tool window pin button content template.
	/// </summary>
	/// <value>
	/// The active tool window auto-hide button content template.
	/// The default value is <see langword="null"/>.
	/// </value>
	public IDataTemplate PinButtonContentTemplate
	{
		get => this.GetValue(ToolWindowContainer.PinButtonContentTemplateProperty);
		set => this.SetValue(ToolWindowContainer.PinButtonContentTemplateProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="RestoreButtonContentTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate> RestoreButtonContentTemplateProperty;

	/// <summary>
	/// Gets or sets the tool window container's active tool window restore button content template.
	/// </summary>
	/// <value>
	/// The active tool window restore button content template.
	/// The default value is <see langword="null"/>.
	/// </value>
	public IDataTemplate RestoreButtonContentTemplate
	{
		get => this.GetValue(ToolWindowContainer.RestoreButtonContentTemplateProperty);
		set => this.SetValue(ToolWindowContainer.RestoreButtonContentTemplateProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="SelectedToolWindow"/> property.
	/// </summary>
	public static readonly DirectProperty<ToolWindowContainer, ToolWindow> SelectedToolWindowProperty;

	/// <summary>
	/// Gets the selected <see cref="ToolWindow"/>.
	/// </summary>
	public ToolWindow SelectedToolWindow
	{
		get => this.selectedToolWindow;
		private set => SetAndRaise(ToolWindowContainer.SelectedToolWindowProperty, ref this.selectedToolWindow, value);
	}

	/// <summary>
	/// Returns the template settings.
	/// </summary>
	public ToolWindowContainerTemplateSettings TemplateSettings { get; }

	/// <summary>
	/// Identifies the <see cref="TitleBarMinHeight"/> property.
	/// </summary>
	public static readonly StyledProperty<double> TitleBarMinHeightProperty;

	/// <summary>
	/// Gets or sets the tool window container's title bar minimum height.
	/// </summary>
	/// <value>
	/// The tool window container's title bar minimum height. The default value is <c>22</c>.
	/// </value>
	public double TitleBarMinHeight
	{
		get => this.GetValue(ToolWindowContainer.TitleBarMinHeightProperty);
		set => this.SetValue(ToolWindowContainer.TitleBarMinHeightProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="TitleBarContextContentAlignment"/> property.
	/// </summary>
	public static readonly StyledProperty<ContextContentAlignment> TitleBarContextContentAlignmentProperty;

	/// <summary>
	/// Gets or sets how the tool window container's title bar tab-level context content is horizontally aligned.
	/// </summary>
	/// <value>The way that the tool window container's title bar tab-level context content is horizontally aligned.</value>
	public ContextContentAlignment TitleBarContextContentAlignment
	{
		get => this.GetValue(ToolWindowContainer.TitleBarContextContentAlignmentProperty);
		set => this.SetValue(ToolWindowContainer.TitleBarContextContentAlignmentProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="TitleFontFamily"/> property.
	/// </summary>
	public static readonly StyledProperty<FontFamily> TitleFontFamilyProperty;

	/// <summary>
	/// Gets or sets the title font family.
	/// </summary>
	/// <value>
	/// The title font family.
	/// The default value is the default <see cref="TextBlock"/> font family.
	/// </value>
	public FontFamily TitleFontFamily
	{
		get => this.GetValue(ToolWindowContainer.TitleFontFamilyProperty);
		set => this.SetValue(ToolWindowContainer.TitleFontFamilyProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="TitleFontSize"/> property.
	/// </summary>
	public static readonly StyledProperty<double> TitleFontSizeProperty;

	/// <summary>
	/// Gets or sets the title font size.
	/// </summary>
	/// <value>
	/// The title font size.
	/// The default value is the default <see cref="TextBlock"/> font size.
	/// </value>
	public double TitleFontSize
	{
		get => this.GetValue(ToolWindowContainer.TitleFontSizeProperty);
		set => this.SetValue(ToolWindowContainer.TitleFontSizeProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="TitleFontWeight"/> property.
	/// </summary>
	public static readonly StyledProperty<FontWeight> TitleFontWeightProperty;

	/// <summary>
	/// Gets or sets the title font weight.
	/// </summary>
	/// <value>
	/// The title font weight.
	/// The default value is <see cref="FontWeight.Regular"/>.
	/// </value>
	public FontWeight TitleFontWeight
	{
		get => this.GetValue(ToolWindowContainer.TitleFontWeightProperty);
		set => this.SetValue(ToolWindowContainer.TitleFontWeightProperty, value);
	}

	/// <summary>
	/// Identifies the <see cref="UnpinButtonContentTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate> UnpinButtonContentTemplateProperty;

	/// <summary>
	/// Gets or sets the tool window container's active tool window unpin button content template.
	/// </summary>
	/// <value>
	/// The active tool window unpin button content template.
	/// The default value is <see langword="null"/>.
	/// </value>
	public IDataTemplate UnpinButtonContentTemplate
	{
		get => this.GetValue(ToolWindowContainer.UnpinButtonContentTemplateProperty);
		set => this.SetValue(ToolWindowContainer.UnpinButtonContentTemplateProperty, value);
	}

	#endregion // Dependency Properties

	#region Commands

	#region AutoHideCommand

	private DelegateCommand<object> autoHideCommand;

	/// <summary>
	/// Gets the command that auto-hides the container, or triggers the <see cref="ToolWindow.AutoHideCommand"/> of the selected <see cref="ToolWindow"/>.
	/// </summary>
	public ICommand AutoHideCommand => autoHideCommand ??= new(this.OnAutoHideExecuted, this.CanAutoHideExecute);

	private void OnAutoHideExecuted(object args)
	{
		// In auto-hide state, or when auto-hide is per container, the whole container hides,
		// leaving out windows that cannot auto-hide. Otherwise the selected tool window's own
		// command runs, falling back to the container when it cannot execute.
		if (this.State == DockingWindowState.AutoHide || this.AutoHidePerContainer)
		{
			this.AutoHideWindows(null, false);
		}
		else
		{
			var command = this.SelectedToolWindow?.AutoHideCommand;
			if (command is not null && command.CanExecute(args))
				command.Execute(args);
			else
				this.AutoHideWindows(null, false);
		}
	}

	private bool CanAutoHideExecute(object args)
	{
		if (this.State != DockingWindowState.Docked)
			return false;

		// This relies on the declared order of DockHostLayoutKind: floating hosts whose kind is at
		// or below FloatingWindow cannot auto-hide, and reordering the enum changes which ones.
		if (this.DockHost is { } dockHost && dockHost.IsFloating() && dockHost.LayoutKind <= DockHostLayoutKind.FloatingWindow)
			return false;

		if (this.SelectedToolWindow is not { } selectedWindow)
			return false;

		return selectedWindow.CanAutoHideResolved;
	}

	#endregion // AutoHideCommand

	#region CloseCommand

	private DelegateCommand<object> closeCommand;

	/// <summary>
	/// Gets the command that closes the container's windows.
	/// </summary>
	public ICommand CloseCommand => closeCommand ??= new(this.OnCloseExecuted, this.CanCloseExecute);

	private void OnCloseExecuted(object args) => this.Close();

	/// <summary>
	/// Only the selected window is checked, even when closing per container closes every window.
	/// </summary>
	private bool CanCloseExecute(object args) => SelectedWindow?.CanCloseResolved ?? false;

	#endregion // CloseCommand

	#region DockCommand

	private DelegateCommand<object> dockCommand;

	/// <summary>
	/// Gets the command that docks the container, or triggers the <see cref="ToolWindow.DockCommand"/> of the selected <see cref="ToolWindow"/>.
	/// </summary>
	public ICommand DockCommand => dockCommand ??= new(this.OnDockExecute, this.CanDockExecute);

	private void OnDockExecute(object args)
	{
		// The selected window docks alone only when auto-hidden and auto-hide is not per
		// container; otherwise, or when its command cannot execute, every dockable window docks.
		if (this.State == DockingWindowState.AutoHide && !this.AutoHidePerContainer)
		{
			var command = this.SelectedToolWindow?.DockCommand;
			if (command is not null && command.CanExecute(args))
			{
				command.Execute(args);
				return;
			}
		}

		this.DockWindows(false);
	}

	private bool CanDockExecute(object args)
	{
		// Any non-docked container can dock if the selected window can; a docked one only when its
		// host floats as a tool or window host.
		if (this.SelectedToolWindow?.CanDockResolved != true)
			return false;

		if (this.State != DockingWindowState.Docked)
			return true;

		var dockHost = this.DockHost;
		if (dockHost?.IsFloating() != true)
			return false;

		switch (dockHost.LayoutKind)
		{
			case DockHostLayoutKind.FloatingTool:
			case DockHostLayoutKind.FloatingWindow:
				return true;
			default:
				return false;
		}
	}

	#endregion // DockCommand

	#region MaximizeCommand

	private DelegateCommand<object> maximizeCommand;

	/// <summary>
	/// Gets the command that maximizes the containing dock host.
	/// </summary>
	public ICommand MaximizeCommand => maximizeCommand ??= new(this.OnMaximizeExecute);

	private void OnMaximizeExecute(object args)
	{
		if (this.DockHost is { } dockHost)
			dockHost.SetWindowState(WindowState.Maximized);
	}

	#endregion // MaximizeCommand

	#region MinimizeCommand

	private DelegateCommand<object> minimizeCommand;

	/// <summary>
	/// Gets the command that minimizes the containing dock host.
	/// </summary>
	public ICommand MinimizeCommand => minimizeCommand ??= new(this.OnMinimizeExecute);

	private void OnMinimizeExecute(object args)
	{
		if (this.DockHost is { } dockHost)
			dockHost.SetWindowState(WindowState.Minimized);
	}

	#endregion // MinimizeCommand

	#region RestoreCommand

	private DelegateCommand<object> restoreCommand;

	/// <summary>
	/// Gets the command that restores the containing dock host.
	/// </summary>
	public ICommand RestoreCommand => restoreCommand ??= new(this.OnRestoreExecute);

	private void OnRestoreExecute(object args)
	{
		if (this.DockHost is { } dockHost)
			dockHost.SetWindowState(WindowState.Normal);
	}

	#endregion // RestoreCommand

	#region ToggleAutoHideCommand

	private DelegateCommand<object> toggleAutoHideCommand;

	/// <summary>
	/// Gets the command that toggles the auto-hide state of the container.
	/// </summary>
	public ICommand ToggleAutoHideCommand => toggleAutoHideCommand ??= new(this.OnToggleAutoHideExecuted, this.CanToggleAutoHideExecute);

	private void OnToggleAutoHideExecuted(object args) => this.GetToggleAutoHideCommand().Execute(args);

	private bool CanToggleAutoHideExecute(object args) => this.GetToggleAutoHideCommand().CanExecute(args);

	private ICommand GetToggleAutoHideCommand()
	{
		// The command is chosen from the state on each call, so CanExecute and Execute agree as
		// long as the state does not change between them.
		return this.State == DockingWindowState.AutoHide
			? this.DockCommand
			: this.AutoHideCommand;
	}

	#endregion // ToggleAutoHideCommand

	#endregion // Commands

	#region Methods

	#region Public

	/// <summary>
	/// Auto-hides the windows in the container.
	/// </summary>
	public void AutoHide()
	{
		// Unlike the command, the public method includes windows that cannot auto-hide.
		this.AutoHideWindows(null, true);
	}

	/// <summary>
	/// Auto-hides the windows in the container to the specified side.
	/// </summary>
	/// <param name="side">The side to auto-hide to.</param>
	public void AutoHide(Dock side)
	{
		this.AutoHideWindows(side, true);
	}

	/// <summary>
	/// Closes the windows in the container, or only the selected window when closing is not per container.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the close succeeded; otherwise <c>false</c>.
	/// </returns>
	public bool Close()
	{
		var dockSite = this.DockSite;
		if (dockSite is null)
			return false;

		var layoutManager = dockSite.GetLayoutManager();
		// Per container, every window closes in one call; otherwise only the selected one.
		if (dockSite.ClosePerContainer)
			return layoutManager.Close(this.Windows, CloseOptions.UserInitiated, false, true);

		return layoutManager.Close(this.SelectedWindow, CloseOptions.UserInitiated, false, true);
	}

	/// <summary>
	/// Docks the windows in the container.
	/// </summary>
	public void Dock()
	{
		this.DockWindows(true);
	}

	#endregion // Public

	#region Internal

	/// <summary>
	/// Returns the auto-hide size of the selected tool window.
	/// </summary>
	/// <returns>The auto-hide size.</returns>
	internal Size GetAutoHideContainerSize()
	{
		// With no selected tool window this is a zero size.
		return this.SelectedToolWindow?.ContainerAutoHideSize ?? default;
	}

	/// <summary>
	/// Sets the auto-hide size of the selected tool window.
	/// </summary>
	/// <param name="value">The auto-hide size.</param>
	internal void SetAutoHideContainerSize(Size value)
	{
		if (this.SelectedToolWindow is not null)
			this.SelectedToolWindow.ContainerAutoHideSize = value;
	}

	/// <inheritdoc />
	internal override void UpdatePseudoClasses()
	{
		base.UpdatePseudoClasses();

		PseudoClassHelper.Set(this.PseudoClasses, ":titlebar", this.SelectedToolWindow?.HasTitleBarResolved ?? false);
	}

	#endregion // Internal

	#region Private

	/// <summary>
	/// Auto-hides the tool windows in the container.
	/// </summary>
	/// <param name="side">The optional side to auto-hide to.</param>
	/// <param name="includeAll">Whether to include tool windows that cannot auto-hide.</param>
	private void AutoHideWindows(Dock? side, bool includeAll)
	{
		var dockSite = this.DockSite;
		if (dockSite is not null)
		{
			// Only tool windows auto-hide; the filter applies lazily when the layout manager
			// enumerates.
			IEnumerable<ToolWindow> toolWindows = this.Windows.OfType<ToolWindow>();
			if (!includeAll)
				toolWindows = toolWindows.Where(x => x.CanAutoHideResolved);

			dockSite.GetLayoutManager().AutoHideTools(toolWindows, side);
		}
	}

	/// <summary>
	/// Docks the windows in the container.
	/// </summary>
	/// <param name="includeAll">Whether to include windows that cannot dock.</param>
	private void DockWindows(bool includeAll)
	{
		var dockSite = this.DockSite;
		if (dockSite is not null)
		{
			IEnumerable<DockingWindow> windows = this.Windows;
			if (!includeAll)
				windows = windows.Where(x => x.CanDockResolved);

			dockSite.GetLayoutManager().PlaceWindows(windows, DockingWindowState.Docked, null);
		}
	}

	/// <summary>
	/// Begins dragging the container.
	/// </summary>
	/// <param name="offset">The offset the pointer moved.</param>
	/// <param name="e">The pointer event data that started the drag.</param>
	/// <param name="screenPoint">The optional screen point.</param>
	private void BeginDrag(Vector offset, PointerPressedEventArgs e, PixelPoint? screenPoint)
	{
		var dockHost = this.DockHost;
		// The only container of a floating host moves the whole host from where it is, hence the
		// zero offset, instead of being torn out.
		if (dockHost is not null && dockHost.IsFloating() && !dockHost.HasMultipleContainers())
		{
			dockHost.BeginDrag(Vector.Zero, e, screenPoint);
			return;
		}

		var dockSite = this.DockSite;
		// The container is dragged out only when every window allows tab dragging.
		if (dockSite is not null && this.CanDragAllWindows)
			dockSite.GetLayoutManager().BeginDragToolContainer(this, offset, e, screenPoint);
	}

	/// <summary>
	/// Returns whether the container is the single container of a floating tool window host.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the container is the single container of a floating tool window host; otherwise <c>false</c>.
	/// </returns>
	private bool IsFloatingSingleTab()
	{
		if (this.DockSite is null)
			return false;

		var dockHost = this.DockHost;
		if (dockHost is not null && dockHost.IsFloating())
			return dockHost.LayoutKind == DockHostLayoutKind.FloatingTool;

		return false;
	}

	/// <summary>
	/// Returns whether the selected window has focus.
	/// </summary>
	private bool IsSelectedWindowFocused()
	{
		var selectedWindow = this.SelectedWindow;
		return selectedWindow is not null && FocusHelper.Focus(selectedWindow);
	}

	/// <summary>
	/// Releases pointer capture and detaches event handlers.
	/// </summary>
	/// <param name="completing">A value indicating whether the pointer has been released explicitly or due to an exceptional condition.</param>
	private void DetachPointerHandlers(bool completing)
	{
		if (this.pointerMoveElement is not null)
		{
			this.pointerMoveElement.PointerCaptureLost -= this.OnPointerMoveElementCaptureLost;
			this.pointerMoveElement.PointerMoved -= this.OnPointerMoveElementMoved;
			this.pointerMoveElement.PointerReleased -= this.OnPointerMoveElementReleased;
		}

		this.pointerMoveElement = null;
		this.titlePointerStartEventArgs = null;
		// Capture is released only on an explicit release; on capture loss or when a drag starts,
		// the pointer and its capture are left as they are.
		if (this.titlePointerStartPoint is not null)
		{
			this.titlePointerStartPoint = null;

			// Release pointer capture if the pointer was released
			if (completing && this.titlePointer is not null)
			{
				this.titlePointer.Capture(null);
				this.titlePointer = null;
			}
		}
	}

	private void OnPointerMoveElementCaptureLost(object sender, PointerCaptureLostEventArgs e)
	{
		this.DetachPointerHandlers(false);
	}

	private void OnPointerMoveElementMoved(object sender, PointerEventArgs e)
	{
		// Moves without a pending title bar press are ignored.
		if (this.titlePointerStartPoint is null || this.titlePointerStartEventArgs is null)
			return;

		var delta = Vector.Zero;
		// The single container of a floating tool host drags on the first move with a zero offset;
		// otherwise the move must pass 10 pixels on one axis. Example: (8, -11) starts a drag,
		// (10, 10) does not.
		if (!this.IsFloatingSingleTab() && this.TitleBar is { } titleBar)
		{
			delta = e.GetPosition(titleBar) - this.titlePointerStartPoint.Value;

			// Check if the pointer has moved enough to initiate a drag
			if (Math.Abs(delta.X) <= 10 && Math.Abs(delta.Y) <= 10)
				return;

			// In right-to-left layout X is mirrored so the offset follows the layout direction.
			if (this.FlowDirection == FlowDirection.RightToLeft)
				delta = delta.WithX(-delta.X);
		}

		// The press args are copied before detaching clears them; the drag starts from the
		// original press.
		var startEventArgs = this.titlePointerStartEventArgs;
		this.DetachPointerHandlers(false);
		this.BeginDrag(delta, startEventArgs, null);
	}

	private void OnPointerMoveElementReleased(object sender, PointerReleasedEventArgs e)
		=> this.DetachPointerHandlers(true);

	private void OnIconPointerPressed(object sender, PointerPressedEventArgs e)
	{
		// Check if handled already
		if (e.Handled)
			return;

		// Check for LMB left pressed
		var currentPoint = e.GetCurrentPoint(sender as Visual);
		if (!currentPoint.Properties.IsLeftButtonPressed)
			return;
		
		// Ensure there was a double-click
		if (e.ClickCount != 2)
			return;

		// A double-click on the icon closes only the single container of a floating tool host, and
		// only when the selected window can close; handled reflects whether the close succeeded.
		if (this.DockHost is not { } dockHost || !dockHost.IsFloating() || dockHost.LayoutKind != DockHostLayoutKind.FloatingTool)
			return;

		if (this.SelectedWindow?.CanCloseResolved != true)
			return;

		e.Handled = this.Close();
	}

	private void OnTitleBarDoubleTapped(object sender, TappedEventArgs e)
	{
		// Check if handled already
		if (e.Handled)
			return;

		if (this.DockHost is { } dockHost)
		{
			switch (dockHost.LayoutKind)
			{
				case DockHostLayoutKind.FloatingTool:
				{
					if (dockHost.IsFloating() &&
					    dockHost.DockSite?.FloatingToolWindowContainerTitleBarDoubleClickMode is { } value)
					{
						// The default mode toggles between maximized and normal states
						if (value == default(FloatingWindowTitleBarDoubleClickMode))
							dockHost.SetWindowState(this.IsRestoreButtonVisible ? WindowState.Normal : WindowState.Maximized);
						else if (value == FloatingWindowTitleBarDoubleClickMode.Dock && this.DockCommand.CanExecute(null))
							this.DockCommand.Execute(null);
					}
					break;
				}
				case DockHostLayoutKind.FloatingWindow:
				case DockHostLayoutKind.FloatingDocument:
					this.ToggleWindowState();
					break;
			}
		}

		// The double tap is marked handled even when no branch acted.
		e.Handled = true;
	}

	private void BeginWatchingTitleMove(PointerPressedEventArgs e)
	{
		var titleBar = this.TitleBar;
		if (titleBar is null)
			return;

		// Track the initial pointer position when the left button is pressed
		this.titlePointerStartEventArgs = e;
		// The start point is relative to the title bar, as the later moves are measured against
		// it.
		this.titlePointerStartPoint = e.GetPosition(titleBar);
		this.titlePointer = e.Pointer;
		
		// Attach handlers for movement and release
		InputElement topLevel = TopLevel.GetTopLevel(this);
		// Handlers go on the top level so moves outside the container still arrive; without a top
		// level the container itself listens.
		this.pointerMoveElement = topLevel ?? this;
		this.pointerMoveElement.PointerCaptureLost += this.OnPointerMoveElementCaptureLost;
		this.pointerMoveElement.PointerMoved += this.OnPointerMoveElementMoved;
		this.pointerMoveElement.PointerReleased += this.OnPointerMoveElementReleased;

		// Capture the pointer to ensure we continue to receive pointer events even if the pointer moves outside the window
		this.titlePointer.Capture(this.pointerMoveElement);
	}
	
	/// <summary>
	/// Updates the <see cref="SelectedToolWindow"/> from the <see cref="DockingWindowContainerBase.SelectedWindow"/>.
	/// </summary>
	private void UpdateSelectedToolWindow()
	{
		this.SelectedToolWindow = this.SelectedWindow as ToolWindow;
		// The title bar pseudo-class depends on the selected tool window.
		this.UpdatePseudoClasses();
	}

	#endregion // Private

	#region Options Menu

	/// <summary>
	/// Occurs when the options menu is opening.
	/// </summary>
	/// <param name="sender">The object where the event handler is attached.</param>
	/// <param name="e">The event data.</param>
	private void OnOptionsMenuOpening(object sender, EventArgs e)
	{
		// The Opening raised by showing the adopted menu below passes through unchanged.
		if (this.isOptionsButtonShowing)
			return;

		// Every other opening is cancelled first, so with no dock site, no selection, a cancelled
		// event, an empty menu or no button nothing opens at all.
		if (e is CancelEventArgs ea)
			ea.Cancel = true;

		var dockSite = this.DockSite;
		if (dockSite is null || this.SelectedToolWindow is not { } selectedToolWindow)
			return;

		var dockingMenuEventArgs = new DockingMenuEventArgs(DockingMenuKind.ToolWindowContainerTabContextMenu)
		{
			Menu = dockSite.CreateDockingMenu(selectedToolWindow),
			Window = selectedToolWindow,
		};
		dockSite.RaiseDockingMenu(dockingMenuEventArgs);

		if (dockingMenuEventArgs.Cancel ||
		    dockingMenuEventArgs.Menu is not { } menu || !menu.Items.Any())
			return;

		var button = this.OptionsButton;
		if (button is null)
			return;

		// Adopting the menu moves the Opening hook and the button's flyout onto it; later openings
		// of it are cancelled and rebuilt the same way.
		this.OptionsMenu = menu;
		try
		{
			// The finally block resets the flag even if showing throws.
			this.isOptionsButtonShowing = true;
			menu.ShowAt(button);
		}
		finally
		{
			this.isOptionsButtonShowing = false;
		}
	}

	/// <summary>
	/// Shows the options menu.
	/// </summary>
	public void OpenOptionsMenu() => this.OpenOptionsMenu(null);

	/// <summary>
	/// Shows the options menu.
	/// </summary>
	/// <param name="placementTarget">An optional <see cref="Control"/> whose location is used to determine where to position the flyout.</param>
	public void OpenOptionsMenu(Control placementTarget)
	{
		var dockSite = this.DockSite;
		if (dockSite is not null && this.SelectedToolWindow is { } selectedToolWindow)
		{
			var dockingMenuEventArgs = new DockingMenuEventArgs(DockingMenuKind.ToolWindowContainerTabContextMenu)
			{
				Menu = dockSite.CreateDockingMenu(selectedToolWindow),
				Window = selectedToolWindow,
			};
			dockSite.RaiseDockingMenu(dockingMenuEventArgs);

			if (!dockingMenuEventArgs.Cancel &&
			    dockingMenuEventArgs.Menu is { } menu)
			{
				if (menu.Items.Any())
				{
					// The target falls back to the options button, then the title bar; with
					// neither, the menu opens at the pointer over the container.
					placementTarget ??= this.OptionsButton ?? this.TitleBar;
					menu.Placement = placementTarget is null ? PlacementMode.Pointer : PlacementMode.Bottom;
					menu.ShowAt(placementTarget ?? this);
				}
			}
		}
	}

	#endregion // Options Menu

	#region Overrides

	/// <inheritdoc />
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);
		this.Icon = e.NameScope.Find<Control>("PART_Icon");
		this.OptionsButton = e.NameScope.Find<Button>("PART_OptionsButton");
		this.TitleBar = e.NameScope.Find<Control>("PART_TitleBar");

		// Recomputes the buttons, which also re-coerces the corner radius and margin.
		this.UpdateTitleBarButtonVisibility();
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer()
	{
		return new ToolWindowContainerAutomationPeer(this);
	}

	/// <inheritdoc />
	protected override void OnDockSiteChanged(DockSite oldDockSite, DockSite newDockSite)
	{
		base.OnDockSiteChanged(oldDockSite, newDockSite);

		if (newDockSite is null)
		{
			// Detached from a site, the site-driven values are cleared so the defaults return.
			this.ClearValue(DockingWindowContainerBase.HasTabIconsProperty);
			this.ClearValue(HasTitleBarIconProperty);
			this.ClearValue(HasCloseButtonProperty);
			this.ClearValue(DockingWindowContainerBase.CanTabsCloseOnMiddleClickProperty);
			this.ClearValue(DockingWindowContainerBase.SingleTabLayoutBehaviorProperty);
			this.ClearValue(HasToggleAutoHideButtonProperty);
			this.ClearValue(DockingWindowContainerBase.TabItemContainerThemeProperty);
			this.ClearValue(DockingWindowContainerBase.TabOverflowBehaviorProperty);
			this.ClearValue(DockingWindowContainerBase.TabStripPlacementProperty);
			this.ClearValue(TitleBarContextContentAlignmentProperty);
		}
		else
		{
			// Each value follows the matching dock site property one way.
			this.BindToProperty(HasTabIconsProperty, newDockSite, DockSite.ToolWindowsHaveTabIconsProperty, BindingMode.OneWay);
			this.BindToProperty(HasTitleBarIconProperty, newDockSite, DockSite.ToolWindowsHaveTitleBarIconsProperty, BindingMode.OneWay);
			this.BindToProperty(HasCloseButtonProperty, newDockSite, DockSite.ToolWindowsHaveCloseButtonsProperty, BindingMode.OneWay);
			this.BindToProperty(CanTabsCloseOnMiddleClickProperty, newDockSite, DockSite.CanToolWindowsCloseOnMiddleClickProperty, BindingMode.OneWay);
			this.BindToProperty(SingleTabLayoutBehaviorProperty, newDockSite, DockSite.ToolWindowsSingleTabLayoutBehaviorProperty, BindingMode.OneWay);
			this.BindToProperty(HasToggleAutoHideButtonProperty, newDockSite, DockSite.ToolWindowsHaveToggleAutoHideButtonsProperty, BindingMode.OneWay);
			this.BindToProperty(TabItemContainerThemeProperty, newDockSite, DockSite.ToolWindowTabItemContainerThemeProperty, BindingMode.OneWay);
			this.BindToProperty(TabOverflowBehaviorProperty, newDockSite, DockSite.ToolWindowsTabOverflowBehaviorProperty, BindingMode.OneWay);
			this.BindToProperty(TabStripPlacementProperty, newDockSite, DockSite.ToolWindowsTabStripPlacementProperty, BindingMode.OneWay);
			this.BindToProperty(TitleBarContextContentAlignmentProperty, newDockSite, DockSite.ToolWindowsTitleBarContextContentAlignmentProperty, BindingMode.OneWay);

			// The site is pushed to every window through a snapshot; null entries are skipped.
			var windows = this.Windows.ToArray();
			for (var i = 0; i < windows.Length; i++)
			{
				var window = windows[i];
				if (window is not null)
					window.DockSite = newDockSite;
			}
		}
	}

	/// <inheritdoc />
	protected override void OnKeyDown(KeyEventArgs e)
	{
		base.OnKeyDown(e);

		if (e.Handled)
			return;

		var optionsMenuKeyGesture = this.OpenOptionsMenuKeyGesture;
		// A matching options gesture is consumed only when the options button is visible, and the
		// close gesture is not checked after a match either way.
		if (optionsMenuKeyGesture?.Matches(e) == true)
		{
			if (this.IsOptionsButtonVisible)
			{
				e.Handled = true;
				this.OpenOptionsMenu();
			}

			return;
		}

		var closeKeyGesture = this.CloseKeyGesture;
		if (closeKeyGesture?.Matches(e) == true)
		{
			// The close gesture is handled only when the close command can execute.
			if (this.CloseCommand.CanExecute(null))
			{
				e.Handled = true;
				this.CloseCommand.Execute(null);
			}
		}
	}

	/// <inheritdoc />
	protected override void OnPointerPressed(PointerPressedEventArgs e)
	{
		// In case this flag gets orphaned...
		this.DetachPointerHandlers(completing: false);

		// A stale watch is cleared without touching capture before a new press is looked at.
		if (!e.Handled)
		{
			var titleBar = this.TitleBar;
			var isPointerOverTitleBar = titleBar is not null && e.IsPointerOver(titleBar);

			// If window is inactive or the title bar was pressed, and the selected window is not focused...
			if ((!this.IsActive || isPointerOverTitleBar) && !this.IsSelectedWindowFocused())
			{
				// ...activate selected window
				this.SelectedWindow?.Activate(true);
			}

			// Check for LMB press in the title bar
			if (isPointerOverTitleBar && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
				this.BeginWatchingTitleMove(e);
		}

		// The base runs after this handling, so it sees whatever was set here.
		base.OnPointerPressed(e);
	}

	/// <inheritdoc />
	protected override void OnPointerReleased(PointerReleasedEventArgs e)
	{
		// The base runs first here, so a release it handles shows no context menu.
		base.OnPointerReleased(e);

		if (e.Handled)
			return;

		// A right-click on the title bar shows the context menu; handled only if a menu showed.
		if (e.InitialPressMouseButton == MouseButton.Right)
		{
			var titleBar = this.TitleBar;
			if (titleBar is not null && e.IsPointerOver(titleBar))
			{
				e.Handled = this.ShowContextMenu();
			}
		}
	}

	/// <inheritdoc />
	protected override void OnTabControlMenuOpening(AdvancedTabControlMenuEventArgs e)
	{
		var dockSite = this.DockSite;
		if (dockSite is not null)
		{
			// The tab's tool window, else the selected one; with neither, the menu is left
			// unchanged.
			var toolWindow = e.TabItem?.Content as ToolWindow ?? this.SelectedToolWindow;
			if (toolWindow is null)
				return;

			// A tab gets a fresh docking menu for its window; without a tab the tab control's
			// overflow menu is passed on. A cancel clears the menu.
			var dockingMenuEventArgs = e.TabItem is not null
				? new DockingMenuEventArgs(DockingMenuKind.ToolWindowContainerTabContextMenu)
				{
					Menu = dockSite.CreateDockingMenu(toolWindow),
					Window = toolWindow,
				}
				: new DockingMenuEventArgs(DockingMenuKind.ToolWindowContainerOverflowMenu)
				{
					Menu = e.Menu,
					Window = toolWindow,
				};

			dockSite.RaiseDockingMenu(dockingMenuEventArgs);
			e.Menu = dockingMenuEventArgs.Cancel ? null : dockingMenuEventArgs.Menu;
		}
	}

	/// <inheritdoc />
	protected override void OnWindowsChanged(NotifyCollectionChangedEventArgs e)
	{
		base.OnWindowsChanged(e);
		
		// Force margin update
		this.CoerceValue(MarginProperty);
	}

	/// <inheritdoc />
	protected override void UpdateCommands()
	{
		// The maximize, minimize and restore commands have no can-execute check, so they are not
		// raised.
		this.autoHideCommand?.RaiseCanExecuteChanged();
		this.closeCommand?.RaiseCanExecuteChanged();
		this.dockCommand?.RaiseCanExecuteChanged();
		this.toggleAutoHideCommand?.RaiseCanExecuteChanged();
	}

	/// <summary>
	/// Updates the state of all related child docking windows.
	/// </summary>
	protected override void UpdateDockingWindowStates()
	{
		var state = this.State;
		foreach (var child in this.Windows)
		{
			// Only windows whose state differs are coerced; null entries are skipped.
			if (
				child is not null &&
				child.GetStateValue() != state)
			{
				child.CoerceStateProperty(state);
			}
		}
	}

	/// <summary>
	/// Updates the property that determines whether the <see cref="DockingWindowContainerBase.TabStripControl"/> is visible.
	/// </summary>
	protected override void UpdateIsTabStripVisible()
	{
		// Example: docked with Hide shows the strip for 2 windows but not for 1; an auto-hidden
		// container never shows it.
		this.IsTabStripVisible = (this.State == DockingWindowState.Docked) && ((this.SingleTabLayoutBehavior == SingleTabLayoutBehavior.Show) || (this.Windows.Count > 1));
	}

	/// <summary>
	/// Updates visibility properties of title bar buttons.
	/// </summary>
	protected override void UpdateTitleBarButtonVisibility()
	{
		if (this.SelectedToolWindow is { } selectedToolWindow)
		{
			this.IsCloseButtonVisible = this.HasCloseButton && selectedToolWindow.CanCloseResolved;
			this.IsOptionsButtonVisible = selectedToolWindow.HasOptionsButtonResolved;
			// The toggle button shows only when the command it would run can execute now.
			this.IsToggleAutoHideButtonVisible = this.HasToggleAutoHideButton && this.ToggleAutoHideCommand.CanExecute(null);
		}
		else
		{
			this.IsCloseButtonVisible = false;
			this.IsOptionsButtonVisible = false;
			this.IsToggleAutoHideButtonVisible = false;
		}

		var dockSite = this.DockSite;
		// Minimize, maximize and restore show only for the single container of a floating tool
		// host when floating windows are not hosted; restore shows whenever the host is not in the
		// normal state.
		if (dockSite is not null && !dockSite.UseHostedFloatingWindows() &&
		    this.DockHost is { } dockHost && this.IsFloatingSingleTab())
		{
			var windowState = dockHost.GetWindowState();
			this.IsMinimizeButtonVisible = windowState != WindowState.Minimized && dockSite.FloatingToolWindowContainersHaveMinimizeButtons;
			this.IsRestoreButtonVisible = windowState != WindowState.Normal;
			this.IsMaximizeButtonVisible = windowState != WindowState.Maximized && dockSite.FloatingToolWindowContainersHaveMaximizeButtons;
		}
		else
		{
			this.IsMinimizeButtonVisible = false;
			this.IsRestoreButtonVisible = false;
			this.IsMaximizeButtonVisible = false;
		}
		// The corner radius and margin depend on the same floating state, so they are re-coerced.
		this.CoerceValue(CornerRadiusProperty);
		this.CoerceValue(MarginProperty);
	}
	
	/// <summary>
	/// Throws an exception if the window type is invalid.
	/// </summary>
	/// <param name="window">The window to check.</param>
	/// <exception cref="ArgumentException">Invalid for this container.</exception>
	protected override void ValidateChildType(DockingWindow window)
	{
		if (window is not ToolWindow)
		{
			throw new ArgumentException($"The '{window}' instance type must be or inherit {nameof(ToolWindow)}.");
		}
	}

	#endregion // Overrides

	#endregion // Methods

	#region IDockTarget Interface

	/// <inheritdoc />
	DockingWindowState IDockTarget.GetState(Dock? side) => this.State;

	#endregion // IDockTarget Interface

	#region DockGuide Interface

	/// <inheritdoc />
	bool DockGuide.HasDockGuides => true;
	
	/// <inheritdoc />
	bool DockGuide.RequiresReverseOrderInsertion => false;

	/// <inheritdoc />
	bool DockGuide.SupportsAttach(DockHost draggedDockHost)
	{
		switch (draggedDockHost?.LayoutKind)
		{
			case DockHostLayoutKind.FloatingTool:
			case DockHostLayoutKind.FloatingWindow:
				// Attaching requires every window here to allow it.
				return this.Windows.All(window => window.CanAttachResolved);
			
			default:
				return false;
		}
	}

	/// <inheritdoc />
	bool DockGuide.SupportsInnerSideDock(DockHost draggedDockHost)
	{
		// Hosts with only transient windows never dock inside.
		if (draggedDockHost is null || draggedDockHost.HasOnlyTransientWindows())
			return false;

		switch (draggedDockHost.LayoutKind)
		{
			case DockHostLayoutKind.FloatingTool:
			case DockHostLayoutKind.FloatingWindow:
				return true;
			default:
				return false;
		}
	}

	/// <inheritdoc />
	bool DockGuide.SupportsOuterSideDock(DockHost draggedDockHost) => false;

	#endregion // DockGuide Interface

	#region IDockTabStripTarget Interface

	/// <inheritdoc />
	bool IDockTabStripTarget.IsOverTabStrip(Point location)
	{
		return this.IsOverTabStripCore(location);
	}

	/// <inheritdoc />
	bool IDockTabStripTarget.IsOverTitleBar(Point location)
	{
		if (this.TitleBar is { } titleBar)
		{
			// The title bar origin in container coordinates; (0,0) when there is no transform.
			var titleBarLocation = titleBar.TransformToVisual(this)?.Transform(default) ?? default;
			return new Rect(titleBarLocation, titleBar.Bounds.Size).Contains(location);
		}

		return false;
	}

	/// <inheritdoc />
	Size IDockTabStripTarget.TabPanelSize => this.GetTabPanelSize();

	#endregion // IDockTabStripTarget Interface

	/// <summary>
	/// Provides template settings for a <see cref="ToolWindowContainer"/>.
	/// </summary>
	public class ToolWindowContainerTemplateSettings : AvaloniaObject
	{
		/// <summary>
		/// Identifies the <see cref="UIToolWindowContainerCloseButtonTextWithKeyGesture"/> property.
		/// </summary>
		public static readonly DirectProperty<ToolWindowContainerTemplateSettings, string> UIToolWindowContainerCloseButtonTextWithKeyGestureProperty;

		/// <summary>
		/// Identifies the <see cref="UIToolWindowContainerOptionsButtonTextWithKeyGesture"/> property.
		/// </summary>
		public static readonly DirectProperty<ToolWindowContainerTemplateSettings, string> UIToolWindowContainerOptionsButtonTextWithKeyGestureProperty;

		/// <summary>
		/// Held weakly; once the container is collected, the texts come without a key gesture.
		/// </summary>
		private readonly WeakReference<ToolWindowContainer> templatedParentReference;

		/// <summary>
		/// Initializes the static fields of the <see cref="ToolWindowContainerTemplateSettings"/> class.
		/// </summary>
		static ToolWindowContainerTemplateSettings()
		{
			UIToolWindowContainerCloseButtonTextWithKeyGestureProperty = AvaloniaProperty.RegisterDirect<ToolWindowContainerTemplateSettings, string>(nameof(UIToolWindowContainerCloseButtonTextWithKeyGesture), x => x.UIToolWindowContainerCloseButtonTextWithKeyGesture);
			UIToolWindowContainerOptionsButtonTextWithKeyGestureProperty = AvaloniaProperty.RegisterDirect<ToolWindowContainerTemplateSettings, string>(nameof(UIToolWindowContainerOptionsButtonTextWithKeyGesture), x => x.UIToolWindowContainerOptionsButtonTextWithKeyGesture);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ToolWindowContainerTemplateSettings"/> class.
		/// </summary>
		/// <param name="templatedControl">The templated control.</param>
		public ToolWindowContainerTemplateSettings(ToolWindowContainer templatedControl)
		{
			this.templatedParentReference = new WeakReference<ToolWindowContainer>(templatedControl);
		}

		/// <summary>
		/// Gets the tool window container close button text with the close key gesture.
		/// </summary>
		public string UIToolWindowContainerCloseButtonTextWithKeyGesture
		{
			get
			{
				// With no container or no gesture, a null gesture text is passed to the format.
				string keyGestureText = null;
				if (this.templatedParentReference.TryGetTarget(out var templatedParent) && templatedParent.CloseKeyGesture is { } keyGesture)
					keyGestureText = keyGesture.ToPlatformString();
				return SR.GetString(SRName.UIToolWindowContainerCloseButtonText, keyGestureText);
			}
		}

		/// <summary>
		/// Gets the tool window container options button text with the options menu key gesture.
		/// </summary>
		public string UIToolWindowContainerOptionsButtonTextWithKeyGesture
		{
			get
			{
				string keyGestureText = null;
				if (this.templatedParentReference.TryGetTarget(out var templatedParent) && templatedParent.OpenOptionsMenuKeyGesture is { } keyGesture)
					keyGestureText = keyGesture.ToPlatformString();
				return SR.GetString(SRName.UIToolWindowContainerOptionsButtonText, keyGestureText);
			}
		}
	}
}
