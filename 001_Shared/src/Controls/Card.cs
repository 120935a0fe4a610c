using System;
using System.Collections.Generic;

using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Themes;

using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Styling;
using Avalonia.Threading;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents an information containing element with cover, header, body, footer, and thumbnail.
/// </summary>
[TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
[TemplatePart(Name = "PART_ThumbnailPresenter", Type = typeof(ContentPresenter))]
[TemplatePart(Name = "PART_CoverPresenter", Type = typeof(ContentPresenter))]
[TemplatePart(Name = "PART_FooterPresenter", Type = typeof(ContentPresenter))]
[TemplatePart(Name = "PART_HeaderPresenter", Type = typeof(ContentPresenter))]
public class Card : Button {
	/// <summary>
	/// Identifies the <see cref="Cover"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> CoverProperty =
			AvaloniaProperty.Register<Card, object?>(
				nameof(Cover),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="CoverDock"/> property.
	/// </summary>
	public static readonly StyledProperty<Dock> CoverDockProperty =
			AvaloniaProperty.Register<Card, Dock>(
				nameof(CoverDock),
				defaultValue: Dock.Top);

	/// <summary>
	/// Identifies the <see cref="CoverTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> CoverTemplateProperty =
			AvaloniaProperty.Register<Card, IDataTemplate?>(
				nameof(CoverTemplate),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="Description"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> DescriptionProperty =
			AvaloniaProperty.Register<Card, string?>(
				nameof(Description),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="DescriptionTheme"/> property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme?> DescriptionThemeProperty =
			AvaloniaProperty.Register<Card, ControlTheme?>(
				nameof(DescriptionTheme),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="FooterBackground"/> property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> FooterBackgroundProperty =
			AvaloniaProperty.Register<Card, IBrush?>(
				nameof(FooterBackground),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="FooterBorderBrush"/> property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> FooterBorderBrushProperty =
			AvaloniaProperty.Register<Card, IBrush?>(
				nameof(FooterBorderBrush),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="FooterBorderThickness"/> property.
	/// </summary>
	public static readonly StyledProperty<Thickness> FooterBorderThicknessProperty =
			AvaloniaProperty.Register<Card, Thickness>(
				nameof(FooterBorderThickness),
				defaultValue: new Thickness(),
				coerce: (c, v) => (c as Card)?.HasContent ?? true ? v : new Thickness(0));

	/// <summary>
	/// Identifies the <see cref="Footer"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> FooterProperty =
			AvaloniaProperty.Register<Card, object?>(
				nameof(Footer),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="FooterForeground"/> property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> FooterForegroundProperty =
			AvaloniaProperty.Register<Card, IBrush?>(
				nameof(FooterForeground),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="FooterTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> FooterTemplateProperty =
			AvaloniaProperty.Register<Card, IDataTemplate?>(
				nameof(FooterTemplate),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="HasContent"/> property.
	/// </summary>
	public static readonly DirectProperty<Card, bool> HasContentProperty =
			AvaloniaProperty.RegisterDirect<Card, bool>(
				nameof(HasContent),
				getter: x => x.HasContent);

	/// <summary>
	/// Identifies the <see cref="HasFooterSeparation"/> property.
	/// </summary>
	public static readonly DirectProperty<Card, bool> HasFooterSeparationProperty =
			AvaloniaProperty.RegisterDirect<Card, bool>(
				nameof(HasFooterSeparation),
				getter: x => x.HasFooterSeparation);

	/// <summary>
	/// Identifies the <see cref="HasHeaderContent"/> property.
	/// </summary>
	public static readonly DirectProperty<Card, bool> HasHeaderContentProperty =
			AvaloniaProperty.RegisterDirect<Card, bool>(
				nameof(HasHeaderContent),
				getter: x => x.HasHeaderContent);

	/// <summary>
	/// Identifies the <see cref="HasHeaderSeparation"/> property.
	/// </summary>
	public static readonly DirectProperty<Card, bool> HasHeaderSeparationProperty =
			AvaloniaProperty.RegisterDirect<Card, bool>(
				nameof(HasHeaderSeparation),
				getter: x => x.HasHeaderSeparation);

	/// <summary>
	/// Identifies the <see cref="HeaderBackground"/> property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> HeaderBackgroundProperty =
			AvaloniaProperty.Register<Card, IBrush?>(
				nameof(HeaderBackground),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="HeaderBorderBrush"/> property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> HeaderBorderBrushProperty =
			AvaloniaProperty.Register<Card, IBrush?>(
				nameof(HeaderBorderBrush),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="HeaderBorderThickness"/> property.
	/// </summary>
	public static readonly StyledProperty<Thickness> HeaderBorderThicknessProperty =
			AvaloniaProperty.Register<Card, Thickness>(
				nameof(HeaderBorderThickness),
				defaultValue: new Thickness());

	/// <summary>
	/// Identifies the <see cref="Header"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> HeaderProperty =
			AvaloniaProperty.Register<Card, object?>(
				nameof(Header),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="HeaderForeground"/> property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> HeaderForegroundProperty =
			AvaloniaProperty.Register<Card, IBrush?>(
				nameof(HeaderForeground),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="HeaderTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> HeaderTemplateProperty =
			AvaloniaProperty.Register<Card, IDataTemplate?>(
				nameof(HeaderTemplate),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="IsAnimationEnabled"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsAnimationEnabledProperty =
			ThemeProperties.IsAnimationEnabledProperty.AddOwner<Card>();

	/// <summary>
	/// Identifies the <see cref="IsClickEnabled"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsClickEnabledProperty =
			AvaloniaProperty.Register<Card, bool>(
				nameof(IsClickEnabled),
				defaultValue: false,
				coerce: (c, v) => (c as Card)?.Command != null || v);

	/// <summary>
	/// Identifies the <see cref="IsCoverVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsCoverVisibleProperty =
			AvaloniaProperty.Register<Card, bool?>(
				nameof(IsCoverVisible),
				defaultValue: null,
				coerce: (c, v) => c is Card card && v is null ? HasVisibleContent(card.Cover) : v);

	/// <summary>
	/// Identifies the <see cref="IsFooterVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsFooterVisibleProperty =
			AvaloniaProperty.Register<Card, bool?>(
				nameof(IsFooterVisible),
				defaultValue: null,
				coerce: (c, v) => c is Card card && v is null ? HasVisibleContent(card.Footer) : v);

	/// <summary>
	/// Identifies the <see cref="IsHeaderVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsHeaderVisibleProperty =
			AvaloniaProperty.Register<Card, bool?>(
				nameof(IsHeaderVisible),
				defaultValue: null,
				coerce: (c, v) => {
					// A null value means automatic. The header shows when it has content, a
					// visible thumbnail, or a non-empty Title or Description. An explicit true or
					// false is kept as it is.
					if (c is Card card && v is null) {
						// Thumbnail visibility is coerced first so the check below reads its
						// derived value rather than a stale one.
						card.CoerceValue(IsThumbnailVisibleProperty);
						return card.HasHeaderContent || card.IsThumbnailVisible == true || !string.IsNullOrEmpty(card.Description) || !string.IsNullOrEmpty(card.Title);
					}
					return v;
				});

	/// <summary>
	/// Identifies the <see cref="IsShadowEnabled"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsShadowEnabledProperty =
			ShadowChrome.IsShadowEnabledProperty.AddOwner<Card>();

	/// <summary>
	/// Identifies the <see cref="IsThumbnailVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsThumbnailVisibleProperty =
			AvaloniaProperty.Register<Card, bool?>(
				nameof(IsThumbnailVisible),
				defaultValue: null,
				coerce: (c, v) => c is Card card && v is null ? HasVisibleContent(card.Thumbnail) : v);

	/// <summary>
	/// Identifies the <see cref="ShadowColor"/> property.
	/// </summary>
	public static readonly StyledProperty<Color> ShadowColorProperty =
		ShadowChrome.ShadowColorProperty.AddOwner<Card>();

	/// <summary>
	/// Identifies the <see cref="ShadowOpacity"/> property.
	/// </summary>
	public static readonly StyledProperty<double> ShadowOpacityProperty =
		ShadowChrome.ShadowOpacityProperty.AddOwner<Card>();

	/// <summary>
	/// Identifies the <see cref="Thumbnail"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> ThumbnailProperty =
			AvaloniaProperty.Register<Card, object?>(
				nameof(Thumbnail),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="ThumbnailTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> ThumbnailTemplateProperty =
			AvaloniaProperty.Register<Card, IDataTemplate?>(
				nameof(ThumbnailTemplate),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="ThumbnailTheme"/> property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme?> ThumbnailThemeProperty =
			AvaloniaProperty.Register<Card, ControlTheme?>(
				nameof(ThumbnailTheme),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="Title"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> TitleProperty =
			AvaloniaProperty.Register<Card, string?>(
				nameof(Title),
				defaultValue: null);

	/// <summary>
	/// Identifies the <see cref="TitleTheme"/> property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme?> TitleThemeProperty =
			AvaloniaProperty.Register<Card, ControlTheme?>(
				nameof(TitleTheme),
				defaultValue: null);

	// Initializes static members of the class
	static Card() {
		// Override framework metadata
		FocusableProperty.OverrideDefaultValue<Card>(false);

		// Create class handlers
		CommandProperty.Changed.AddClassHandler<Card>((control, _) => control.CoerceValue(IsClickEnabledProperty));
		// Content, footer and header changes all rerun UpdateSeparation, since each one feeds the
		// visibility or separation flags. Cover and Thumbnail changes only re-coerce their own
		// visibility. Border brushes and foregrounds are not listed because separation does not
		// read them.
		ContentProperty.Changed.AddClassHandler<Card>(OnContentPropertyChanged);
		CoverProperty.Changed.AddClassHandler<Card>(OnCoverPropertyChanged);
		ThumbnailProperty.Changed.AddClassHandler<Card>(OnThumbnailPropertyChanged);
		FooterBackgroundProperty.Changed.AddClassHandler<Card>(OnFooterPropertyChanged);
		// A change here reruns UpdateSeparation, which coerces this same property again. That
		// yields the value just stored, so no further change is raised.
		FooterBorderThicknessProperty.Changed.AddClassHandler<Card>(OnFooterPropertyChanged);
		FooterProperty.Changed.AddClassHandler<Card>(OnFooterPropertyChanged);
		FooterTemplateProperty.Changed.AddClassHandler<Card>(OnFooterPropertyChanged);
		DescriptionProperty.Changed.AddClassHandler<Card>(OnHeaderPropertyChanged);
		TitleProperty.Changed.AddClassHandler<Card>(OnHeaderPropertyChanged);
		HeaderBackgroundProperty.Changed.AddClassHandler<Card>(OnHeaderPropertyChanged);
		HeaderBorderThicknessProperty.Changed.AddClassHandler<Card>(OnHeaderPropertyChanged);
		HeaderProperty.Changed.AddClassHandler<Card>(OnHeaderPropertyChanged);
		HeaderTemplateProperty.Changed.AddClassHandler<Card>(OnHeaderPropertyChanged);
	}

	/// <summary>
	/// Backing fields of the read-only direct properties. They are written only through SetAndRaise
	/// in UpdateSeparation, which raises a change only when the value differs.
	/// </summary>
	private bool _hasContent;
	private bool _hasFooterSeparation;
	private bool _hasHeaderContent;
	private bool _hasHeaderSeparation;
	/// <summary>
	/// Presenters whose Child is mirrored into LogicalChildren, keyed by template part name, so
	/// that a later template can detach them.
	/// </summary>
	private readonly Dictionary<string, ContentPresenter> _presenters = [];

	/// <summary>
	/// Initializes a new instance of the <see cref="Card"/> class.
	/// </summary>
	public Card() {
		// Validate license
		AssemblyInfo.Instance.ValidateLicense(this);

		// Coerces the derived properties once at construction. This way IsCoverVisible, for
		// example, reads false rather than null while Cover is unset.
		InitializeCoercion();
	}

	/// <summary>
	/// The order of the thumbnail entry does not matter, since the header coercion coerces it
	/// itself. FooterBorderThickness depends on HasContent, which only UpdateSeparation refreshes,
	/// not this method.
	/// </summary>
	private void InitializeCoercion() {
		CoerceValue(IsClickEnabledProperty);
		CoerceValue(IsCoverVisibleProperty);
		CoerceValue(IsFooterVisibleProperty);
		CoerceValue(IsHeaderVisibleProperty);
		CoerceValue(IsThumbnailVisibleProperty);
		// While HasContent is false, as it is after construction, any footer border thickness
		// coerces to 0 until Content receives a visible value.
		CoerceValue(FooterBorderThicknessProperty);
	}

	/// <summary>
	/// Null is never visible. An empty string is not visible unless allowEmptyString is true. Any
	/// other value counts as visible, including a whitespace string.
	/// </summary>
	private static bool HasVisibleContent(object? value, bool allowEmptyString = false) => value switch {
		string s => allowEmptyString || !string.IsNullOrEmpty(s),
		null => false,
		_ => true,
	};

	/// <summary>
	/// Calling this again after a template change detaches the previous presenter's child from
	/// LogicalChildren and unsubscribes its handler, so no stale child or duplicate subscription
	/// stays behind. When the template has no part of that name, it returns null and the name is
	/// left untracked.
	/// </summary>
	private ContentPresenter? RegisterPresenter(INameScope nameScope, string name) {
		if (_presenters.TryGetValue(name, out ContentPresenter? oldPresenter)) {
			ILogical? oldChild = oldPresenter.Child;
			if (oldChild != null) {
				_ = LogicalChildren.Remove(oldChild);
			}
			oldPresenter.PropertyChanged -= OnPresenterPropertyChanged;
			_presenters.Remove(name);
		}

		ContentPresenter? presenter = nameScope.Find<ContentPresenter>(name);
		if (presenter == null) {
			return null;
		}

		ILogical? child = presenter.Child;
		if (child != null) {
			// The presenter's current child joins the card's logical children. Later replacements
			// are mirrored by OnPresenterPropertyChanged.
			LogicalChildren.Add(child);
		}
		presenter.PropertyChanged += OnPresenterPropertyChanged;
		_presenters[name] = presenter;
		return presenter;
	}

	/// <summary>
	/// Keeps LogicalChildren in step when a tracked presenter replaces its child. The old child is
	/// removed before the new one is added, and a null on either side is skipped.
	/// </summary>
	private void OnPresenterPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e) {
		if (e.Property != ContentPresenter.ChildProperty) {
			return;
		}
		if (e.OldValue is ILogical oldChild) {
			_ = LogicalChildren.Remove(oldChild);
		}
		if (e.NewValue is ILogical newChild) {
			LogicalChildren.Add(newChild);
		}
	}

	private void CoerceCoverVisibility() => CoerceValue(IsCoverVisibleProperty);

	/// <summary>
	/// Recomputes the flags the template binds to. HasContent and HasHeaderContent must be
	/// refreshed before the coercions below, because the IsHeaderVisible coercion reads
	/// HasHeaderContent and the FooterBorderThickness coercion reads HasContent. The separation
	/// flags are then computed from the freshly coerced values.
	/// </summary>
	private void UpdateSeparation() {
		HasContent = HasVisibleContent(Content);
		// An empty string Header counts as no header content, the same as null.
		HasHeaderContent = HasVisibleContent(Header);
		CoerceValue(IsHeaderVisibleProperty);
		CoerceValue(IsFooterVisibleProperty);
		CoerceValue(FooterBorderThicknessProperty);
		bool hasHeaderBottomBorder = HeaderBorderThickness.Bottom > 0;
		// Header separation needs the header to be shown and either a bottom border above zero or
		// any background brush.
		bool hasHeaderSeparation = IsHeaderVisible == true && (hasHeaderBottomBorder || HeaderBackground != null);
		// When the card has no content, this thickness has already been coerced to 0, so this flag
		// is false in that case.
		bool hasFooterTopBorder = FooterBorderThickness.Top > 0;
		bool hasFooterSeparation = IsFooterVisible == true;
		// With body content or a header bottom border above the footer, either a footer top border
		// or a footer background separates it; otherwise only a background counts. For example,
		// Content "Body", a visible footer, FooterBorderThickness (0,1,0,0) and a null
		// FooterBackground give true, while clearing Content gives false.
		if (HasContent || hasHeaderBottomBorder) {
			hasFooterSeparation &= hasFooterTopBorder || FooterBackground != null;
		} else {
			hasFooterSeparation &= FooterBackground != null;
		}
		HasHeaderSeparation = hasHeaderSeparation;
		HasFooterSeparation = hasFooterSeparation;
	}

	private void CoerceThumbnailVisibility() => CoerceValue(IsThumbnailVisibleProperty);

	private static void OnContentPropertyChanged(AvaloniaObject sender, AvaloniaPropertyChangedEventArgs e) {
		if (sender is not Card card) {
			return;
		}
		card.UpdateSeparation();
	}

	private static void OnCoverPropertyChanged(AvaloniaObject sender, AvaloniaPropertyChangedEventArgs e) {
		if (sender is not Card card) {
			return;
		}
		card.CoerceCoverVisibility();
	}

	private static void OnFooterPropertyChanged(AvaloniaObject sender, AvaloniaPropertyChangedEventArgs e) {
		if (sender is not Card card) {
			return;
		}
		card.UpdateSeparation();
	}

	private static void OnHeaderPropertyChanged(AvaloniaObject sender, AvaloniaPropertyChangedEventArgs e) {
		if (sender is not Card card) {
			return;
		}
		card.UpdateSeparation();
	}

	private static void OnThumbnailPropertyChanged(AvaloniaObject sender, AvaloniaPropertyChangedEventArgs e) {
		if (sender is not Card card) {
			return;
		}
		card.CoerceThumbnailVisibility();
	}

	/// <summary>
	/// Gets a value indicating whether there is any content.
	/// </summary>
	internal bool HasContent {
		get => _hasContent;
		private set => SetAndRaise(HasContentProperty, ref _hasContent, value);
	}

	/// <summary>
	/// Gets a value indicating whether the footer has a separation.
	/// </summary>
	internal bool HasFooterSeparation {
		get => _hasFooterSeparation;
		private set => SetAndRaise(HasFooterSeparationProperty, ref _hasFooterSeparation, value);
	}

	/// <summary>
	/// Gets a value indicating whether the header has content.
	/// </summary>
	internal bool HasHeaderContent {
		get => _hasHeaderContent;
		private set => SetAndRaise(HasHeaderContentProperty, ref _hasHeaderContent, value);
	}

	/// <summary>
	/// Gets a value indicating whether the header has a separation.
	/// </summary>
	internal bool HasHeaderSeparation {
		get => _hasHeaderSeparation;
		private set => SetAndRaise(HasHeaderSeparationProperty, ref _hasHeaderSeparation, value);
	}

	/// <summary>
	/// Gets or sets the cover.
	/// </summary>
	[DependsOn(nameof(CoverTemplate))]
	public object? Cover {
		get => GetValue(CoverProperty);
		set => SetValue(CoverProperty, value);
	}

	/// <summary>
	/// Gets or sets the dock for the cover.
	/// </summary>
	public Dock CoverDock {
		get => GetValue(CoverDockProperty);
		set => SetValue(CoverDockProperty, value);
	}

	/// <summary>
	/// Gets or sets the template for the cover.
	/// </summary>
	public IDataTemplate? CoverTemplate {
		get => GetValue(CoverTemplateProperty);
		set => SetValue(CoverTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the description.
	/// </summary>
	public string? Description {
		get => GetValue(DescriptionProperty);
		set => SetValue(DescriptionProperty, value);
	}

	/// <summary>
	/// Gets or sets the description control theme.
	/// </summary>
	public ControlTheme? DescriptionTheme {
		get => GetValue(DescriptionThemeProperty);
		set => SetValue(DescriptionThemeProperty, value);
	}

	/// <summary>
	/// Gets or sets the footer.
	/// </summary>
	[DependsOn(nameof(FooterTemplate))]
	public object? Footer {
		get => GetValue(FooterProperty);
		set => SetValue(FooterProperty, value);
	}

	/// <summary>
	/// Gets or sets the footer background.
	/// </summary>
	public IBrush? FooterBackground {
		get => GetValue(FooterBackgroundProperty);
		set => SetValue(FooterBackgroundProperty, value);
	}

	/// <summary>
	/// Gets or sets the footer border brush.
	/// </summary>
	public IBrush? FooterBorderBrush {
		get => GetValue(FooterBorderBrushProperty);
		set => SetValue(FooterBorderBrushProperty, value);
	}

	/// <summary>
	/// Gets or sets the footer border thickness.
	/// </summary>
	public Thickness FooterBorderThickness {
		get => GetValue(FooterBorderThicknessProperty);
		// Reads 0 whenever the card has no visible content, whatever was assigned. For example,
		// setting (1,1,1,1) on a card whose Content is null or "" reads back as (0,0,0,0).
		set => SetValue(FooterBorderThicknessProperty, value);
	}

	/// <summary>
	/// Gets or sets the footer foreground.
	/// </summary>
	public IBrush? FooterForeground {
		get => GetValue(FooterForegroundProperty);
		set => SetValue(FooterForegroundProperty, value);
	}

	/// <summary>
	/// Gets or sets the template for the footer.
	/// </summary>
	public IDataTemplate? FooterTemplate {
		get => GetValue(FooterTemplateProperty);
		set => SetValue(FooterTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the header.
	/// </summary>
	[DependsOn(nameof(HeaderTemplate))]
	public object? Header {
		get => GetValue(HeaderProperty);
		set => SetValue(HeaderProperty, value);
	}

	/// <summary>
	/// Gets or sets the header background.
	/// </summary>
	public IBrush? HeaderBackground {
		get => GetValue(HeaderBackgroundProperty);
		set => SetValue(HeaderBackgroundProperty, value);
	}

	/// <summary>
	/// Gets or sets the header border brush.
	/// </summary>
	public IBrush? HeaderBorderBrush {
		get => GetValue(HeaderBorderBrushProperty);
		set => SetValue(HeaderBorderBrushProperty, value);
	}

	/// <summary>
	/// Gets or sets the header border thickness.
	/// </summary>
	public Thickness HeaderBorderThickness {
		get => GetValue(HeaderBorderThicknessProperty);
		set => SetValue(HeaderBorderThicknessProperty, value);
	}

	/// <summary>
	/// Gets or sets the header foreground.
	/// </summary>
	public IBrush? HeaderForeground {
		get => GetValue(HeaderForegroundProperty);
		set => SetValue(HeaderForegroundProperty, value);
	}

	/// <summary>
	/// Gets or sets the template for the header.
	/// </summary>
	public IDataTemplate? HeaderTemplate {
		get => GetValue(HeaderTemplateProperty);
		set => SetValue(HeaderTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether animation is enabled.
	/// </summary>
	/// <remarks>
	/// The <see cref="IsAnimationEnabled"/> property supports the framework theme system. Therefore, themes
	/// can change the value of the property with a default value regardless of the locally assigned value.
	///
	/// To prevent a local value assignment from being overwritten by a framework theme default value
	/// and also to determine if a default theme value has been applied to the property, use the
	/// <see cref="ThemeProperties.GetHasThemeDefaultValue"/> method.
	///
	/// Refer to the "Applying Default Themes to Avalonia Property Values" topic for details about
	/// how and why the <see cref="IsAnimationEnabled"/> property can be affected by a theme, as shown below.<br/>
	/// <img src="../images/DefaultThemeState.png"/>
	/// </remarks>
	public bool IsAnimationEnabled {
		get => GetValue(IsAnimationEnabledProperty);
		set => SetValue(IsAnimationEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the card is clickable.
	/// </summary>
	public bool IsClickEnabled {
		get => GetValue(IsClickEnabledProperty);
		// Setting false has no effect while Command is non-null, because the coercion ORs the
		// value with Command != null.
		set => SetValue(IsClickEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the <see cref="Cover"/> is visible.
	/// </summary>
	public bool? IsCoverVisible {
		get => GetValue(IsCoverVisibleProperty);
		// Null selects visibility derived from Cover, and true or false overrides it. For example,
		// Cover "" with IsCoverVisible null reads false.
		set => SetValue(IsCoverVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the <see cref="Footer"/> is visible.
	/// </summary>
	public bool? IsFooterVisible {
		get => GetValue(IsFooterVisibleProperty);
		// Null selects visibility derived from Footer, and true or false overrides it. A null or
		// empty string Footer reads false.
		set => SetValue(IsFooterVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the <see cref="Header"/> is visible.
	/// </summary>
	public bool? IsHeaderVisible {
		get => GetValue(IsHeaderVisibleProperty);
		// Null derives visibility from header content, the thumbnail, Title and Description, as
		// described at the coercion on IsHeaderVisibleProperty.
		set => SetValue(IsHeaderVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the shadow is enabled.
	/// </summary>
	/// <remarks>
	/// The <see cref="IsShadowEnabled"/> property supports the framework theme system. Therefore, themes
	/// can change the value of the property with a default value regardless of the locally assigned value.
	///
	/// To prevent a local value assignment from being overwritten by a framework theme default value
	/// and also to determine if a default theme value has been applied to the property, use the
	/// <see cref="ThemeProperties.GetHasThemeDefaultValue"/> method.
	///
	/// Refer to the "Applying Default Themes to Avalonia Property Values" topic for details about
	/// how and why the <see cref="IsShadowEnabled"/> property can be affected by a theme, as shown below.<br/>
	/// <img src="../images/DefaultThemeState.png"/>
	/// </remarks>
	public bool IsShadowEnabled {
		get => GetValue(IsShadowEnabledProperty);
		set => SetValue(IsShadowEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the <see cref="Thumbnail"/> is visible.
	/// </summary>
	public bool? IsThumbnailVisible {
		get => GetValue(IsThumbnailVisibleProperty);
		// Null selects visibility derived from Thumbnail, and true or false overrides it. Changing
		// this also feeds the automatic header visibility.
		set => SetValue(IsThumbnailVisibleProperty, value);
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		// Derived values are re-coerced on every template application. Each named presenter is
		// then registered again, replacing any tracked from a previous template.
		base.OnApplyTemplate(e);
		InitializeCoercion();
		ContentPresenter? headerPresenter = RegisterPresenter(e.NameScope, "PART_HeaderPresenter");
		_ = RegisterPresenter(e.NameScope, "PART_ThumbnailPresenter");
		_ = RegisterPresenter(e.NameScope, "PART_CoverPresenter");
		_ = RegisterPresenter(e.NameScope, "PART_FooterPresenter");
		// The header MaxLines change applies only to cards without body content.
		if (HasContent) {
			return;
		}
		// Only a header presenter whose MaxLines is still 0 is changed; a value coming from the
		// template or a style is kept. The assignment is queued on the UI thread, so it runs after
		// this template pass rather than during it.
		if (headerPresenter is { MaxLines: 0 }) {
			_ = Dispatcher.UIThread.InvokeAsync(() => headerPresenter.MaxLines = 999);
		}
	}

	/// <inheritdoc/>
	protected override void OnClick() {
		// Click and Command execution happen only when IsClickEnabled is true. Because a non-null
		// Command coerces IsClickEnabled to true, a card with a Command always responds.
		if (IsClickEnabled) {
			base.OnClick();
		}
	}

	/// <summary>
	/// Creates an automation peer for a framework element.
	/// </summary>
	protected override AutomationPeer OnCreateAutomationPeer() => new CardAutomationPeer(this);

	/// <summary>
	/// Gets or sets the shadow color.
	/// </summary>
	/// <remarks>
	/// The <see cref="ShadowColor"/> property defines the color of the shadow, with the opacity
	/// value determined by the <see cref="ShadowChrome.ShadowOpacity"/> attached property. This
	/// property also supports the framework theme system, which allows theme changes to override the
	/// local values with a default theme value.
	///
	/// To check for a default theme value or prevent a local value
	/// assignment from being overwritten by a framework theme value, use the <see cref="ThemeProperties.GetHasThemeDefaultValue"/>
	/// method to determine if a default theme value has been applied to the property.
	///
	/// Refer to the "Applying Default Themes to Avalonia Property Values" topic for details about
	/// how and why the <see cref="ShadowColor"/> property can be affected by a theme, as shown below.<br/>
	/// <img src="../images/DefaultThemeState.png"/>
	/// </remarks>
	public Color ShadowColor {
		get => GetValue(ShadowColorProperty);
		set => SetValue(ShadowColorProperty, value);
	}

	/// <summary>
	/// Gets or sets the shadow opacity.
	/// </summary>
	/// <remarks>
	/// The <see cref="ShadowOpacity"/> property defines the opacity of the shadow. This property
	/// supports the framework theme system, which allows theme changes to override the local values with a default
	/// theme value.
	///
	/// To check for a default theme value or prevent a local value assignment from
	/// being overwritten by a framework theme default value, use the <see cref="ThemeProperties.GetHasThemeDefaultValue"/> method.
	///
	/// Refer to the "Applying Default Themes to Avalonia Property Values" topic for details about
	/// how and why the <see cref="ShadowOpacity"/> property can be affected by a theme, as shown below.<br/>
	/// <img src="../images/DefaultThemeState.png"/>
	/// </remarks>
	public double ShadowOpacity {
		get => GetValue(ShadowOpacityProperty);
		set => SetValue(ShadowOpacityProperty, value);
	}

	/// <summary>
	/// Gets or sets the thumbnail.
	/// </summary>
	[DependsOn(nameof(ThumbnailTemplate))]
	public object? Thumbnail {
		get => GetValue(ThumbnailProperty);
		set => SetValue(ThumbnailProperty, value);
	}

	/// <summary>
	/// Gets or sets the template for the thumbnail.
	/// </summary>
	public IDataTemplate? ThumbnailTemplate {
		get => GetValue(ThumbnailTemplateProperty);
		set => SetValue(ThumbnailTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the thumbnail control theme.
	/// </summary>
	public ControlTheme? ThumbnailTheme {
		get => GetValue(ThumbnailThemeProperty);
		set => SetValue(ThumbnailThemeProperty, value);
	}

	/// <summary>
	/// Gets or sets the title.
	/// </summary>
	public string? Title {
		get => GetValue(TitleProperty);
		set => SetValue(TitleProperty, value);
	}

	/// <summary>
	/// Gets or sets the title theme.
	/// </summary>
	public ControlTheme? TitleTheme {
		get => GetValue(TitleThemeProperty);
		set => SetValue(TitleThemeProperty, value);
	}

	/// <inheritdoc />
	public override string ToString() => $"{GetType().FullName}[Title='{Title}']";
}
