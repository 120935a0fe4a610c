using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Styling;
using Avalonia.VisualTree;


namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking {
  /// <summary>
  /// Represents an item in a <see cref="AdvancedTabControl"/>.
  /// </summary>
	[PseudoClasses(":pinned", ":preview")]
  [TemplatePart(Name = "PART_TabChrome", Type = typeof(TabItemBorder))]
  [PseudoClasses(":active")]
  public partial class AdvancedTabItem : TabItem {
		private static readonly Logger Logger = LoggerFactory.DefaultInstance.CreateLogger<AdvancedTabItem>();
		private DelegateCommand<object>? closeCommand;
    private IBrush? effectiveBackground;
    private IBrush? effectiveBorderBrush;
    private bool hasCloseButton;
    private bool hasToggleLayoutKindButton;
    private TabHighlightKind highlightKind;
    private bool isCloseButtonVisible;
    private bool isIconVisible;
    private bool isToggleLayoutKindButtonVisible;
    /// <summary>
    /// This is null when no focused content element is remembered.
    /// </summary>
    private WeakReference<IInputElement?>? weakInputElement = null;
    private TabItemBorder? tabItemBorder;
    private DelegateCommand<object>? toggleLayoutKindCommand;
    private bool suppressHighlight;
		/// <summary>
		/// The starting value only matters if drag over arrives without a prior drag enter. The
		/// dwell time then counts from construction.
		/// </summary>
		private DateTime lastDragEnterTime = DateTime.Now;
		internal readonly AnimationRunner PrimaryState = new AnimationRunner();
		internal readonly AnimationRunner SecondaryState = new AnimationRunner();

	  /// <summary>
    /// Gets or sets a value indicating whether buttons are always visible.
    /// </summary>
    /// <returns>
    /// <see langword="true" /> if the buttons are always visible; otherwise, <see langword="false" />. The default is <see langword="false" />.
    /// </returns>
    /// <remarks>
    /// Buttons are embedded buttons, which are buttons embedded in tabs, such as the pin, unpin, and close buttons,
    /// that have their visibilities synchronized.
    /// </remarks>
	  public static readonly StyledProperty<bool> AreEmbeddedButtonsAlwaysVisibleProperty =
		  AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(AreEmbeddedButtonsAlwaysVisible));

    /// <summary>
    /// Identifies the <see cref="BackgroundActiveSelected"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> BackgroundActiveSelectedProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BackgroundActiveSelected));

    /// <summary>
    /// Identifies the <see cref="BackgroundInactiveSelected"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> BackgroundInactiveSelectedProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BackgroundInactiveSelected));

    /// <summary>
    /// Identifies the <see cref="BackgroundPointerOver"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> BackgroundPointerOverProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BackgroundPointerOver));

    /// <summary>
    /// Identifies the <see cref="BackgroundPreview"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> BackgroundPreviewProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BackgroundPreview));

    /// <summary>
    /// Identifies the <see cref="BackgroundPreviewActiveSelected"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> BackgroundPreviewActiveSelectedProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BackgroundPreviewActiveSelected));

    /// <summary>
    /// Identifies the <see cref="BackgroundPreviewPointerOver"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> BackgroundPreviewPointerOverProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BackgroundPreviewPointerOver));

    /// <summary>
    /// Identifies the <see cref="BorderBrushActiveSelected"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> BorderBrushActiveSelectedProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BorderBrushActiveSelected));

    /// <summary>
    /// Identifies the <see cref="BorderBrushInactiveSelected"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> BorderBrushInactiveSelectedProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BorderBrushInactiveSelected));

    /// <summary>
    /// Identifies the <see cref="BorderBrushPointerOver"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> BorderBrushPointerOverProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BorderBrushPointerOver));

    /// <summary>
    /// Identifies the <see cref="BorderBrushPreview"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> BorderBrushPreviewProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BorderBrushPreview));

    /// <summary>
    /// Identifies the <see cref="BorderBrushPreviewActiveSelected"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> BorderBrushPreviewActiveSelectedProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BorderBrushPreviewActiveSelected));

    /// <summary>
    /// Identifies the <see cref="BorderBrushPreviewPointerOver"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> BorderBrushPreviewPointerOverProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(BorderBrushPreviewPointerOver));

    /// <summary>
    /// Identifies the <see cref="CanClose"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> CanCloseProperty =
	    AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(CanClose));

    /// <summary>
    /// Identifies the <see cref="CanHighlightOnPointerOverWhenInactive"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> CanHighlightOnPointerOverWhenInactiveProperty =
    AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(CanHighlightOnPointerOverWhenInactive));

    /// <summary>
    /// Identifies the <see cref="CanPin"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> CanPinProperty =
    AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(CanPin));

    /// <summary>
    /// Identifies the <see cref="CanPromote"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> CanPromoteProperty =
    AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(CanPromote), defaultValue: true);

    /// <summary>
    /// Identifies the <see cref="CloseButtonContentTemplate"/> property.
    /// </summary>
    public static readonly StyledProperty<IDataTemplate?> CloseButtonContentTemplateProperty =
	    AvaloniaProperty.Register<AdvancedTabItem, IDataTemplate?>(nameof(CloseButtonContentTemplate));

	  /// <summary>
    /// Identifies the <see cref="ContextContent"/> property.
    /// </summary>
	  public static readonly StyledProperty<object?> ContextContentProperty =
		  AvaloniaProperty.Register<AdvancedTabItem, object?>(nameof(ContextContent));

	  /// <summary>
    /// Identifies the <see cref="ContextContentTemplate"/> property.
    /// </summary>
    public static readonly StyledProperty<IDataTemplate?> ContextContentTemplateProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IDataTemplate?>(nameof(ContextContentTemplate), new global::Avalonia.Markup.Xaml.Templates.DataTemplate());

    /// <summary>
    /// Identifies the <see cref="DragSortOrder"/> property.
    /// </summary>
    internal static readonly StyledProperty<int> DragSortOrderProperty =
    AvaloniaProperty.Register<AdvancedTabItem, int>(nameof(DragSortOrder));

    /// <summary>
    /// Identifies the <see cref="EffectiveBackground"/> property.
    /// </summary>
    public static readonly DirectProperty<AdvancedTabItem, IBrush?> EffectiveBackgroundProperty =
    AvaloniaProperty.RegisterDirect<AdvancedTabItem, IBrush?>(nameof(EffectiveBackground), o => o.EffectiveBackground);

    /// <summary>
    /// Identifies the <see cref="EffectiveBorderBrush"/> property.
    /// </summary>
    public static readonly DirectProperty<AdvancedTabItem, IBrush?> EffectiveBorderBrushProperty =
    AvaloniaProperty.RegisterDirect<AdvancedTabItem, IBrush?>(nameof(EffectiveBorderBrush), o => o.EffectiveBorderBrush);

    /// <summary>
    /// Identifies the <see cref="EmbeddedButtonTheme"/> property.
    /// </summary>
    public static readonly StyledProperty<ControlTheme?> EmbeddedButtonThemeProperty =
	    AvaloniaProperty.Register<AdvancedTabItem, ControlTheme?>(nameof(EmbeddedButtonTheme));

    /// <summary>
    /// Identifies the <see cref="FarSlantExtent"/> property.
    /// </summary>
    public static readonly StyledProperty<double> FarSlantExtentProperty =
	    AvaloniaProperty.Register<AdvancedTabItem, double>(nameof(FarSlantExtent));

    /// <summary>
    /// Identifies the <see cref="FlashColor"/> property.
    /// </summary>
    public static readonly StyledProperty<Color> FlashColorProperty =
    AvaloniaProperty.Register<AdvancedTabItem, Color>(nameof(FlashColor), Color.FromArgb(128, 255, 160, 0));

    /// <summary>
    /// Identifies the <see cref="FlashMode"/> property.
    /// </summary>
    public static readonly StyledProperty<TabFlashMode> FlashModeProperty =
    AvaloniaProperty.Register<AdvancedTabItem, TabFlashMode>(nameof(FlashMode), TabFlashMode.None);

    /// <summary>
    /// Identifies the <see cref="ForegroundActiveSelected"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> ForegroundActiveSelectedProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(ForegroundActiveSelected));

    /// <summary>
    /// Identifies the <see cref="ForegroundInactiveSelected"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> ForegroundInactiveSelectedProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(ForegroundInactiveSelected));

    /// <summary>
    /// Identifies the <see cref="ForegroundPointerOver"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> ForegroundPointerOverProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(ForegroundPointerOver));

    /// <summary>
    /// Identifies the <see cref="ForegroundPreview"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> ForegroundPreviewProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(ForegroundPreview));

    /// <summary>
    /// Identifies the <see cref="ForegroundPreviewActiveSelected"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> ForegroundPreviewActiveSelectedProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(ForegroundPreviewActiveSelected));

    /// <summary>
    /// Identifies the <see cref="ForegroundPreviewPointerOver"/> property.
    /// </summary>
    public static readonly StyledProperty<IBrush?> ForegroundPreviewPointerOverProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IBrush?>(nameof(ForegroundPreviewPointerOver));

    /// <summary>
    /// Identifies the <see cref="HasCloseButton"/> property.
    /// </summary>
    public static readonly DirectProperty<AdvancedTabItem, bool> HasCloseButtonProperty =
    AvaloniaProperty.RegisterDirect<AdvancedTabItem, bool>(nameof(HasCloseButton), o => o.HasCloseButton);

    /// <summary>
    /// Identifies the <see cref="HasToggleLayoutKindButton"/> property.
    /// </summary>
    public static readonly DirectProperty<AdvancedTabItem, bool> HasToggleLayoutKindButtonProperty =
    AvaloniaProperty.RegisterDirect<AdvancedTabItem, bool>(nameof(HasToggleLayoutKindButton), o => o.HasToggleLayoutKindButton);

    /// <summary>
    /// Identifies the <see cref="HighlightKind"/> property.
    /// </summary>
    public static readonly DirectProperty<AdvancedTabItem, TabHighlightKind> HighlightKindProperty =
    AvaloniaProperty.RegisterDirect<AdvancedTabItem, TabHighlightKind>(nameof(HighlightKind), o => o.HighlightKind);

    /// <summary>
    /// Identifies the <see cref="Icon"/> property.
    /// </summary>
    public static readonly StyledProperty<object?> IconProperty =
    AvaloniaProperty.Register<AdvancedTabItem, object?>(nameof(Icon));

    /// <summary>
    /// Identifies the <see cref="IconTemplate"/> property.
    /// </summary>
    public static readonly StyledProperty<IDataTemplate?> IconTemplateProperty =
    AvaloniaProperty.Register<AdvancedTabItem, IDataTemplate?>(nameof(IconTemplate));

    /// <summary>
    /// Identifies the <see cref="IsCloseButtonVisible"/> property.
    /// </summary>
    public static readonly DirectProperty<AdvancedTabItem, bool> IsCloseButtonVisibleProperty =
    AvaloniaProperty.RegisterDirect<AdvancedTabItem, bool>(nameof(IsCloseButtonVisible), o => o.IsCloseButtonVisible);

    /// <summary>
    /// Identifies the <see cref="IsContentHorizontal"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> IsContentHorizontalProperty =
    AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(IsContentHorizontal), defaultValue: true);

    /// <summary>
    /// Identifies the <see cref="IsIconVisible"/> property.
    /// </summary>
    public static readonly DirectProperty<AdvancedTabItem, bool> IsIconVisibleProperty =
    AvaloniaProperty.RegisterDirect<AdvancedTabItem, bool>(nameof(IsIconVisible), o => o.IsIconVisible);

    /// <summary>
    /// Identifies the <see cref="IsLoadAnimationEnabled"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> IsLoadAnimationEnabledProperty =
    AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(IsLoadAnimationEnabled));

    /// <summary>
    /// Identifies the <see cref="IsReadOnly"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> IsReadOnlyProperty =
    AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(IsReadOnly));

    /// <summary>
    /// Identifies the <see cref="IsToggleLayoutKindButtonVisible"/> property.
    /// </summary>
    public static readonly DirectProperty<AdvancedTabItem, bool> IsToggleLayoutKindButtonVisibleProperty =
    AvaloniaProperty.RegisterDirect<AdvancedTabItem, bool>(nameof(IsToggleLayoutKindButtonVisible), o => o.IsToggleLayoutKindButtonVisible);

    /// <summary>
    /// Identifies the <see cref="LayoutKind"/> property.
    /// </summary>
    public static readonly StyledProperty<TabLayoutKind> LayoutKindProperty =
	    AvaloniaProperty.Register<AdvancedTabItem, TabLayoutKind>(nameof(LayoutKind), TabLayoutKind.Normal);

    /// <summary>
    /// Identifies the <see cref="NearSlantExtent"/> property.
    /// </summary>
    public static readonly StyledProperty<double> NearSlantExtentProperty =
	    AvaloniaProperty.Register<AdvancedTabItem, double>(nameof(NearSlantExtent));

    /// <summary>
    /// Identifies the <see cref="PinButtonContentTemplate"/> property.
    /// </summary>
    public static readonly StyledProperty<IDataTemplate?> PinButtonContentTemplateProperty =
	    AvaloniaProperty.Register<AdvancedTabItem, IDataTemplate?>(nameof(PinButtonContentTemplate));

    /// <summary>
    /// Identifies the <see cref="PromoteButtonContentTemplate"/> property.
    /// </summary>
    public static readonly StyledProperty<IDataTemplate?> PromoteButtonContentTemplateProperty =
	    AvaloniaProperty.Register<AdvancedTabItem, IDataTemplate?>(nameof(PromoteButtonContentTemplate));

    /// <summary>
    /// Identifies the <see cref="ReadOnlyContextContentTemplate"/> property.
    /// </summary>
    public static readonly StyledProperty<IDataTemplate?> ReadOnlyContextContentTemplateProperty =
	    AvaloniaProperty.Register<AdvancedTabItem, IDataTemplate?>(nameof(ReadOnlyContextContentTemplate));

    /// <summary>
    /// Identifies the <see cref="TintColor"/> property.
    /// </summary>
    public static readonly StyledProperty<Color> TintColorProperty =
	    AvaloniaProperty.Register<AdvancedTabItem, Color>(nameof(TintColor), Colors.Transparent);

    /// <summary>
    /// Identifies the <see cref="UnpinButtonContentTemplate"/> property.
    /// </summary>
    public static readonly StyledProperty<IDataTemplate?> UnpinButtonContentTemplateProperty =
	    AvaloniaProperty.Register<AdvancedTabItem, IDataTemplate?>(nameof(UnpinButtonContentTemplate));

		/// <summary>
		/// Initializes static members of the <see cref="AdvancedTabItem" /> class.
		/// </summary>
		static AdvancedTabItem() {
		  // Class handlers are registered once for every instance. Each one forwards to an
		  // instance method that recomputes the derived button, highlight or layout state.
		  AreEmbeddedButtonsAlwaysVisibleProperty.Changed.AddClassHandler<AdvancedTabItem>((x, e) => x.OnAreEmbeddedButtonsAlwaysVisibleChanged(e));
		  CanCloseProperty.Changed.AddClassHandler<AdvancedTabItem>((x, e) => x.OnCanCloseChanged(e));
			CanPinProperty.Changed.AddClassHandler<AdvancedTabItem>((x, e) => x.OnCanPinChanged(e));
			CanPromoteProperty.Changed.AddClassHandler<AdvancedTabItem>((x, e) => x.OnCanPromoteChanged(e));
			// ContentProperty changes move the focus-tracking subscription from the old content to
			// the new one.
			ContentProperty.Changed.AddClassHandler<AdvancedTabItem>((x, e) => x.OnContentChanged(e));
			HighlightKindProperty.Changed.AddClassHandler<AdvancedTabItem>((x, e) => x.OnHighlightKindChanged(e));
			IconProperty.Changed.AddClassHandler<AdvancedTabItem>((x, e) => x.OnIconChanged(e));
			IsLoadAnimationEnabledProperty.Changed.AddClassHandler<AdvancedTabItem>((x, e) => x.OnIsLoadAnimationEnabledChanged(e));
			IsPointerOverProperty.Changed.AddClassHandler<AdvancedTabItem>((x, e) => x.OnIsPointerOverChanged(e));
			IsSelectedProperty.Changed.AddClassHandler<AdvancedTabItem>((x, e) => x.OnIsSelectedChanged(e));
			LayoutKindProperty.Changed.AddClassHandler<AdvancedTabItem>((x, e) => x.OnLayoutKindChanged(e));
			// Drag enter and drag over handlers drive selection while dragging over tabs.
			DragDrop.DragEnterEvent.AddClassHandler<AdvancedTabItem>((x, e) => x.OnDragEnter(e));
			DragDrop.DragOverEvent.AddClassHandler<AdvancedTabItem>((x, e) => x.OnDragOver(e));
		}
		
		/// <summary>
    /// Initializes a new instance of the <see cref="AdvancedTabItem" /> class.
    /// </summary>
    public AdvancedTabItem() {
			// Context requests are routed to the owner's tab context menu instead of the default
			// handling.
			base.ContextRequested += this.OnContextRequested;
			// Load-time work, the one-shot animation and capturing the focused content element,
			// runs once the item has loaded.
			Loaded += this.OnLoaded;
			// Drops are allowed so that drag enter and drag over events reach this tab for timed
			// selection.
			DragDrop.SetAllowDrop(this, true);
			// No owner exists during construction, so this sets :active to false and sets :pinned
			// and :preview from the initial LayoutKind.
			this.UpdateIsSelectedPseudoClass();
		}

    /// <summary>
    /// Gets or sets the sort order used while dragging.
    /// </summary>
    internal int DragSortOrder {
      get => this.GetValue(DragSortOrderProperty);
      set => this.SetValue(DragSortOrderProperty, value);
    }

    /// <summary>
    /// Activates the tab item by selecting it and focusing the selected tab, or bringing it into view when already selected.
    /// </summary>
    public void Activate() {
      var tabControl = this.GetOwnerTabControl();
      // A tab with no owning tab control cannot be activated, and the call does nothing.
      if (tabControl == null)
        return;

      // Only a newly selected tab moves focus to the selected tab. An already selected tab is just
      // scrolled into view.
      if (!this.IsSelected) {
        this.IsSelected = true;
        tabControl.FocusSelectedTab();
      }
      else
        tabControl.BringTabIntoView(this);
    }

    /// <summary>
    /// Gets or sets a value indicating whether buttons are always visible.
    /// </summary>
    /// <returns>
    /// <see langword="true" /> if the buttons are always visible; otherwise, <see langword="false" />. The default is <see langword="false" />.
    /// </returns>
    /// <remarks>
    /// Buttons are embedded buttons, which are buttons embedded in tabs, such as the pin, unpin, and close buttons,
    /// that have their visibilities synchronized.
    /// </remarks>
    public bool AreEmbeddedButtonsAlwaysVisible {
			get => this.GetValue(AreEmbeddedButtonsAlwaysVisibleProperty);
	    set => this.SetValue(AreEmbeddedButtonsAlwaysVisibleProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the background when the tab is active and selected.
    /// </summary>
    public IBrush? BackgroundActiveSelected {
      get => this.GetValue(BackgroundActiveSelectedProperty);
      set => this.SetValue(BackgroundActiveSelectedProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the background when the tab is inactive and selected.
    /// </summary>
    public IBrush? BackgroundInactiveSelected {
      get => this.GetValue(BackgroundInactiveSelectedProperty);
      set => this.SetValue(BackgroundInactiveSelectedProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the background when the tab is pointed over.
    /// </summary>
    public IBrush? BackgroundPointerOver {
      get => this.GetValue(BackgroundPointerOverProperty);
      set => this.SetValue(BackgroundPointerOverProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the background when the hosting <see cref="AdvancedTabControl"/> is showing preview tabs.
    /// </summary>
    /// <remarks>
    /// This brush is applied when the tab is deselected and is not pointed over.
    /// </remarks>
    public IBrush? BackgroundPreview {
      get => this.GetValue(BackgroundPreviewProperty);
      set => this.SetValue(BackgroundPreviewProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the background when the hosting <see cref="AdvancedTabControl"/> is showing preview tabs and the tab is active and selected.
    /// </summary>
    public IBrush? BackgroundPreviewActiveSelected {
      get => this.GetValue(BackgroundPreviewActiveSelectedProperty);
      set => this.SetValue(BackgroundPreviewActiveSelectedProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the background when the hosting <see cref="AdvancedTabControl"/> is showing preview tabs and the tab is pointed over.
    /// </summary>
    /// <remarks>
    /// When set, this value overrides the <see cref="BackgroundPreview" /> value for the pointed over tab only.
    /// </remarks>
    public IBrush? BackgroundPreviewPointerOver {
      get => this.GetValue(BackgroundPreviewPointerOverProperty);
      set => this.SetValue(BackgroundPreviewPointerOverProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the border brush when the tab is active and selected.
    /// </summary>
    public IBrush? BorderBrushActiveSelected {
      get => this.GetValue(BorderBrushActiveSelectedProperty);
      set => this.SetValue(BorderBrushActiveSelectedProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the border brush when the tab is inactive and selected.
    /// </summary>
    public IBrush? BorderBrushInactiveSelected {
      get => this.GetValue(BorderBrushInactiveSelectedProperty);
      set => this.SetValue(BorderBrushInactiveSelectedProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the border brush when the tab is pointed over.
    /// </summary>
    public IBrush? BorderBrushPointerOver {
      get => this.GetValue(BorderBrushPointerOverProperty);
      set => this.SetValue(BorderBrushPointerOverProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the border brush when the hosting <see cref="AdvancedTabControl"/> is showing preview tabs.
    /// </summary>
    /// <remarks>
    /// This brush is applied when the tab is deselected and is not pointed over.
    /// </remarks>
    public IBrush? BorderBrushPreview {
      get => this.GetValue(BorderBrushPreviewProperty);
      set => this.SetValue(BorderBrushPreviewProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the border brush when the hosting <see cref="AdvancedTabControl"/> is showing preview tabs and the tab is active and selected.
    /// </summary>
    public IBrush? BorderBrushPreviewActiveSelected {
      get => this.GetValue(BorderBrushPreviewActiveSelectedProperty);
      set => this.SetValue(BorderBrushPreviewActiveSelectedProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the border brush when the hosting <see cref="AdvancedTabControl"/> is showing preview tabs and the tab is pointed over.
    /// </summary>
    /// <remarks>
    /// When set, this value overrides the <see cref="BorderBrushPreview" /> value for the pointed over tab only.
    /// </remarks>
    public IBrush? BorderBrushPreviewPointerOver {
      get => this.GetValue(BorderBrushPreviewPointerOverProperty);
      set => this.SetValue(BorderBrushPreviewPointerOverProperty, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the tab item can be closed.
    /// </summary>
    public bool CanClose {
			get => this.GetValue(CanCloseProperty);
	    set => this.SetValue(CanCloseProperty, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the tab item highlights when pointed over when inactive.
    /// </summary>
    public bool CanHighlightOnPointerOverWhenInactive {
      get => this.GetValue(CanHighlightOnPointerOverWhenInactiveProperty);
      set => this.SetValue(CanHighlightOnPointerOverWhenInactiveProperty, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the tab item can be pinned.
    /// </summary>
    public bool CanPin {
			get => this.GetValue(CanPinProperty);
	    set => this.SetValue(CanPinProperty, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the tab item can be promoted from its <see cref="TabLayoutKind.Preview"/> state to its <see cref="TabLayoutKind.Normal"/> state.
    /// </summary>
    public bool CanPromote {
			get => this.GetValue(CanPromoteProperty);
	    set => this.SetValue(CanPromoteProperty, value);
    }

    /// <summary>
    /// Closes the item.
    /// </summary>
    public void Close() {
	    var tabControl = this.GetOwnerTabControl();

	    // Remove the item from the collection
	    if (tabControl != null) {
		    // The data item is looked up from this container. If the container has no item,
		    // nothing is removed.
		    var item = tabControl.ItemFromContainer(this);

		    if (item != null) {
			    var itemSource = tabControl.ItemsSource;
			    // When ItemsSource is set, removal goes through the source, and only when the
			    // source is an IList. Any other source leaves the tab in place.
			    if (itemSource != null) {
				    if (itemSource is IList list) {
					    var indexOfCurrentItem = list.IndexOf(item);
					    
					    if (indexOfCurrentItem != -1) {
						    list.RemoveAt(indexOfCurrentItem);
					    }
				    }
			    } else if (tabControl.Items.Count > 0) {
				    var indexOfCurrentItem = tabControl.Items.IndexOf(item);
				    
				    if (indexOfCurrentItem != -1) {
					    tabControl.Items.RemoveAt(indexOfCurrentItem);
				    }
			    }
		    }
	    }
    }

    /// <summary>
    /// Gets or sets the data template that defines the content of close button's content.
    /// </summary>
    public IDataTemplate? CloseButtonContentTemplate {
			get => this.GetValue(CloseButtonContentTemplateProperty);
	    set => this.SetValue(CloseButtonContentTemplateProperty, value);
    }

    /// <summary>
    /// Gets the value of the close command.
    /// </summary>
	  public System.Windows.Input.ICommand CloseCommand => this.closeCommand ??= new DelegateCommand<object>(OnCloseCommandExecute);

	  /// <summary>
    /// Gets the content to use as a context for the tab item.
    /// </summary>
    public object? ContextContent {
			get => this.GetValue(ContextContentProperty);
			internal set => this.SetValue(ContextContentProperty, value);
	  }
		
    /// <summary>
    /// Gets or sets the data template used to display the <see cref="ContextContent"/>.
    /// </summary>
    public IDataTemplate? ContextContentTemplate {
			get => this.GetValue(ContextContentTemplateProperty);
	    set => this.SetValue(ContextContentTemplateProperty, value);
    }

    /// <summary>
    /// Initializes a drag-and-drop sequence.
    /// </summary>
    /// <param name="sourceEventArgs">The providing control's event args.</param>
    public void DragMove(PointerPressedEventArgs sourceEventArgs) {
			AdvancedTabControl? tabControl = this.GetOwnerTabControl();
			// A tab outside an AdvancedTabControl cannot be dragged.
			if (tabControl == null) return;
			// Only a left-button press starts a tab drag. Other buttons leave drag state
			// untouched.
			if (sourceEventArgs.GetCurrentPoint(tabControl).Properties.IsLeftButtonPressed)
				AdvancedTabControl.BeginTabDrag(this, sourceEventArgs);
		}

	  /// <summary>
    /// Gets or sets the effective background brush actually used for drawing.
    /// </summary>
    public IBrush? EffectiveBackground {
      get => this.effectiveBackground;
      set => this.SetAndRaise(EffectiveBackgroundProperty, ref this.effectiveBackground, value);
    }

    /// <summary>
    /// Gets or sets the effective border brush actually used for drawing.
    /// </summary>
    public IBrush? EffectiveBorderBrush {
      get => this.effectiveBorderBrush;
      set => this.SetAndRaise(EffectiveBorderBrushProperty, ref this.effectiveBorderBrush, value);
    }

    /// <summary>
    /// Gets or sets the theme to apply to embedded buttons, such as the pin, unpin, and close buttons.
    /// </summary>
    public ControlTheme? EmbeddedButtonTheme {
			get => this.GetValue(EmbeddedButtonThemeProperty);
	    set => this.SetValue(EmbeddedButtonThemeProperty, value);
    }

	  /// <summary>
    /// Gets or sets the angular extent of the far edge.
    /// </summary>
    public double FarSlantExtent {
			get => this.GetValue(FarSlantExtentProperty);
	    set => this.SetValue(FarSlantExtentProperty, value);
    }

    /// <summary>
    /// Gets or sets the flash color.
    /// </summary>
    public Color FlashColor {
			get => this.GetValue(FlashColorProperty);
	    set => this.SetValue(FlashColorProperty, value);
    }

    /// <summary>
    /// Gets or sets the flash mode.
    /// </summary>
    public TabFlashMode FlashMode {
			get => this.GetValue(FlashModeProperty);
	    set => this.SetValue(FlashModeProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the foreground when the tab is active and selected.
    /// </summary>
    public IBrush? ForegroundActiveSelected {
      get => this.GetValue(ForegroundActiveSelectedProperty);
      set => this.SetValue(ForegroundActiveSelectedProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the foreground when the tab is inactive and selected.
    /// </summary>
    public IBrush? ForegroundInactiveSelected {
      get => this.GetValue(ForegroundInactiveSelectedProperty);
      set => this.SetValue(ForegroundInactiveSelectedProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the foreground when the tab is pointed over.
    /// </summary>
    public IBrush? ForegroundPointerOver {
      get => this.GetValue(ForegroundPointerOverProperty);
      set => this.SetValue(ForegroundPointerOverProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the foreground when the hosting <see cref="AdvancedTabControl"/> is showing preview tabs.
    /// </summary>
    /// <remarks>
    /// This brush is applied when the tab is deselected and is not pointed over.
    /// </remarks>
    public IBrush? ForegroundPreview {
      get => this.GetValue(ForegroundPreviewProperty);
      set => this.SetValue(ForegroundPreviewProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the foreground when the hosting <see cref="AdvancedTabControl"/> is showing preview tabs and the tab is active and selected.
    /// </summary>
    public IBrush? ForegroundPreviewActiveSelected {
      get => this.GetValue(ForegroundPreviewActiveSelectedProperty);
      set => this.SetValue(ForegroundPreviewActiveSelectedProperty, value);
    }

    /// <summary>
    /// Gets or sets the particular <see cref="IBrush"/> to use for the foreground when the hosting <see cref="AdvancedTabControl"/> is showing preview tabs and the tab is pointed over.
    /// </summary>
    /// <remarks>
    /// When set, this value overrides the <see cref="ForegroundPreview" /> value for the pointed over tab only.
    /// </remarks>
    public IBrush? ForegroundPreviewPointerOver {
      get => this.GetValue(ForegroundPreviewPointerOverProperty);
      set => this.SetValue(ForegroundPreviewPointerOverProperty, value);
    }

    /// <summary>
    /// Gets a value indicating whether the tab item has a close button.
    /// </summary>
    public bool HasCloseButton {
	    get => this.hasCloseButton;
	    private set => this.SetAndRaise(HasCloseButtonProperty, ref this.hasCloseButton, value);
    }

    /// <summary>
    /// Gets a value indicating whether the tab item has a button to toggle its <see cref="LayoutKind"/> value.
    /// </summary>
    public bool HasToggleLayoutKindButton {
	    get => this.hasToggleLayoutKindButton;
	    private set => this.SetAndRaise(HasToggleLayoutKindButtonProperty, ref this.hasToggleLayoutKindButton, value);
    }

    /// <summary>
    /// Gets the kind of highlighting being used.
    /// </summary>
    public TabHighlightKind HighlightKind {
	    get => this.highlightKind;
	    private set => this.SetAndRaise(HighlightKindProperty, ref this.highlightKind, value);
    }

    /// <summary>
    /// Gets or sets the tab item's icon content.
    /// </summary>
    [DependsOn(nameof(IconTemplate))]
    public object? Icon {
			get => this.GetValue(IconProperty);
	    set => this.SetValue(IconProperty, value);
    }

    /// <summary>
    /// Gets or sets the template that defines how the icon is rendered.
    /// </summary>
    public IDataTemplate? IconTemplate {
			get => this.GetValue(IconTemplateProperty);
	    set => this.SetValue(IconTemplateProperty, value);
    }
		
    /// <summary>
    /// Gets a value indicating whether the close button is visible.
    /// </summary>
    public bool IsCloseButtonVisible {
	    get => this.isCloseButtonVisible;
	    private set => this.SetAndRaise(IsCloseButtonVisibleProperty, ref this.isCloseButtonVisible, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the tab item's content is drawn horizontally.
    /// </summary>
    public bool IsContentHorizontal {
			get => this.GetValue(IsContentHorizontalProperty);
	    set => this.SetValue(IsContentHorizontalProperty, value);
    }

    /// <summary>
    /// Gets a value indicating whether the icon is visible.
    /// </summary>
    public bool IsIconVisible {
	    get => isIconVisible;
	    private set => this.SetAndRaise(IsIconVisibleProperty, ref this.isIconVisible, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the tab item plays its load animation.
    /// </summary>
    public bool IsLoadAnimationEnabled {
			get => this.GetValue(IsLoadAnimationEnabledProperty);
	    set => this.SetValue(IsLoadAnimationEnabledProperty, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the tab item is read-only.
    /// </summary>
    public bool IsReadOnly {
			get => this.GetValue(IsReadOnlyProperty);
	    set => this.SetValue(IsReadOnlyProperty, value);
    }

    /// <summary>
    /// Gets a value indicating whether the button to toggle the tab item's <see cref="LayoutKind"/> value is visible.
    /// </summary>
    public bool IsToggleLayoutKindButtonVisible {
	    get => this.isToggleLayoutKindButtonVisible;
	    private set => this.SetAndRaise(IsToggleLayoutKindButtonVisibleProperty, ref this.isToggleLayoutKindButtonVisible, value);
    }

    /// <summary>
    /// Gets or sets how the tab item is displayed within the <see cref="AdvancedTabControl"/>.
    /// </summary>
    public TabLayoutKind LayoutKind {
			get => this.GetValue(LayoutKindProperty);
	    set => this.SetValue(LayoutKindProperty, value);
    }

	  /// <summary>
    /// Gets or sets the angular extent of the near edge.
    /// </summary>
    public double NearSlantExtent {
			get => this.GetValue(NearSlantExtentProperty);
	    set => this.SetValue(NearSlantExtentProperty, value);
    }

    /// <inheritdoc/>
    protected override void OnApplyTemplate(global::Avalonia.Controls.Primitives.TemplateAppliedEventArgs e) {
			base.OnApplyTemplate(e);
      // Assigning through the property runs its setter, which moves the border subscription and
      // refreshes the effective brushes.
      this.TabItemBorder = e.NameScope.Find<TabItemBorder>("PART_TabChrome");
      // The highlight kind is computed before the button visibility because both button updates
      // read HighlightKind. These explicit calls also cover the case where the highlight value
      // does not change, when its change handler would not run.
      this.UpdateHighlightKind();
      this.UpdateCloseButtonVisibility();
      this.UpdateIconVisibility();
      this.UpdateHasToggleLayoutKindButton();
	  }

		/// <inheritdoc />
    protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e) {
      // A border kept across a detach is subscribed again on reattach. This pairs with the
      // unsubscribe on detach.
      this.UpdateTabItemBorderSubscription(this.tabItemBorder, true);
      base.OnAttachedToVisualTree(e);
    }

    /// <inheritdoc />
    protected override AutomationPeer OnCreateAutomationPeer() => new AdvancedTabItemAutomationPeer(this);

    /// <inheritdoc />
    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e) {
      // Unsubscribing on detach keeps a detached tab from reacting to border changes. The border
      // field itself is kept for reattachment.
      this.UpdateTabItemBorderSubscription(this.tabItemBorder, false);
      base.OnDetachedFromVisualTree(e);
    }

    /// <inheritdoc />
    protected override void OnPointerPressed(PointerPressedEventArgs e) {
			// Presses that are not over this item are ignored and left unhandled, so they keep
			// routing to other handlers.
			if (!e.IsPointerOver(this))
				return;

			// The event is marked handled before base runs, so ancestors see it as already
			// handled.
			e.Handled = true;
			AdvancedTabControl? tabControl = this.GetOwnerTabControl();

			// Close on middle click
			if (this.CanClose) {
				PointerPoint point = e.GetCurrentPoint(this);
				// A middle-click close needs CanClose, an owner, and the owner's middle-click
				// setting. If any is missing, the press falls through to normal selection.
				if (point.Properties.IsMiddleButtonPressed && tabControl != null && tabControl.CanTabsCloseOnMiddleClick) {
					// A true result from RaiseTabClosing leaves the tab open; only false lets it
					// close. The return below runs either way, so a middle click never selects,
					// drags or focuses the tab.
					if (!tabControl.RaiseTabClosing(this))
						this.Close();
					return;
				}
			}
			
			// Select
			if (!this.IsSelected)
				this.IsSelected = true;

			// Drag and focus
			if (tabControl != null) {
				// Dragging and focusing require an owner. Selection above still happens without
				// one.
				this.DragMove(e);
				tabControl.FocusSelectedTab();
			}

			base.OnPointerPressed(e);
		}

    /// <summary>
    /// Gets or sets the data template that defines the pin button's content.
    /// </summary>
    public IDataTemplate? PinButtonContentTemplate {
			get => this.GetValue(PinButtonContentTemplateProperty);
	    set => this.SetValue(PinButtonContentTemplateProperty, value);
    }

    /// <summary>
    /// Gets or sets the data template that defines the promote button's content.
    /// </summary>
    public IDataTemplate? PromoteButtonContentTemplate {
			get => this.GetValue(PromoteButtonContentTemplateProperty);
	    set => this.SetValue(PromoteButtonContentTemplateProperty, value);
    }

    /// <summary>
    /// Gets or sets the data template used to display the context content when the tab item is read-only.
    /// </summary>
    public IDataTemplate? ReadOnlyContextContentTemplate {
			get => this.GetValue(ReadOnlyContextContentTemplateProperty);
	    set => this.SetValue(ReadOnlyContextContentTemplateProperty, value);
    }

    /// <summary>
    /// Gets or sets the tint color.
    /// </summary>
    public Color TintColor {
			get => this.GetValue(TintColorProperty);
	    set => this.SetValue(TintColorProperty, value);
    }
		
		/// <summary>
    /// Toggles the tab item's <see cref="LayoutKind"/> between its <see cref="TabLayoutKind.Normal"/> and <see cref="TabLayoutKind.Pinned"/> states.
    /// </summary>
    public void ToggleLayoutKind() => this.LayoutKind = (this.LayoutKind == TabLayoutKind.Normal ? TabLayoutKind.Pinned : TabLayoutKind.Normal);

    /// <summary>
    /// Gets the value of the toggle layout command.
    /// </summary>
	  public System.Windows.Input.ICommand ToggleLayoutKindCommand => this.toggleLayoutKindCommand ??= new DelegateCommand<object>(OnToggleLayoutKindCommandExecute);

	  /// <summary>
    /// Gets or sets the data template that defines the unpin button's content.
    /// </summary>
    public IDataTemplate? UnpinButtonContentTemplate {
			get => this.GetValue(UnpinButtonContentTemplateProperty);
	    set => this.SetValue(UnpinButtonContentTemplateProperty, value);
    }

		/// <summary>
		/// The parameter is ignored.
		/// </summary>
		private void OnCloseCommandExecute(object? parameter) {
			// Closing through the command needs an owner, and the closing event can cancel it.
			// Without an owner, the command does nothing.
			AdvancedTabControl? tabControl = this.GetOwnerTabControl();
			if (tabControl != null)
				if (!tabControl.RaiseTabClosing(this))
					this.Close();
		}

		/// <summary>
		/// The parameter is ignored.
		/// </summary>
		private void OnToggleLayoutKindCommandExecute(object? parameter) => this.ToggleLayoutKind();

		/// <summary>
    /// Gets a value indicating whether the background property value is visible.
    /// </summary>
    internal bool HasVisibleBackground() {
      // A missing border, or a border without a background, counts as not visible.
      var background = this.TabItemBorder?.Background;
      if (background == null)
        return false;

      // Any brush that is not a solid colour counts as visible. A solid brush counts only when its
      // alpha is above zero. For example, a brush with alpha 0 returns false, and one with alpha 1
      // returns true.
      return !(background is ISolidColorBrush solidBrush) || solidBrush.Color.A > 0;
    }
		
		/// <summary>
		/// Despite the name, no sort order value is changed here. Only the parent's arrange is
		/// invalidated.
		/// </summary>
		private void CoerceDragSortOrder() {
			var itemParent = this.GetVisualParent<Layoutable>();
			itemParent?.InvalidateArrange();
		}

		/// <summary>
		/// This returns the last value given to SetSuppressHighlight, or false before any call.
		/// </summary>
		internal bool GetSuppressHighlight() => this.suppressHighlight;

		/// <summary>
		/// The value is only stored here and is read back through GetSuppressHighlight.
		/// </summary>
		internal void SetSuppressHighlight(bool value) => this.suppressHighlight = value;

		internal IInputElement? GetWeakInputElement() {
			IInputElement? result = null;
			// The remembered element is held weakly so this tab does not keep removed content
			// alive. Once the target has been collected, the stale reference is dropped and null
			// is returned.
			if (null != this.weakInputElement && this.weakInputElement.TryGetTarget(out result))
				return result;
			
			// Clear the weak reference once its target is gone
			this.weakInputElement = null;
			return null;
		}

		internal void SetWeakInputElement(IInputElement? value) {
			// Passing null clears the remembered element instead of wrapping null in a weak
			// reference.
			this.weakInputElement = (value == null ? null : new WeakReference<IInputElement?>(value));
		}

		/// <summary>
		/// Other types use this to recompute the highlight when state outside this item changes.
		/// </summary>
		internal void RequestHighlightUpdate() => this.UpdateHighlightKind();

		/// <summary>
		/// This returns null when the container is not generated by an AdvancedTabControl,
		/// including before the tab is attached.
		/// </summary>
		internal AdvancedTabControl? GetOwnerTabControl() => ItemsControl.ItemsControlFromItemContainer(this) as AdvancedTabControl;

    private void OnDragEnter(DragEventArgs e) {
			// DateTime.Now is used for the dwell measurement, so the 500 ms threshold is measured
			// in wall-clock time.
			this.lastDragEnterTime = DateTime.Now;
			// Resetting the timestamp on every enter makes the dwell time in the drag-over handler
			// measure from the latest entry, not the first.
			e.DragEffects = DragDropEffects.None;
			e.Handled = true;
    }

    private void OnDragOver(DragEventArgs e) {
	    // An event that another handler already marked handled never changes the selection here.
	    // An already selected tab is also skipped, so the timer is the only thing gating a change.
	    if (!e.Handled && !this.IsSelected) {
		    // Without an owner, drag-over selection is off.
		    var tabEnabled = this.GetOwnerTabControl()?.CanTabsSelectOnDragOver ?? false;
		    // A tab only becomes selected after the drag has stayed over it for at least 500 ms
		    // since the last drag enter. For example, entering at t=0 ms and reaching a drag over
		    // at t=620 ms selects it, but a drag over at t=300 ms does not. Each new drag enter
		    // restarts the count.
		    if (tabEnabled && DateTime.Now.Subtract(this.lastDragEnterTime).TotalMilliseconds >= 500)
			    this.IsSelected = true;
	    }

	    // The tab itself accepts no drop. Marking the event handled stops it from bubbling
	    // further, whether or not the tab was selected above.
	    e.DragEffects = DragDropEffects.None;
			e.Handled = true;
    }

    /// <summary>
    /// Forcing embedded buttons visible affects both the close button and the toggle button.
    /// </summary>
    private void OnAreEmbeddedButtonsAlwaysVisibleChanged(AvaloniaPropertyChangedEventArgs e) {
		  this.UpdateCloseButtonVisibility();
		  this.UpdateHasToggleLayoutKindButton();
	  }

    private void OnCanCloseChanged(AvaloniaPropertyChangedEventArgs e) {
	    this.UpdateCloseButtonVisibility();
    }

    /// <summary>
    /// Pin ability changes the toggle button only for tabs in the Normal layout.
    /// </summary>
    private void OnCanPinChanged(AvaloniaPropertyChangedEventArgs e) {
	    this.UpdateHasToggleLayoutKindButton();
    }

    /// <summary>
    /// Promote ability changes the toggle button only for tabs in the Preview layout.
    /// </summary>
    private void OnCanPromoteChanged(AvaloniaPropertyChangedEventArgs e) {
	    this.UpdateHasToggleLayoutKindButton();
    }

    private void OnContentChanged(AvaloniaPropertyChangedEventArgs e) {
      var oldItem = e.OldValue;
      // Unsubscribing from the old content stops it from notifying this tab, and stops it from
      // keeping the tab reachable through the handler, after the content is replaced.
      if (oldItem is AvaloniaObject oldItemAvaloniaObject)
        oldItemAvaloniaObject.PropertyChanged -= this.OnContentPropertyChanged;

      var newItem = e.NewValue;
      if (newItem is AvaloniaObject newItemAvaloniaObject)
        newItemAvaloniaObject.PropertyChanged += this.OnContentPropertyChanged;
    }

    private void OnContentPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e) {
	    // Among the content's property changes, only keyboard focus within is acted on.
	    if (e.Property == InputElement.IsKeyboardFocusWithinProperty) {
		    var value = e.GetNewValue<bool>();
		    this.OnAnyKeyboardFocusWithinChanged(value);
	    }
    }


    /// <summary>
    /// Both embedded button visibilities depend on the highlight, so they are recomputed whenever
    /// it changes.
    /// </summary>
    private void OnHighlightKindChanged(AvaloniaPropertyChangedEventArgs e) {
      this.UpdateCloseButtonVisibility();
      this.UpdateHasToggleLayoutKindButton();
    }

    private void OnIconChanged(AvaloniaPropertyChangedEventArgs e) => this.UpdateIconVisibility();

	  private void OnIsLoadAnimationEnabledChanged(AvaloniaPropertyChangedEventArgs e) {
		  // Before the item is loaded and while the load animation is enabled, it sits at half
		  // opacity. In every other case it is fully opaque.
		  this.Opacity = (!this.IsLoaded && this.IsLoadAnimationEnabled) ? 0.5 : 1.0;
	  }

    /// <summary>
    /// Pointer-over state feeds the highlight kind for both selected and unselected tabs.
    /// </summary>
    private void OnIsPointerOverChanged(AvaloniaPropertyChangedEventArgs e) => this.UpdateHighlightKind();

    private void OnIsSelectedChanged(AvaloniaPropertyChangedEventArgs e) {
      this.UpdateHighlightKind();
      // Invalidating the parent's arrange lets the panel place the tab again after a selection or
      // layout kind change.
      this.CoerceDragSortOrder();
      // This forces the owner's layout to run right away after a selection change instead of
      // waiting for the next layout pass.
      this.GetOwnerTabControl()?.UpdateLayout();
    }

    private void OnLayoutKindChanged(AvaloniaPropertyChangedEventArgs e) {
      // The highlight depends on whether the layout is Preview, and the toggle button depends on
      // the layout kind.
      this.UpdateHighlightKind();
      this.UpdateHasToggleLayoutKindButton();
      this.CoerceDragSortOrder();

      var tabControl = this.GetOwnerTabControl();
      // The layout is updated before bringing the tab into view so the scroll uses the position
      // that results from the new layout kind. Unselected tabs are not scrolled.
      if (tabControl != null && this.IsSelected) {
        tabControl.UpdateLayout();
        tabControl.BringTabIntoView(this);
      }
    }

	  /// <summary>
	  /// The load animation flag is checked only here, so setting it after load has no visual
	  /// effect beyond opacity.
	  /// </summary>
	  private void OnLoaded(object? sender, RoutedEventArgs e) {
		  if (this.IsLoadAnimationEnabled) {
			  var tabControl = this.GetOwnerTabControl();
			  // With no owning tab control, the animation still plays. An owner can suppress it
			  // through IsAnimationEnabled.
			  if (tabControl == null || tabControl.IsAnimationEnabled)
				  this.StartLoadAnimation();
			  // Clearing the flag lets the load animation start at most once per enable. It also
			  // re-runs the change handler, which recomputes Opacity from IsLoaded.
			  this.IsLoadAnimationEnabled = false;
		  }

		  // On load, the element that currently has focus is remembered only if it lies inside the
		  // content.
		  this.UpdateFocusedContentElement();
    }

		private void OnContextRequested(object? sender, global::Avalonia.Controls.ContextRequestedEventArgs e) {
			if (!e.Handled) {
				var tabControl = this.GetOwnerTabControl();
				// A hidden tab, or one without an owner, leaves the request unhandled so other
				// handlers can respond.
				if (tabControl != null && this.IsVisible) {
					Point? position = null;
					// When no pointer position is available, null is passed to the context menu as
					// the position.
					if (e.TryGetPosition(tabControl, out var point))
						position = point;

					// The event is marked handled before the menu is shown, so ancestors do not
					// open their own menus.
					e.Handled = true;
					tabControl.ShowTabContextMenu(this, position);
				}
			}
		}

    /// <summary>
    /// This handler is attached only to the current template border, through
    /// UpdateTabItemBorderSubscription.
    /// </summary>
    private void OnMixinTemplateItemChrome_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e) {
      // Only changes to the border's background and border brush affect the effective brushes.
      // Other border property changes are ignored.
      if (e.Property == TabItemBorder.BorderBrushProperty || e.Property == TabItemBorder.BackgroundProperty)
        this.UpdateEffectiveBrushProperties();
    }

    /// <summary>
    /// Updates whether the icon is visible.
    /// </summary>
    internal void UpdateIconVisibility() => this.IsIconVisible = (this.Icon != null && (this.GetOwnerTabControl()?.HasTabIcons ?? false));

    /// <summary>
    /// Updates whether the close button exists and is visible.
    /// </summary>
    internal void UpdateCloseButtonVisibility() {
	    // Without an owner, the tab never has a close button.
	    var hasCloseButton = (this.CanClose && (this.GetOwnerTabControl()?.HasTabCloseButtons ?? false));
	    this.HasCloseButton = hasCloseButton;
	    // The close button exists whenever closing is allowed and the owner shows close buttons.
	    // It is shown only while the tab is highlighted or when embedded buttons are forced
	    // visible.
	    this.IsCloseButtonVisible = (hasCloseButton && (this.HighlightKind != TabHighlightKind.None || this.AreEmbeddedButtonsAlwaysVisible));
    }

    /// <summary>
    /// Updates the pseudo-classes.
    /// </summary>
    private void UpdateIsSelectedPseudoClass() {
      var tabControl = this.GetOwnerTabControl();
      var isActive = tabControl?.IsActive ?? false;
      // :active requires both selection and an active owner. Without an owner, it is false.
      this.PseudoClasses.Set(":active", this.IsSelected && isActive);
      
      // :pinned and :preview are mutually exclusive. A Normal layout clears both.
      var layoutKind = this.LayoutKind;
      this.PseudoClasses.Set(":pinned", layoutKind == TabLayoutKind.Pinned);
      this.PseudoClasses.Set(":preview", layoutKind == TabLayoutKind.Preview);
    }

    /// <summary>
    /// Updates whether the toggle layout kind button exists and is visible.
    /// </summary>
    private void UpdateHasToggleLayoutKindButton() {
	    // A pinned tab can always be unpinned. A preview tab needs CanPromote, and a normal tab
	    // needs CanPin.
	    var canPinOrPromote =
		    this.LayoutKind switch {
			    TabLayoutKind.Pinned => true,
			    TabLayoutKind.Preview => this.CanPromote,
			    _ => this.CanPin
		    };
	    this.HasToggleLayoutKindButton = canPinOrPromote;
	    // The toggle button stays visible on pinned tabs even without a highlight, so a pinned tab
	    // always shows its unpin button.
	    this.IsToggleLayoutKindButtonVisible = (canPinOrPromote && (this.HighlightKind != TabHighlightKind.None || this.LayoutKind == TabLayoutKind.Pinned || this.AreEmbeddedButtonsAlwaysVisible));
    }

	  /// <summary>
    /// Updates the highlight kind.
    /// </summary>
    internal void UpdateHighlightKind() {
	    // With no owner, isInactive is false, so a selected tab is treated as active. Preview tabs
	    // map to the Preview variants of each highlight kind.
	    var isPreview = this.LayoutKind == TabLayoutKind.Preview;
	    if (this.IsSelected) {
		    var tabControl = this.GetOwnerTabControl();
		    // An owner that is not active gives the inactive branches. A missing owner never does.
		    var isInactive = tabControl != null && !tabControl.IsActive;
		    if (!isInactive)
			    this.HighlightKind = (isPreview ? TabHighlightKind.PreviewActiveSelected : TabHighlightKind.ActiveSelected);
		    else if (this.IsPointerOver && this.CanHighlightOnPointerOverWhenInactive)
			    this.HighlightKind = (isPreview ? TabHighlightKind.PreviewPointerOver : TabHighlightKind.PointerOver);
		    else
			    this.HighlightKind = TabHighlightKind.InactiveSelected;
	    } else {
		    if (this.IsPointerOver)
			    this.HighlightKind = (isPreview ? TabHighlightKind.PreviewPointerOver : TabHighlightKind.PointerOver);
		    else
			    this.HighlightKind = (isPreview ? TabHighlightKind.Preview : TabHighlightKind.None);
	    }

	    // The pseudo-classes are refreshed on every highlight update because :active depends on
	    // the owner's IsActive, which has no change handler of its own here.
	    this.UpdateIsSelectedPseudoClass();
    }

	  /// <summary>
	  /// A value of false means keyboard focus has left the content.
	  /// </summary>
	  private void OnAnyKeyboardFocusWithinChanged(bool isFocusWithin) {
	    // Only the loss of focus within the content triggers a recompute. Gaining focus does
	    // nothing here.
	    if (!isFocusWithin)
		    this.UpdateFocusedContentElement();
    }

    /// <summary>
    /// Remembers the focused element when it is within the content.
    /// </summary>
    private void UpdateFocusedContentElement() {
	    var focusedElement = FocusHelper.GetFocusedElement(this);
	    var focusedVisual = focusedElement as Visual;
	    // The content is consulted only when the focused element is a Visual. Non-visual content
	    // never matches.
	    var contentVisual = (focusedVisual != null ? this.Content as Visual : null);

	    // An element is remembered only when it is the content itself or one of its visual
	    // descendants. Focus anywhere else, or no focus at all, clears the remembered element.
	    if (focusedVisual != null && contentVisual != null && (contentVisual == focusedVisual || contentVisual.IsVisualAncestorOf(focusedVisual)))
		    this.SetWeakInputElement(focusedElement);
	    else
		    this.SetWeakInputElement(null);
    }

	  /// <summary>
    /// Updates the subscription to the tab item border.
    /// </summary>
    private void UpdateTabItemBorderSubscription(TabItemBorder? border, bool subscribe) {
	    // A null border has no subscription to change.
	    if (border == null)
		    return;

	    if (subscribe) {
		    // Removing the handler first keeps the border from ever holding it twice. The setter
		    // subscribes when the template part is found, and attaching to the visual tree
		    // subscribes the same border again. Removing a handler that was never added does
		    // nothing, so this step is harmless the first time.
		    this.UpdateTabItemBorderSubscription(border, false);
		    border.PropertyChanged += this.OnMixinTemplateItemChrome_PropertyChanged;
	    }
	    else
		    border.PropertyChanged -= this.OnMixinTemplateItemChrome_PropertyChanged;
    }

    /// <summary>
    /// Updates the effective brush properties.
    /// </summary>
    private void UpdateEffectiveBrushProperties() {
      var templateTabItemBorder = this.TabItemBorder;
      
      // Without a template border, both effective brushes become null.
      this.EffectiveBackground = templateTabItemBorder?.Background ?? null;
      this.EffectiveBorderBrush = templateTabItemBorder?.BorderBrush ?? null;
      
      var tabControl = this.GetOwnerTabControl();
      // The owner is notified after both effective brushes are updated, so it reads the new
      // values.
      tabControl?.RefreshHighlightBrush();
    }

    private TabItemBorder? TabItemBorder {
	    get => this.tabItemBorder;
	    set {
		    // Assigning the same border again skips the resubscription and the brush refresh.
		    if (value == this.tabItemBorder)
			    return;

				// Remove old subscription
				this.UpdateTabItemBorderSubscription(this.tabItemBorder, false);
				
				// Apply the new value
				this.tabItemBorder = value;
				this.UpdateTabItemBorderSubscription(this.tabItemBorder, true);

		    // The effective brushes are recomputed even when the new border is null, so they
		    // become null once the template part is gone.
		    this.UpdateEffectiveBrushProperties();
			}
    }

  }
}
