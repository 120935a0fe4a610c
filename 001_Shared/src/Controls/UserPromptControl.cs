using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a general purpose prompt for user decisions and information.
/// </summary>
[PseudoClasses(":error", ":information", ":question", ":warning")]
[PseudoClasses(":checked")]
[PseudoClasses(":expanded")]
[TemplatePart(Name = "PART_ButtonItemsControl", Type = typeof(UserPromptButtonItemsControl))]
public partial class UserPromptControl : HeaderedContentControl {
	#region Static Fields

	/// <summary>
	/// May be null; every use goes through the null-conditional operator.
	/// </summary>
	private static readonly Logger? _logger = Logger.Get(LogCategories.Controls, typeof(UserPromptControl), nameof(UserPromptControl));

	#endregion

	#region Fields

	/// <summary>
	/// Set on the first focus event so that OnGotFocus acts only once.
	/// </summary>
	private bool _hasFocusGrabbed;
	private ICommand? _setResultCommand;

	private EventHandler<UserPromptResponseEventArgs>? _respondingHandler;
	private UserPromptButtonItemsControl? _buttonItemsControl;
	private bool _canExpand;
	private bool _hasAlignedHeader;
	private bool _hasCheckBoxContent;
	private bool _hasExpandedInformationContent;
	private bool _hasFooter;
	private bool _hasHeader;

	#endregion

	#region Avalonia Properties

	public static readonly AttachedProperty<string> ButtonClipboardTextProperty;
	public static readonly StyledProperty<string?> ButtonItemsClipboardTextProperty;
	public static readonly StyledProperty<HorizontalAlignment> ButtonItemsHorizontalAlignmentProperty;
	public static readonly StyledProperty<IEnumerable?> ButtonItemsProperty;
	public static readonly AttachedProperty<MessageBoxResult> ButtonResultProperty;
	public static readonly StyledProperty<ControlTheme> ButtonThemeProperty;
	public static readonly DirectProperty<UserPromptControl, bool> CanExpandProperty;
	public static readonly StyledProperty<string?> CheckBoxContentClipboardTextProperty;
	public static readonly StyledProperty<object?> CheckBoxContentProperty;
	public static readonly StyledProperty<IDataTemplate?> CheckBoxContentTemplateProperty;
	public static readonly StyledProperty<MessageBoxResult?> CloseResultProperty;
	public static readonly StyledProperty<string?> ContentClipboardTextProperty;
	public static readonly StyledProperty<double> ContentMaxHeightProperty;
	public static readonly StyledProperty<double> ContentMaxWidthProperty;
	public static readonly StyledProperty<string?> DefaultButtonClassesProperty;
	public static readonly StyledProperty<MessageBoxResult> DefaultResultProperty;
	public static readonly StyledProperty<int> ElevationProperty;
	public static readonly StyledProperty<string?> ExpandedInformationCollapsedHeaderTextProperty;
	public static readonly StyledProperty<string?> ExpandedInformationContentClipboardTextProperty;
	public static readonly StyledProperty<object?> ExpandedInformationContentProperty;
	public static readonly StyledProperty<IDataTemplate?> ExpandedInformationContentTemplateProperty;
	public static readonly StyledProperty<string?> ExpandedInformationExpandedHeaderTextProperty;
	public static readonly StyledProperty<string?> FooterClipboardTextProperty;
	public static readonly StyledProperty<object?> FooterIconProperty;
	public static readonly StyledProperty<IDataTemplate?> FooterIconTemplateProperty;

	[EditorBrowsable(EditorBrowsableState.Never)]
	[Obsolete("Use 'FooterIconProperty' instead.")]
	[Browsable(false)]
	public static readonly DirectProperty<UserPromptControl, IImage?> FooterImageSourceProperty;

