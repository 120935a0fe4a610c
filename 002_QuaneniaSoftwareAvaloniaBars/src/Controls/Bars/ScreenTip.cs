namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System.ComponentModel;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Templates;
using global::Avalonia.LogicalTree;

/// <summary>
/// Represents a tooltip with a Microsoft Office-style screen tip appearance.
/// </summary>
[ToolboxItem(false)]
public class ScreenTip : ToolTip {

	/// <summary>
	/// These fields back the read-only direct properties. They are changed only through
	/// SetAndRaise, so listeners are notified.
	/// </summary>
	private bool hasContent;
	private bool hasHeader;
	private bool hasFooter;
	private readonly bool isImplicitlyCreated;

	/// <summary>
	/// Identifies the <see cref="ComplexContentWidth"/> styled property.
	/// </summary>
	public static readonly StyledProperty<double> ComplexContentWidthProperty =
		AvaloniaProperty.Register<ScreenTip, double>(nameof(ComplexContentWidth), 220d);

	/// <summary>
	/// Identifies the <see cref="Footer"/> styled property.
	/// </summary>
	public static readonly StyledProperty<object?> FooterProperty =
		AvaloniaProperty.Register<ScreenTip, object?>(nameof(Footer));

	/// <summary>
	/// Identifies the <see cref="FooterTemplate"/> styled property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> FooterTemplateProperty =
		AvaloniaProperty.Register<ScreenTip, IDataTemplate?>(nameof(FooterTemplate));

	/// <summary>
	/// Defines the <see cref="HasContent"/> property.
	/// </summary>
	public static readonly DirectProperty<ScreenTip, bool> HasContentProperty =
		AvaloniaProperty.RegisterDirect<ScreenTip, bool>(
			nameof(HasContent),
			x => x.HasContent);

	/// <summary>
	/// Defines the <see cref="HasFooter"/> property.
	/// </summary>
	public static readonly DirectProperty<ScreenTip, bool> HasFooterProperty =
		AvaloniaProperty.RegisterDirect<ScreenTip, bool>(
			nameof(HasFooter),
			x => x.HasFooter);

	/// <summary>
	/// Defines the <see cref="HasHeader"/> property.
	/// </summary>
	public static readonly DirectProperty<ScreenTip, bool> HasHeaderProperty =
		AvaloniaProperty.RegisterDirect<ScreenTip, bool>(
			nameof(HasHeader),
			x => x.HasHeader);

	/// <summary>
	/// Identifies the <see cref="Header"/> styled property.
	/// </summary>
	public static readonly StyledProperty<object?> HeaderProperty =
		AvaloniaProperty.Register<ScreenTip, object?>(nameof(Header));

	/// <summary>
	/// Identifies the <see cref="HeaderTemplate"/> styled property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> HeaderTemplateProperty =
		AvaloniaProperty.Register<ScreenTip, IDataTemplate?>(nameof(HeaderTemplate));

	/// <summary>
	/// Initializes the <see cref="ScreenTip"/> class.
	/// </summary>
	static ScreenTip() {
		// HasContent only records whether Content is non-null. An empty string still counts as
		// content.
		ContentProperty.Changed.AddClassHandler<ScreenTip>((x, args) => x.HasContent = args.NewValue is not null);
		FooterProperty.Changed.AddClassHandler<ScreenTip>((x, args) => {
			x.HasFooter = args.NewValue is not null;
			x.OnFooterChanged(args.OldValue, args.NewValue);
		});
		FooterTemplateProperty.Changed.AddClassHandler<ScreenTip>((x, args) => x.OnFooterTemplateChanged(args.OldValue as IDataTemplate, args.NewValue as IDataTemplate));
		HeaderProperty.Changed.AddClassHandler<ScreenTip>((x, args) => {
			x.HasHeader = args.NewValue is not null;
			x.OnHeaderChanged(args.OldValue, args.NewValue);
		});
		HeaderTemplateProperty.Changed.AddClassHandler<ScreenTip>((x, args) => x.OnHeaderTemplateChanged(args.OldValue as IDataTemplate, args.NewValue as IDataTemplate));

		// This handler is registered for every Control, not only ScreenTip, so the service learns
		// about each tooltip that opens or closes. When a tooltip closes, the service receives
		// null for both arguments. When the control's tip is not a ScreenTip, it receives a null
		// tip together with the control.
		IsOpenProperty.Changed.AddClassHandler<Control>((x, e) => {
			// Comparing with true.Equals handles the boxed new value. A null value counts as
			// closed.
			var control = true.Equals(e.NewValue) ? x : null;
			ScreenTipService.Current.UpdateCurrentScreenTip(
				control is not null
					? ToolTip.GetTip(control) as ScreenTip
					: null,
				control);
		});
	}

	/// <summary>
	///Initializes a new instance of the
	///<see cref = "ScreenTip" />
	///class.
	/// </summary>
	public ScreenTip() {}

	/// <summary>
	/// Initializes a new instance of the <see cref="ScreenTip"/> class.
	/// </summary>
	internal ScreenTip(bool isImplicitlyCreated)
		: this() {
		// Only tips that are created internally set this flag. IsImplicitlyCreatedWithHeaderText
		// uses it to recognise a tip that still contains nothing but its original header text.
		// Such a tip has no template, no content and no footer, and its header must match exactly,
		// including case.
		this.isImplicitlyCreated = isImplicitlyCreated;
	}

	/// <summary>
	/// Gets whether the <see cref="ScreenTip"/> was implicitly created with the specified header.
	/// </summary>
	/// <param name="headerText">The text of the header to check against.</param>
	/// <returns><c>true</c> if the <see cref="ScreenTip"/> was implicitly created using the same text as an exact-case match for the header text parameter; otherwise <c>false</c>.</returns>
	internal bool IsImplicitlyCreatedWithHeaderText(string? headerText) => isImplicitlyCreated
		&& HasHeader
		&& !string.IsNullOrEmpty(headerText)
		&& HeaderTemplate is null
		&& !HasContent
		&& !HasFooter
		&& (Header?.ToString() ?? string.Empty) == headerText;

	/// <summary>
	/// Gets or sets the maximum width of the <see cref="Content"/> when the
	/// <see cref="ContentPresenter"/> used in the control template contains complex content.
	/// </summary>
	///<value>
	///The maximum width of the <see cref = "Content" /> when complex content is used.
	///</value>
	///<remarks>
	///The default value is 220.0.
	///</remarks>
	public double ComplexContentWidth {
		get => GetValue(ComplexContentWidthProperty);
		set => SetValue(ComplexContentWidthProperty, value);
	}

	/// <summary>
	/// Gets or sets the footer.
	/// </summary>
	/// <value>The footer.</value>
	public object? Footer {
		get => GetValue(FooterProperty);
		set => SetValue(FooterProperty, value);
	}