	public static readonly StyledProperty<object?> FooterProperty;
	public static readonly StyledProperty<IDataTemplate?> FooterTemplateProperty;
	public static readonly DirectProperty<UserPromptControl, bool> HasAlignedHeaderProperty;
	public static readonly DirectProperty<UserPromptControl, bool> HasCheckBoxContentProperty;
	public static readonly DirectProperty<UserPromptControl, bool> HasExpandedInformationContentProperty;

	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Obsolete("Use 'IsFooterIconVisibleProperty' instead.")]
	public static readonly DirectProperty<UserPromptControl, bool> HasFooterImageProperty;

	public static readonly DirectProperty<UserPromptControl, bool> HasFooterProperty;
	public static readonly DirectProperty<UserPromptControl, bool> HasHeaderProperty;

	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	[Obsolete("Use 'IsStatusIconVisibleProperty' instead.")]
	public static readonly DirectProperty<UserPromptControl, bool> HasStatusImageProperty;

	public static readonly StyledProperty<IBrush?> HeaderBackgroundProperty;
	public static readonly StyledProperty<IBrush?> HeaderBorderBrushProperty;
	public static readonly StyledProperty<Thickness> HeaderBorderThicknessProperty;
	public static readonly StyledProperty<string?> HeaderClipboardTextProperty;
	public static readonly StyledProperty<double> HeaderFontSizeProperty;
	public static readonly StyledProperty<IBrush?> HeaderForegroundProperty;
	public static readonly StyledProperty<object?> HelpCommandParameterProperty;
	public static readonly StyledProperty<ICommand?> HelpCommandProperty;
	public static readonly StyledProperty<ScrollBarVisibility> HorizontalScrollBarVisibilityProperty;
	public static readonly StyledProperty<bool> IsAnimationEnabledProperty;
	public static readonly StyledProperty<bool> IsCheckedProperty;
	public static readonly StyledProperty<bool> IsExpandedProperty;
	public static readonly StyledProperty<bool?> IsFooterIconVisibleProperty;
	public static readonly StyledProperty<bool> IsShadowEnabledProperty;
	public static readonly StyledProperty<bool?> IsStatusIconVisibleProperty;
	public static readonly StyledProperty<object?> ResultProperty;
	public static readonly StyledProperty<Color> ShadowColorProperty;
	public static readonly StyledProperty<double> ShadowOpacityProperty;
	public static readonly StyledProperty<MessageBoxButtons> StandardButtonsProperty;
	public static readonly StyledProperty<MessageBoxImage> StandardStatusIconProperty;

	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Obsolete("Use 'StandardStatusIconProperty' instead.")]
	public static readonly DirectProperty<UserPromptControl, MessageBoxImage> StandardStatusImageProperty;

	public static readonly StyledProperty<object?> StatusIconProperty;
	public static readonly StyledProperty<IDataTemplate?> StatusIconTemplateProperty;

	[Obsolete("Use 'StatusIconProperty' instead.")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public static readonly DirectProperty<UserPromptControl, IImage?> StatusImageSourceProperty;

	public static readonly StyledProperty<IBrush?> TrayBackgroundProperty;
	public static readonly StyledProperty<IBrush?> TrayForegroundProperty;
	public static readonly StyledProperty<ScrollBarVisibility> VerticalScrollBarVisibilityProperty;

	#endregion

	#region Events
	public event EventHandler<UserPromptResponseEventArgs>? Responding {
		add => _respondingHandler += value;
		remove => _respondingHandler -= value;
	}
	#endregion

	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="UserPromptControl"/> class.
	/// </summary>
	public UserPromptControl() {
		QuaneniaSoftware.Properties.Fundamentals.AssemblyInfo.Instance.ValidateLicense(this);

		this.GotFocus += OnGotFocus;
		// Applies the derived defaults at construction; OnApplyTemplate repeats this once the
		// template exists.
		CoerceValues();
	}

	#endregion

	#region Properties

	/// <summary>
	/// Gets or sets the button items.
	/// </summary>
	public IEnumerable? ButtonItems {
		get => GetValue(ButtonItemsProperty);
		set => SetValue(ButtonItemsProperty, value);
	}

	/// <summary>
	/// Gets or sets the text of the button items used for clipboard content.
	/// </summary>
	public string? ButtonItemsClipboardText {
		get => GetValue(ButtonItemsClipboardTextProperty);
		set => SetValue(ButtonItemsClipboardTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the horizontal alignment of the button items.
	/// </summary>
	public HorizontalAlignment ButtonItemsHorizontalAlignment {
		get => GetValue(ButtonItemsHorizontalAlignmentProperty);
		set => SetValue(ButtonItemsHorizontalAlignmentProperty, value);
	}

	/// <summary>
	/// Gets or sets the theme used for buttons.
	/// This is an avalonia property.
	/// </summary>
	public ControlTheme ButtonTheme {
		get => GetValue(ButtonThemeProperty);
		set => SetValue(ButtonThemeProperty, value);
	}

	/// <summary>
	/// Gets whether the expanded information can be expanded.
	/// </summary>
	public bool CanExpand {
		get => _canExpand;
		private set => SetAndRaise(CanExpandProperty, ref _canExpand, value);
	}

	/// <summary>
	/// Gets or sets the content of the check box.
	/// </summary>
	public object? CheckBoxContent {
		get => GetValue(CheckBoxContentProperty);
		set => SetValue(CheckBoxContentProperty, value);
	}

	/// <summary>
	/// Gets or sets the template of the check box content.
	/// </summary>
	public IDataTemplate? CheckBoxContentTemplate {
		get => GetValue(CheckBoxContentTemplateProperty);
		set => SetValue(CheckBoxContentTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the text of the check box content used for clipboard content.
	/// </summary>
	public string? CheckBoxContentClipboardText {
		get => GetValue(CheckBoxContentClipboardTextProperty);
		set => SetValue(CheckBoxContentClipboardTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the result used when the prompt is closed without a button.
	/// </summary>
	public MessageBoxResult? CloseResult {
		get => GetValue(CloseResultProperty);
		set => SetValue(CloseResultProperty, value);
	}

	/// <summary>
	/// Gets or sets the text of the content used for clipboard content.
	/// </summary>
	public string? ContentClipboardText {
		get => GetValue(ContentClipboardTextProperty);
		set => SetValue(ContentClipboardTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum height of the content.
	/// </summary>
	public double ContentMaxHeight {
		get => GetValue(ContentMaxHeightProperty);
		set => SetValue(ContentMaxHeightProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum width of the content.
	/// </summary>
	public double ContentMaxWidth {
		get => GetValue(ContentMaxWidthProperty);
		set => SetValue(ContentMaxWidthProperty, value);
	}

	/// <summary>
	/// Gets or sets the classes applied to the default button.
	/// </summary>
	public string? DefaultButtonClasses {
		get => GetValue(DefaultButtonClassesProperty);
		set => SetValue(DefaultButtonClassesProperty, value);
	}

	/// <summary>
	/// Gets or sets the default result.
	/// </summary>
	public MessageBoxResult DefaultResult {
		get => GetValue(DefaultResultProperty);
		set => SetValue(DefaultResultProperty, value);
	}

	/// <summary>
	/// Gets or sets the elevation.
	/// </summary>
	public int Elevation {
		get => GetValue(ElevationProperty);
		set => SetValue(ElevationProperty, value);
	}

	/// <summary>
	/// Gets or sets the header text of the expanded information while collapsed.
	/// </summary>
	public string? ExpandedInformationCollapsedHeaderText {
		get => GetValue(ExpandedInformationCollapsedHeaderTextProperty);
		set => SetValue(ExpandedInformationCollapsedHeaderTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the expanded information content.
	/// </summary>
	public object? ExpandedInformationContent {
		get => GetValue(ExpandedInformationContentProperty);
		set => SetValue(ExpandedInformationContentProperty, value);
	}

	/// <summary>
	/// Gets or sets the text of the expanded information content used for clipboard content.
	/// </summary>
	public string? ExpandedInformationContentClipboardText {
		get => GetValue(ExpandedInformationContentClipboardTextProperty);
		set => SetValue(ExpandedInformationContentClipboardTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the template of the expanded information content.
	/// </summary>
	public IDataTemplate? ExpandedInformationContentTemplate {
		get => GetValue(ExpandedInformationContentTemplateProperty);
		set => SetValue(ExpandedInformationContentTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the header text of the expanded information while expanded.
	/// </summary>
	public string? ExpandedInformationExpandedHeaderText {
		get => GetValue(ExpandedInformationExpandedHeaderTextProperty);
		set => SetValue(ExpandedInformationExpandedHeaderTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the footer.
	/// </summary>
	public object? Footer {
		get => GetValue(FooterProperty);
		set => SetValue(FooterProperty, value);
	}

	/// <summary>
	/// Gets or sets the text of the footer used for clipboard content.
	/// </summary>
	public string? FooterClipboardText {
		get => GetValue(FooterClipboardTextProperty);
		set => SetValue(FooterClipboardTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the footer icon.
	/// </summary>
	public object? FooterIcon {
		get => GetValue(FooterIconProperty);
		set => SetValue(FooterIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the template of the footer icon.
	/// </summary>
	public IDataTemplate? FooterIconTemplate {
		get => GetValue(FooterIconTemplateProperty);
		set => SetValue(FooterIconTemplateProperty, value);
	}

	[Obsolete("Use 'FooterIcon' instead.")]
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public IImage? FooterImageSource {
		// Shares storage with FooterIcon and reads null when the icon is not an IImage.
		get => GetValue(FooterIconProperty) as IImage;
		set => SetValue(FooterIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the template of the footer.
	/// </summary>
	public IDataTemplate? FooterTemplate {
		get => GetValue(FooterTemplateProperty);
		set => SetValue(FooterTemplateProperty, value);
	}

	/// <summary>
	/// Gets whether the header is displayed in an aligned area.
	/// </summary>
	public bool HasAlignedHeader {
		get => _hasAlignedHeader;
		private set => SetAndRaise(HasAlignedHeaderProperty, ref _hasAlignedHeader, value);
	}

	/// <summary>
	/// Gets whether check box content is defined.
	/// </summary>
	public bool HasCheckBoxContent {
		get => _hasCheckBoxContent;
		private set => SetAndRaise(HasCheckBoxContentProperty, ref _hasCheckBoxContent, value);
	}

	/// <summary>
	/// Gets whether expanded information content is defined.
	/// </summary>
	public bool HasExpandedInformationContent {
		get => _hasExpandedInformationContent;
		private set => SetAndRaise(HasExpandedInformationContentProperty, ref _hasExpandedInformationContent, value);
	}

	/// <summary>
	/// Gets whether a footer is defined.
	/// </summary>
	public bool HasFooter {
		get => _hasFooter;
		private set => SetAndRaise(HasFooterProperty, ref _hasFooter, value);
	}

	[Browsable(false)]
	[Obsolete("Use 'IsFooterIconVisible' instead.")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public bool HasFooterImage => IsFooterIconVisible.GetValueOrDefault();

	/// <summary>
	/// Gets whether a header is defined.
	/// </summary>
	internal bool HasHeader {
		get => _hasHeader;
		private set => SetAndRaise(HasHeaderProperty, ref _hasHeader, value);
	}

	[Obsolete("Use 'IsStatusIconVisible' instead.")]
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public bool HasStatusImage => IsStatusIconVisible.GetValueOrDefault();

	/// <summary>
	/// Gets or sets the background of the header.
	/// </summary>
	public IBrush? HeaderBackground {
		get => GetValue(HeaderBackgroundProperty);
		set => SetValue(HeaderBackgroundProperty, value);
	}

	/// <summary>
	/// Gets or sets the border brush of the header.
	/// </summary>
	public IBrush? HeaderBorderBrush {
		get => GetValue(HeaderBorderBrushProperty);
		set => SetValue(HeaderBorderBrushProperty, value);
	}

	/// <summary>
	/// Gets or sets the border thickness of the header.
	/// </summary>
	public Thickness HeaderBorderThickness {
		get => GetValue(HeaderBorderThicknessProperty);
		set => SetValue(HeaderBorderThicknessProperty, value);
	}

	/// <summary>
	/// Gets or sets the text of the header used for clipboard content.
	/// </summary>
	public string? HeaderClipboardText {
		get => GetValue(HeaderClipboardTextProperty);
		set => SetValue(HeaderClipboardTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the font size of the header.
	/// </summary>
	public double HeaderFontSize {
		get => GetValue(HeaderFontSizeProperty);
		set => SetValue(HeaderFontSizeProperty, value);
	}

	/// <summary>
	/// Gets or sets the foreground of the header.
	/// </summary>
	public IBrush? HeaderForeground {
		get => GetValue(HeaderForegroundProperty);
		set => SetValue(HeaderForegroundProperty, value);
	}

	/// <summary>
	/// Gets or sets the command executed by the help button.
	/// </summary>
	public ICommand? HelpCommand {
		get => GetValue(HelpCommandProperty);
		set => SetValue(HelpCommandProperty, value);
	}

	/// <summary>
	/// Gets or sets the parameter of the help command.
	/// </summary>
	public object? HelpCommandParameter {
		get => GetValue(HelpCommandParameterProperty);
		set => SetValue(HelpCommandParameterProperty, value);
	}

	/// <summary>
	/// Gets or sets the horizontal scroll bar visibility.
	/// </summary>
	public ScrollBarVisibility HorizontalScrollBarVisibility {
		get => GetValue(HorizontalScrollBarVisibilityProperty);
		set => SetValue(HorizontalScrollBarVisibilityProperty, value);
	}

	/// <summary>
	/// Gets or sets whether animation is enabled.
	/// </summary>
	public bool IsAnimationEnabled {
		get => GetValue(IsAnimationEnabledProperty);
		set => SetValue(IsAnimationEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the check box is checked.
	/// </summary>
	public bool IsChecked {
		get => GetValue(IsCheckedProperty);
		set => SetValue(IsCheckedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the expanded information is expanded.
	/// </summary>
	public bool IsExpanded {
		get => GetValue(IsExpandedProperty);
		set => SetValue(IsExpandedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the footer icon is visible.
	/// </summary>
	public bool? IsFooterIconVisible {
		get => GetValue(IsFooterIconVisibleProperty);
		set => SetValue(IsFooterIconVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the shadow is enabled.
	/// </summary>
	public bool IsShadowEnabled {
		get => GetValue(IsShadowEnabledProperty);
		set => SetValue(IsShadowEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the status icon is visible.
	/// </summary>
	public bool? IsStatusIconVisible {
		get => GetValue(IsStatusIconVisibleProperty);
		set => SetValue(IsStatusIconVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets the result.
	/// </summary>
	public object? Result {
		get => GetValue(ResultProperty);
		set => SetValue(ResultProperty, value);
	}

	/// <summary>
	/// Gets or sets the shadow color.
	/// </summary>
	public Color ShadowColor {
		get => GetValue(ShadowColorProperty);
		set => SetValue(ShadowColorProperty, value);
	}

	/// <summary>
	/// Gets or sets the shadow opacity.
	/// </summary>
	public double ShadowOpacity {
		get => GetValue(ShadowOpacityProperty);
		set => SetValue(ShadowOpacityProperty, value);
	}

	/// <summary>
	/// Gets or sets the standard buttons.
	/// </summary>
	public MessageBoxButtons StandardButtons {
		get => GetValue(StandardButtonsProperty);
		set => SetValue(StandardButtonsProperty, value);
	}

	/// <summary>
	/// Gets or sets the status icon.
	/// </summary>
	public object? StatusIcon {
		get => GetValue(StatusIconProperty);
		set => SetValue(StatusIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the template of the status icon.
	/// </summary>
	public IDataTemplate? StatusIconTemplate {
		get => GetValue(StatusIconTemplateProperty);
		set => SetValue(StatusIconTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the standard status icon.
	/// </summary>
	public MessageBoxImage StandardStatusIcon {
		get => GetValue(StandardStatusIconProperty);
		set => SetValue(StandardStatusIconProperty, value);
	}

	[Browsable(false)]
	[Obsolete("Use 'StandardStatusIcon' instead.")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public MessageBoxImage StandardStatusImage {
		// Reads and writes StandardStatusIcon.
		get => GetValue(StandardStatusIconProperty);
		set => SetValue(StandardStatusIconProperty, value);
	}

	[Obsolete("Use 'StatusIcon' instead.")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public IImage? StatusImageSource {
		// Shares storage with StatusIcon and reads null when the icon is not an IImage.
		get => GetValue(StatusIconProperty) as IImage;
		set => SetValue(StatusIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the background of the tray.
	/// </summary>
	public IBrush? TrayBackground {
		get => GetValue(TrayBackgroundProperty);
		set => SetValue(TrayBackgroundProperty, value);
	}

	/// <summary>
	/// Gets or sets the foreground of the tray.
	/// </summary>
	public IBrush? TrayForeground {
		get => GetValue(TrayForegroundProperty);
		set => SetValue(TrayForegroundProperty, value);
	}

	/// <summary>
	/// Gets or sets the vertical scroll bar visibility.
	/// </summary>
	public ScrollBarVisibility VerticalScrollBarVisibility {
		get => GetValue(VerticalScrollBarVisibilityProperty);
		set => SetValue(VerticalScrollBarVisibilityProperty, value);
	}

	/// <summary>
	/// Gets the resolved result value.
	/// </summary>
	internal MessageBoxResult? ResultResolved {
		// Maps Result to a MessageBoxResult. Null stays null, an enum value passes through, an int
		// is cast without a range check, and anything else is parsed from its ToString text by
		// member name or number. Parsing is case-sensitive, so "Cancel" resolves but "cancel"
		// gives None. None here means unrecognised, while null means no result.
		get {
			if (this.Result == null)
				return null;

			if (this.Result is MessageBoxResult messageBoxResult)
				return messageBoxResult;

			if (this.Result is int value)
				return (MessageBoxResult)value;

			var isParsed = Enum.TryParse<MessageBoxResult>(this.Result.ToString(), out var parsedResult);
			if (isParsed)
				return parsedResult;

			return MessageBoxResult.None;
		}
	}

	/// <summary>
	/// Gets the command that can be used to set the result.
	/// </summary>
	internal ICommand SetResultCommand => _setResultCommand ??= new DelegateCommand<object?>(param => Result = param, param => param != null);

	/// <summary>
	/// Gets a value indicating whether the close is allowed.
	/// </summary>
	internal bool IsCloseAllowed => (CloseResult.GetValueOrDefault() != MessageBoxResult.None) || ((ButtonItems is not null) && (ButtonItems.OfType<object>().Count() == 0));

	/// <summary>
	/// Gets or sets the control that displays the button items.
	/// </summary>
	private UserPromptButtonItemsControl? ButtonItemsControl {
		get => _buttonItemsControl;
		set => _buttonItemsControl = value;
	}

	#endregion

	#region Public Static Methods

	/// <summary>
	/// Gets the value of the <see cref="ButtonClipboardTextProperty"/> attached property for button items.
	/// </summary>
	/// <param name="obj">The object on which the property value is queried.</param>
	/// <returns>The value of the <see cref="ButtonClipboardTextProperty"/> property for the object.</returns>
	public static string GetButtonClipboardText(AvaloniaObject obj) {
		if (obj == null)
			throw new ArgumentNullException(nameof(obj));

		return obj.GetValue(ButtonClipboardTextProperty);
	}

	/// <summary>
	/// Sets the value of the <see cref="ButtonClipboardTextProperty"/> attached property for button items.
	/// </summary>
	/// <param name="obj">The object to which the property is written.</param>
	/// <param name="value">The value of the <see cref="ButtonClipboardTextProperty"/> property for the object.</param>
	public static void SetButtonClipboardText(AvaloniaObject obj, string value) {
		if (obj == null)
			throw new ArgumentNullException(nameof(obj));

		obj.SetValue(ButtonClipboardTextProperty, value);
	}

	/// <summary>
	/// Gets the value of the <see cref="ButtonResultProperty"/> attached property for button items.
	/// </summary>
	/// <param name="obj">The object on which the property value is queried.</param>
	/// <returns>The value of the <see cref="ButtonResultProperty"/> property for the object.</returns>
	public static MessageBoxResult GetButtonResult(AvaloniaObject obj) {
		if (obj == null)
			throw new ArgumentNullException(nameof(obj));

		return obj.GetValue(ButtonResultProperty);
	}

	/// <summary>
	/// Sets the value of the <see cref="ButtonResultProperty"/> attached property for button items.
	/// </summary>
	/// <param name="obj">The object to which the property is written.</param>
	/// <param name="value">The value of the <see cref="ButtonResultProperty"/> property for the object.</param>
	public static void SetButtonResult(AvaloniaObject obj, MessageBoxResult value) {
		if (obj == null)
			throw new ArgumentNullException(nameof(obj));

		obj.SetValue(ButtonResultProperty, value);
	}
	#endregion

	#region Protected Functions

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		// The template has to provide PART_ButtonItemsControl, as the TemplatePart attribute
		// declares.
		ButtonItemsControl = e.NameScope.Get<UserPromptButtonItemsControl>("PART_ButtonItemsControl");

		ILogical? buttonItemsControl = ButtonItemsControl;
		if (buttonItemsControl is not null)
			LogicalChildren.Add(buttonItemsControl);

		CoerceValues();
	}

	/// <summary>
	/// Returns class-specific <see cref="AutomationPeer"/> implementations for the automation infrastructure.
	/// </summary>
	/// <returns>The class-specific <see cref="AutomationPeer"/> subclass to return.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() => new UserPromptControlAutomationPeer(this);
	#endregion

	#region Internal Methods

	/// <summary>
	/// Copies descriptive content for the user prompt to the clipboard.
	/// </summary>
	/// <param name="title">The title that was used to display the prompt.</param>
	internal void CopyToClipboard(string title) {
		// Format text contents
		var separator = new string('-', 27);
		// Sections are separated by lines of 27 dashes. Title, content and buttons are always
		// written; header, check box, footer and expanded information only when present. The check
		// box line reads "[X]  text" when checked and "[ ]  text" otherwise.
		var builder = new StringBuilder()
			.AppendLine(separator)
			.AppendLine(title);

		// Header
		if (HasHeader)
			builder
				.AppendLine(separator)
				.AppendLine(HeaderClipboardText);

		// Content and buttons
		builder
			.AppendLine(separator)
			.AppendLine(ContentClipboardText)
			.AppendLine(separator)
			.AppendLine(ButtonItemsClipboardText);

		// CheckBox content
		if (HasCheckBoxContent)
			builder
				.AppendLine(separator)
				.AppendLine($"[{(IsChecked ? "X" : " ")}]  {CheckBoxContentClipboardText}");

		// Footer
		if (HasFooter)
			builder
				.AppendLine(separator)
				.AppendLine(FooterClipboardText);

		// Expanded information content
		if (HasExpandedInformationContent)
			builder
				.AppendLine(separator)
				.AppendLine(ExpandedInformationContentClipboardText);

		try {
			// Without a top level or a clipboard nothing is copied. Exceptions are logged and not
			// rethrown.
			var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
			if (clipboard is not null)
				clipboard.SetTextAsync(builder.ToString());

		} catch(Exception ex) {
			_logger?.LogError(ex, "Error copying text to the clipboard.");
		}
	}

	/// <summary>
	/// Detects the default button and focuses it.
	/// </summary>
	internal void DetectAndFocusDefaultButton() {
		// -1 means no preferred button. A button with IsDefault wins over one matching
		// DefaultResult, and only Button items are considered. The index comes from the full item
		// list, non-buttons included, so it lines up with the container index.
		var initialFocusIndex = -1;

		// Prefer a button flagged as default, otherwise the button with the default result
		var buttons = ButtonItems?.OfType<Button>();
		if (buttons is not null) {
			var defaultButton = buttons.FirstOrDefault(x => x.IsDefault);
			if ((defaultButton is null) && (DefaultResult != MessageBoxResult.None))
				defaultButton = buttons.FirstOrDefault(x => GetButtonResult(x) == DefaultResult);

			if ((defaultButton is not null) && (ButtonItems is not null))
				initialFocusIndex = ButtonItems.OfType<object>().ToList().IndexOf(defaultButton);
		}

		// Posted to the dispatcher so focus moves after the current event completes. Focus is
		// forced only when a default button was found, so it then goes to that button or nowhere.
		_ = Dispatcher.UIThread.InvokeAsync(() => this.SwitchFocus(initialFocusIndex, isForced: initialFocusIndex != -1));
	}

	/// <summary>
	/// Removes access key markers from the specified text.
	/// </summary>
	/// <param name="text">The text to process.</param>
	/// <returns>The text without access key markers.</returns>
	internal static string? RemoveMnemonics(string? text)
		=> text?.Replace("__", "<<ESCAPED>>").Replace("_", string.Empty).Replace("<<ESCAPED>>", "_");

	#endregion

	#region Private Methods

	/// <summary>
	/// Runs in the constructor and again after the template is applied. ButtonItems is coerced
	/// ahead of CloseResult because the close result is derived from the buttons.
	/// </summary>
	private void CoerceValues() {
		CoerceValue(ButtonItemsClipboardTextProperty);
		CoerceValue(ButtonItemsProperty);
		CoerceValue(CloseResultProperty);
		CoerceValue(ContentClipboardTextProperty);
		CoerceValue(ExpandedInformationContentClipboardTextProperty);
		CoerceValue(ExpandedInformationContentProperty);
		CoerceValue(FooterClipboardTextProperty);
		CoerceValue(FooterProperty);
		CoerceValue(HeaderClipboardTextProperty);
		CoerceValue(HeaderProperty);
		CoerceValue(CheckBoxContentClipboardTextProperty);
		CoerceValue(CheckBoxContentProperty);
		CoerceValue(IsFooterIconVisibleProperty);
		CoerceValue(IsStatusIconVisibleProperty);
		CoerceValue(StatusIconProperty);
	}

	private static void RegisterClassHandlers() {
		ExpandedInformationCollapsedHeaderTextProperty.Changed.AddClassHandler<UserPromptControl>(UpdateCanExpand);
		ExpandedInformationExpandedHeaderTextProperty.Changed.AddClassHandler<UserPromptControl>(UpdateCanExpand);

		HeaderBackgroundProperty.Changed.AddClassHandler<UserPromptControl>(UpdateHasAlignedHeader);
		HeaderBorderBrushProperty.Changed.AddClassHandler<UserPromptControl>(UpdateHasAlignedHeader);
		HeaderForegroundProperty.Changed.AddClassHandler<UserPromptControl>(UpdateHasAlignedHeader);

		HelpCommandParameterProperty.Changed.AddClassHandler<UserPromptControl>(OnHelpCommandPropertyChanged);
		HelpCommandProperty.Changed.AddClassHandler<UserPromptControl>(OnHelpCommandPropertyChanged);

		DefaultResultProperty.Changed.AddClassHandler<UserPromptControl>(OnDefaultResultPropertyChanged);
		DefaultButtonClassesProperty.Changed.AddClassHandler<UserPromptControl>(OnDefaultResultPropertyChanged);

		ButtonItemsProperty.Changed.AddClassHandler<UserPromptControl>(OnButtonItemsPropertyChanged);
		CheckBoxContentProperty.Changed.AddClassHandler<UserPromptControl>(OnCheckBoxContentPropertyChanged);
		ExpandedInformationContentProperty.Changed.AddClassHandler<UserPromptControl>(OnExpandedInformationContentPropertyChanged);
		FooterIconProperty.Changed.AddClassHandler<UserPromptControl>(OnFooterIconPropertyChanged);
		FooterProperty.Changed.AddClassHandler<UserPromptControl>(OnFooterPropertyChanged);
		HeaderProperty.Changed.AddClassHandler<UserPromptControl>(OnHeaderPropertyChanged);
		StandardButtonsProperty.Changed.AddClassHandler<UserPromptControl>(OnStandardButtonsPropertyChanged);
		StandardStatusIconProperty.Changed.AddClassHandler<UserPromptControl>(OnStandardStatusIconPropertyChanged);
		StatusIconProperty.Changed.AddClassHandler<UserPromptControl>(OnStatusIconPropertyChanged);

		IsCheckedProperty.Changed.AddClassHandler<UserPromptControl>((x, e) => {
			x.PseudoClasses.SetWorkaround(":checked", e.GetNewValue<bool>());
		});
		IsExpandedProperty.Changed.AddClassHandler<UserPromptControl>((x, e) => {
			x.PseudoClasses.SetWorkaround(":expanded", e.GetNewValue<bool>());
		});
	}

	/// <summary>
	/// Acts at most once: the handler detaches on the first focus event, even when it then leaves
	/// focus where it is.
	/// </summary>
	private void OnGotFocus(object? sender, GotFocusEventArgs e) {
		if (_hasFocusGrabbed)
			return;

		_hasFocusGrabbed = true;
		this.GotFocus -= OnGotFocus;

		// Only grab focus for the default button when focus is not on a focusable element
		var source = e.Source as IInputElement;
		// If focus landed on a focusable element, that choice is respected and this handler does
		// not try again.
		if ((source != null) && source.Focusable)
			return;

		DetectAndFocusDefaultButton();
	}

	/// <summary>
	/// When forced, only the given index is tried, and an out-of-range index does nothing.
	/// Otherwise the index is clamped to the item range, and the search runs forward to the end and
	/// then wraps from the start. Example: with 3 items, index 5 starts at 2, then tries 0 and 1.
	/// </summary>
	private void SwitchFocus(int focusIndex = 0, bool isForced = false) {
		using (_logger?.BeginScope()) {

			// Range focusIndex to valid index if not forced to use it
			var itemsCount = this.ButtonItemsControl?.Items?.Count ?? 0;
			if (itemsCount <= 0)
				return;

			var initialFocusIndex = isForced
				? focusIndex
				: Math.Min(Math.Max(0, focusIndex), itemsCount - 1);

			if ((initialFocusIndex < 0) || (initialFocusIndex >= itemsCount))
				return;

			// Forward search from starting index to end
			var focused = false;
			for (var index = initialFocusIndex; index < itemsCount; index++) {
				focused = this.TryFocusButton(index);
				
				// A forced search stops after its starting index whether or not focus was taken.
				if (focused || isForced)
					break;
			}

			// If still not focused, use forward search from beginning to starting index
			if (!focused && !isForced) {
				for (var index = 0; index < initialFocusIndex; index++) {
					focused = this.TryFocusButton(index);
					if (focused)
						break;
				}
			}
		}
	}

	/// <summary>
	/// A container may not exist for the index or may refuse focus, so success is read back from
	/// IsFocused rather than taken from the Focus call.
	/// </summary>
	private bool TryFocusButton(int index) {
		var focused = false;

		InputElement? container = ButtonItemsControl?.ContainerFromIndex(index);
		if ((container is not null) && container.Focusable) {
			container.Focus();
			focused = container.IsFocused;
		}

		return focused;
	}

	private static void OnButtonItemsPropertyChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		// The derived close result depends on which buttons exist.
		obj.CoerceValue(CloseResultProperty);
	}

	private static void OnCheckBoxContentPropertyChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is UserPromptControl inst)
			inst.HasCheckBoxContent = (e.NewValue != null);

		SetLogicalChild(obj, e);
	}

	/// <summary>
	/// Regenerates the standard buttons so that the default marking and classes follow the change.
	/// Explicit ButtonItems are returned unchanged.
	/// </summary>
	private static void OnDefaultResultPropertyChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		obj.CoerceValue(ButtonItemsProperty);
	}

	private static void OnExpandedInformationContentPropertyChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is UserPromptControl inst)
			inst.HasExpandedInformationContent = (e.NewValue != null);

		// Runs after HasExpandedInformationContent is set, because UpdateCanExpand reads it.
		UpdateCanExpand(obj, e);
		SetLogicalChild(obj, e);
	}

	private static void OnFooterIconPropertyChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is UserPromptControl inst)
			inst.CoerceValue(IsFooterIconVisibleProperty);
	}

	private static void OnFooterPropertyChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is UserPromptControl inst)
			inst.HasFooter = (e.NewValue != null);

		SetLogicalChild(obj, e);
	}

	private static void OnHeaderPropertyChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is UserPromptControl inst)
			inst.HasHeader = GetHasNonEmptyContent(e.NewValue);

		// Must follow the HasHeader update, because GetHasAlignedHeader reads it.
		UpdateHasAlignedHeader(obj, e);
	}

	/// <summary>
	/// The Help button copies HelpCommand and its parameter when it is generated, so the buttons
	/// are rebuilt.
	/// </summary>
	private static void OnHelpCommandPropertyChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		obj.CoerceValue(ButtonItemsProperty);
	}

	private static void OnStandardButtonsPropertyChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		// ButtonItems is coerced before CloseResult so that the close result is derived from the
		// new buttons.
		obj.CoerceValue(ButtonItemsProperty);
		obj.CoerceValue(CloseResultProperty);
	}

	private static void OnStandardStatusIconPropertyChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is UserPromptControl x) {
			// At most one status pseudo class is active. Values other than these four clear all of
			// them.
			x.PseudoClasses.SetWorkaround(":error", x.StandardStatusIcon == MessageBoxImage.Error);
			x.PseudoClasses.SetWorkaround(":information", x.StandardStatusIcon == MessageBoxImage.Information);
			x.PseudoClasses.SetWorkaround(":question", x.StandardStatusIcon == MessageBoxImage.Question);
			x.PseudoClasses.SetWorkaround(":warning", x.StandardStatusIcon == MessageBoxImage.Warning);
		}

		// StatusIcon is re-coerced because its derived default depends on StandardStatusIcon.
		obj.CoerceValue(StatusIconProperty);
	}

	private static void OnStatusIconPropertyChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is UserPromptControl inst)
			inst.CoerceValue(IsStatusIconVisibleProperty);
	}

	private static void UpdateCanExpand(AvaloniaObject? obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is not UserPromptControl inst)
			return;

		// Either header text alone enables expanding, even without expanded content.
		inst.CanExpand = inst.HasExpandedInformationContent ||
			(inst.ExpandedInformationCollapsedHeaderText != null) ||
			(inst.ExpandedInformationExpandedHeaderText != null);
	}

	private static void UpdateHasAlignedHeader(AvaloniaObject? obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is UserPromptControl x)
			x.HasAlignedHeader = GetHasAlignedHeader(x, x.HasAlignedHeader);
	}

	/// <summary>
	/// Only a present header decides: it counts as aligned when it has a background or a border
	/// brush. Without a header the current value is returned unchanged.
	/// </summary>
	private static bool GetHasAlignedHeader(AvaloniaObject? obj, bool defaultValue) {
		if ((obj is UserPromptControl inst) && inst.HasHeader)
			return (inst.HeaderBackground is not null) ||
				(inst.HeaderBorderBrush is not null);
		return defaultValue;
	}

	/// <summary>
	/// Strings count only when non-empty unless allowEmptyString is true; any other non-null value
	/// counts. Example: "" gives false, while " " and 0 give true.
	/// </summary>
	private static bool GetHasNonEmptyContent(object? value, bool allowEmptyString = false) =>
		(value is string text) && !allowEmptyString
			? !string.IsNullOrEmpty(text)
			: value is not null;

	/// <summary>
	/// An explicit true or false is kept. Null means visibility follows whether FooterIcon has
	/// content.
	/// </summary>
	private static bool? coerceIsFooterIconVisible(AvaloniaObject? obj, bool? defaultValue) =>
		(obj is UserPromptControl inst) && !defaultValue.HasValue
			? GetHasNonEmptyContent(inst.FooterIcon)
			: defaultValue;

	/// <summary>
	/// An explicit true or false is kept. Null means visibility follows whether StatusIcon has
	/// content.
	/// </summary>
	private static bool? coerceIsStatusIconVisible(AvaloniaObject? obj, bool? defaultValue) =>
		(obj is UserPromptControl inst) && !defaultValue.HasValue
			? GetHasNonEmptyContent(inst.StatusIcon)
			: defaultValue;

	private static string? GetNonEmptyFooterClipboardText(AvaloniaObject? obj, string? defaultValue) =>
		(defaultValue is null && obj is UserPromptControl inst)
			? GetTextContent(inst.Footer)
			: defaultValue;

	/// <summary>
	/// Explicit text is kept, and null ButtonItems leave the value null. Otherwise the texts of all
	/// items are joined with three spaces, with a null text becoming empty. Buttons with content
	/// "Yes" and "No" give "Yes   No".
	/// </summary>
	private static string? coerceButtonClipboardText(AvaloniaObject obj, string? value) {
		if ((value is not null) || (obj is not UserPromptControl inst) || (inst.ButtonItems is null))
			return value;

		static string getButtonText(object? button) => GetTextContent(button) ?? string.Empty;
		return string.Join("   ", inst.ButtonItems.OfType<object>().Select(getButtonText));
	}

	/// <summary>
	/// Like the other clipboard texts, an explicit value wins, and null derives the text from the
	/// matching content.
	/// </summary>
	private static string? coerceCheckBoxContentClipboardText(AvaloniaObject obj, string? value) =>
		(value is null && obj is UserPromptControl inst)
			? GetTextContent(inst.CheckBoxContent)
			: value;

	private static string? coerceContentClipboardText(AvaloniaObject obj, string? value) =>
		(value is null && obj is UserPromptControl inst)
			? GetTextContent(inst.Content)
			: value;

	/// <summary>
	/// Generates buttons from StandardButtons only when no ButtonItems are set; an explicit
	/// collection is returned untouched. Every pass creates new Button instances, so any state held
	/// on previously generated buttons is lost when they are rebuilt.
	/// </summary>
	private static IEnumerable? coerceButtonItems(AvaloniaObject obj, IEnumerable? value) {
		if ((value is not null) || obj is not UserPromptControl inst)
			return value;	
		
		var messageBoxButtons = inst.StandardButtons;
		var results = messageBoxButtons.ToResults().ToList();
		var index = -1;
		// The ToList at the end is required. index is captured and incremented inside the lambda,
		// so enumerating a lazy Select a second time would keep counting and no button would be
		// seen as the first.
		return results.Select(result => {
			index++;

			var button = new Button();
			UserPromptControl.SetButtonResult(button, result);
			// For example, Cancel yields the class "buttonresult-cancel".
			button.Classes.Add("buttonresult-" + result.ToString().ToLowerInvariant());

			// The first button is the default when no default result is specified
			var isDefault = ((index == 0) && (inst.DefaultResult == MessageBoxResult.None))
				|| ((result == inst.DefaultResult) && (result != MessageBoxResult.None));
			// Default classes go only to a default button among two or more. If DefaultResult is
			// set but matches no generated button, no button receives them.
			if (isDefault && (results.Count > 1)) {
				var defaultResultClasses = inst.DefaultButtonClasses;
				if (defaultResultClasses is not null) {
					// A value such as "primary  accent" adds the classes primary and accent; blank
					// entries are dropped.
					button.Classes.AddRange(defaultResultClasses.Split(' ', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));
				}
			}

			// When HelpCommand is non-null the items control leaves this button's command alone.
			// When it is null, Help is wired like any other result button.
			if (result == MessageBoxResult.Help) {
				button.Command = inst.HelpCommand;
				button.CommandParameter = inst.HelpCommandParameter;
			}

			// The automation id is the enum member name, for example "Cancel".
			AutomationProperties.SetAutomationId(button, result.ToString());
			return button;
		}).ToList();
	}

	/// <summary>
	/// Derives the result used when the prompt is closed without a button, only when none is set
	/// explicitly. With no buttons, or a set without a single button, Cancel, Close or the
	/// Abort/Retry/Ignore triple, the value stays null.
	/// </summary>
	private static MessageBoxResult? coerceCloseResult(AvaloniaObject obj, MessageBoxResult? value) {
		if (value is not null)
			return value;
		
		if (obj is UserPromptControl inst) {
			var buttons = inst.ButtonItems?.OfType<Button>() ?? Enumerable.Empty<Button>();
			// Help buttons never decide the close result, and only Button items are inspected.
			var results = buttons.Select(GetButtonResult).Where(result => result != MessageBoxResult.Help).ToArray();
			// A lone remaining button gives its own result, whatever it is.
			if (results.Length == 1)
				return results[0];

			// The first Cancel or Close in item order wins. Abort, Retry and Ignore together yield
			// Ignore, even when a Help button is also present.
			foreach (var result in results) {
				if ((result == MessageBoxResult.Cancel) || (result == MessageBoxResult.Close))
					return result;

				// Special check for Abort/Retry/Ignore
				if ((result == MessageBoxResult.Ignore) &&
					(results.Length == 3) &&
					results.Contains(MessageBoxResult.Abort) &&
					results.Contains(MessageBoxResult.Retry))
					return result;
			}
		}
		return value;
	}
	
	private static string? coerceExpandedInformationContentClipboardText(AvaloniaObject obj, string? value) =>
		(value is null && obj is UserPromptControl inst)
			? GetTextContent(inst.ExpandedInformationContent)
			: value;

	private static string? coerceHeaderClipboardText(AvaloniaObject obj, string? value) {
		if ((value is not null) || (obj is not UserPromptControl inst))
			return value;

		return GetTextContent(inst.Header);
	}

	/// <summary>
	/// Maps "" to null so that empty and unset strings behave alike.
	/// </summary>
	private static string? coerceEmptyString(AvaloniaObject obj, string? value) =>
		string.IsNullOrEmpty(value) ? null : value;

	private static object? coerceEmptyStringContent(AvaloniaObject obj, object? value) => (value is string text)
		? coerceEmptyString(obj, text)
		: value;

	/// <summary>
	/// Every non-null Result passes through the Responding event. Handlers may replace the value;
	/// if they cancel, UnsetValue is returned instead of the response. Null results are stored
	/// without raising the event.
	/// </summary>
	private static object? coerceResult(AvaloniaObject obj, object? value) {
		if ((value is null) || (obj is not UserPromptControl inst))
			return value;

		inst.RaiseResponding(ref value, out var cancel);
		return cancel
			? AvaloniaProperty.UnsetValue
			: value;
	}

	/// <summary>
	/// An explicit icon is kept; otherwise it comes from StandardStatusIcon. Values without a
	/// resource key, or a missing ImageProvider.Default, give null.
	/// </summary>
	private static object? coerceStatusIconImageSource(AvaloniaObject obj, object? value) {
		static string? getStatusImageSourceResourceKey(MessageBoxImage messageBoxImage) => messageBoxImage switch {
			MessageBoxImage.Error => "QuaneniaSharedImageSourceError",
			MessageBoxImage.Information => "QuaneniaSharedImageSourceInformation",
			MessageBoxImage.Question => "QuaneniaSharedImageSourceQuestion",
			MessageBoxImage.Warning => "QuaneniaSharedImageSourceWarning",
			_ => null,
		};
		
		if (value is not null || obj is not UserPromptControl inst)
			return value;

		var resourceKey = getStatusImageSourceResourceKey(inst.StandardStatusIcon);

		return resourceKey is null
			? null
			: ImageProvider.Default?.GetImageSource(resourceKey);
	}
	
	/// <summary>
	/// One event args instance is shared by all subscribers, so later handlers see earlier changes
	/// to Response and Cancel. On cancel, response keeps its incoming value.
	/// </summary>
	private void RaiseResponding(ref object? response, out bool cancel) {
		cancel = false;

		// Copied to a local so the delegate cannot change between the null check and the call.
		var handler = _respondingHandler;
		if (handler == null)
			return;

		var e = new UserPromptResponseEventArgs() { Response = response };
		handler(this, e);
		cancel = e.Cancel;
		if (e.Cancel)
			return;
		response = e.Response;
	}

	/// <summary>
	/// Only ILogical values join the logical tree; strings and other data values are skipped. The
	/// old child is removed before the new one is added.
	/// </summary>
	private static void SetLogicalChild(AvaloniaObject? obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is not UserPromptControl inst)
			return;
		
		var oldChild = e.OldValue as ILogical;
		if (oldChild != null)
			inst.LogicalChildren.Remove(oldChild);

		var newChild = e.NewValue as ILogical;
		if (newChild != null)
			inst.LogicalChildren.Add(newChild);
	}

	/// <summary>
	/// Gets the text content of the specified <see cref="object"/> instance for clipboard usage.
	/// </summary>
	/// <param name="content">The <see cref="object"/> instance for which text content should be retrieved.</param>
	/// <returns>
	/// The text content of the specified <see cref="object"/> instance.
	/// </returns>
	private static string? GetTextContent(object? content) {
		// A Button prefers its ButtonClipboardText, then the text of its content, then the
		// standard caption for its ButtonResult. Unknown objects fall back to ToString; null gives
		// null.
		if (content is string text)
			return text;
		
		// AccessText derives from TextBlock, so it must be tested before TextBlock to get its
		// mnemonics stripped.
		if (content is AccessText accessText)
			return RemoveMnemonics(accessText.Text);

		if (content is Button button) {
			return GetButtonClipboardText(button)
				?? GetTextContent(button.Content)
				?? RemoveMnemonics(UserPromptExtensions.ToUIButtonText(GetButtonResult(button)));
		}

		if (content is TextBlock textBlock)
			return textBlock.Text;

		return content?.ToString();
	}
	#endregion

	#region Nested Types

	/// <summary>
	/// Provides the automation identifiers used by the control.
	/// </summary>
	public static class AutomationIds {
		public const string ContentArea = "ContentArea";
		public const string ExpandedInformation = "ExpandedInformation";
		public const string ExpandedInformationToggle = "ExpandedInformationToggle";
		public const string FooterArea = "FooterArea";
		public const string FooterCheckBox = "FooterCheckBox";
		public const string FooterImage = "FooterImage";
		public const string Header = "Header";
		public const string HeaderArea = "HeaderArea";
		public const string StatusImage = "StatusImage";
	}

	#endregion
}