	/// <summary>
	/// Gets or sets the footer template.
	/// </summary>
	/// <value>The footer template.</value>
	public IDataTemplate? FooterTemplate {
		get => GetValue(FooterTemplateProperty);
		set => SetValue(FooterTemplateProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether the <see cref="ScreenTip"/> has <see cref="Content"/>.
	/// </summary>
	/// <value>
	/// <c>true</c> if the <see cref="ScreenTip"/> has <see cref="Content"/>; false if the screen tip has no content.
	/// </value>
	public bool HasContent {
		get => hasContent;
		private set => SetAndRaise(HasContentProperty, ref hasContent, value);
	}

	/// <summary>
	/// Gets a value indicating whether the <see cref="ScreenTip"/> has a <see cref="Footer"/>.
	/// </summary>
	/// <value>
	/// <c>true</c> if the <see cref="ScreenTip"/> has a <see cref="Footer"/>; false if the screen tip has no footer.
	/// </value>
	public bool HasFooter {
		get => hasFooter;
		private set => SetAndRaise(HasFooterProperty, ref hasFooter, value);
	}

	/// <summary>
	/// Gets a value indicating whether the <see cref="ScreenTip"/> has a <see cref="Header"/>.
	/// </summary>
	/// <value>
	/// <c>true</c> if the <see cref="ScreenTip"/> has a <see cref="Header"/>; false if the screen tip has no header.
	/// </value>
	public bool HasHeader {
		get => hasHeader;
		private set => SetAndRaise(HasHeaderProperty, ref hasHeader, value);
	}

	/// <summary>
	/// Gets or sets the header.
	/// </summary>
	/// <value>The header.</value>
	public object? Header {
		get => GetValue(HeaderProperty);
		set => SetValue(HeaderProperty, value);
	}

	/// <summary>
	/// Gets or sets the header template to use with the <see cref="Header"/> property.
	/// </summary>
	/// <value>
	/// The header template.
	/// </value>
	public IDataTemplate? HeaderTemplate {
		get => GetValue(HeaderTemplateProperty);
		set => SetValue(HeaderTemplateProperty, value);
	}

	/// <summary>
	/// Called when the <see cref="Footer"/> is changed.
	/// </summary>
	/// <param name="oldValue">The old value of the <see cref="Footer"/> property.</param>
	/// <param name="newValue">The new value of the <see cref="Footer"/> property.</param>
	protected virtual void OnFooterChanged(object? oldValue, object? newValue) {
		// The old footer is detached first, so it does not stay a logical child after being
		// replaced.
		if (oldValue is ILogical logicalOldValue)
			LogicalChildren.Remove(logicalOldValue);
		// A new footer is adopted only if it has no logical parent yet. Otherwise adding it would
		// conflict with the parent it already has.
		if (newValue is ILogical logicalNewValue && logicalNewValue.GetLogicalParent() is null)
			LogicalChildren.Add(logicalNewValue);
	}

	/// <summary>
	/// Called when the <see cref="FooterTemplate"/> is changed.
	/// </summary>
	/// <param name="oldValue">The old value of the <see cref="FooterTemplate"/> property.</param>
	/// <param name="newValue">The new value of the <see cref="FooterTemplate"/> property.</param>
	protected virtual void OnFooterTemplateChanged(IDataTemplate? oldValue, IDataTemplate? newValue) { }

	/// <summary>
	/// Called when the <see cref="Header"/> is changed.
	/// </summary>
	/// <param name="oldValue">The old value of the <see cref="Header"/> property.</param>
	/// <param name="newValue">The new value of the <see cref="Header"/> property.</param>
	protected virtual void OnHeaderChanged(object? oldValue, object? newValue) {
		// The old header is detached first, so it does not stay a logical child after being
		// replaced.
		if (oldValue is ILogical logicalOldValue)
			LogicalChildren.Remove(logicalOldValue);
		// A new header is adopted only if it has no logical parent yet. Otherwise adding it would
		// conflict with the parent it already has.
		if (newValue is ILogical logicalNewValue && logicalNewValue.GetLogicalParent() is null)
			LogicalChildren.Add(logicalNewValue);
	}

	/// <summary>
	/// Called when the
	/// <see cref = "HeaderTemplate" />
	/// is changed.
	/// </summary>
	/// <param name="oldValue">The old value of the
	///<see cref = "HeaderTemplate" />
	///property.</param>
	///<param name="newValue">The new value of the
	///<see cref = "HeaderTemplate" />
	///property.</param>
	protected virtual void OnHeaderTemplateChanged(IDataTemplate? oldValue, IDataTemplate? newValue) { }

	/// <summary>
	/// Returns a string representation of this instance.
	/// </summary>
	/// <returns>A <see cref="string"/> that represents this instance.</returns>
	public override string ToString() {
		// With a header, the string is the type name plus the header, for example
		// "…ScreenTip[Header='Paste']". Without one, the base ToolTip text is used.
		if (Header is not null) {
			return $"{GetType().FullName}[Header='{Header}']";
		}

		return base.ToString();
	}

}
