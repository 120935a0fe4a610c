using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Metadata;
using Avalonia.Styling;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Media;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a control that provides an inline contextual status message that appears when needed.
/// </summary>
/// <example><![CDATA[
/// <InfoBar xmlns="https://github.com/avaloniaui"
///          xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml"
///          IsOpen="True"
///          Severity="Information"
///          Message="Informing you of this important system event"/>
/// ]]></example>
[TemplatePart(MessageElementPartName, typeof(InputElement))]
[TemplatePart(IconPresenterPartName, typeof(ContentPresenter))]
[TemplatePart(ActionPresenterPartName, typeof(InputElement))]
[TemplatePart(ContentPresenterPartName, typeof(ContentPresenter))]
[TemplatePart(CloseButtonPartName, typeof(Button))]
[TemplatePart(TitleElementPartName, typeof(InputElement))]
[PseudoClasses(":information", ":success", ":warning", ":error")]
[PseudoClasses(":wrapped")]
public class InfoBar : ContentControl
{
	private bool hasAction;
	private bool hasContent;
	private bool hasMessage;
	private bool hasTitle;
	/// <summary>
	/// Programmatic is the default reason. Only a close-button click changes it, and it returns to
	/// this value after each close or cancelled close.
	/// </summary>
	private InfoBarCloseReason closeReason = InfoBarCloseReason.Programmatic;
	private bool isWrapped;
	private Button? innerCloseButton;

	/// <summary>
	/// Identifies the <see cref="Action"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<object?> ActionProperty = AvaloniaProperty.Register<InfoBar, object?>(nameof(Action));

	/// <summary>
	/// Identifies the <see cref="ActionTemplate"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> ActionTemplateProperty = AvaloniaProperty.Register<InfoBar, IDataTemplate?>(nameof(ActionTemplate));

	/// <summary>
	/// Identifies the <see cref="CanClose"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> CanCloseProperty = AvaloniaProperty.Register<InfoBar, bool>(nameof(CanClose), true);

	/// <summary>
	/// Identifies the <see cref="CloseButtonCommand"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<ICommand?> CloseButtonCommandProperty = AvaloniaProperty.Register<InfoBar, ICommand?>(nameof(CloseButtonCommand));

	/// <summary>
	/// Identifies the <see cref="CloseButtonCommandParameter"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<object?> CloseButtonCommandParameterProperty = AvaloniaProperty.Register<InfoBar, object?>(nameof(CloseButtonCommandParameter));

	/// <summary>
	/// Identifies the <see cref="CloseButtonTheme"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme?> CloseButtonThemeProperty = AvaloniaProperty.Register<InfoBar, ControlTheme?>(nameof(CloseButtonTheme));

	/// <summary>
	/// Identifies the <see cref="HasAction"/> dependency property.
	/// </summary>
	public static readonly DirectProperty<InfoBar, bool> HasActionProperty = AvaloniaProperty.RegisterDirect<InfoBar, bool>(nameof(HasAction), d => d.HasAction);

	/// <summary>
	/// Identifies the <see cref="HasContent"/> dependency property.
	/// </summary>
	public static readonly DirectProperty<InfoBar, bool> HasContentProperty = AvaloniaProperty.RegisterDirect<InfoBar, bool>(nameof(HasContent), d => d.HasContent);

	/// <summary>
	/// Identifies the <see cref="HasMessage"/> dependency property.
	/// </summary>
	public static readonly DirectProperty<InfoBar, bool> HasMessageProperty = AvaloniaProperty.RegisterDirect<InfoBar, bool>(nameof(HasMessage), d => d.HasMessage);

	/// <summary>
	/// Identifies the <see cref="HasTitle"/> dependency property.
	/// </summary>
	public static readonly DirectProperty<InfoBar, bool> HasTitleProperty = AvaloniaProperty.RegisterDirect<InfoBar, bool>(nameof(HasTitle), d => d.HasTitle);

	/// <summary>
	/// Identifies the <see cref="HorizontalSpacing"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<double> HorizontalSpacingProperty = AvaloniaProperty.Register<InfoBar, double>(nameof(HorizontalSpacing), 10d);

	/// <summary>
	/// Identifies the <see cref="Icon"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<object?> IconProperty = AvaloniaProperty.Register<InfoBar, object?>(nameof(Icon), coerce: CoerceIcon);

	/// <summary>
	/// Identifies the <see cref="IconTemplate"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> IconTemplateProperty = AvaloniaProperty.Register<InfoBar, IDataTemplate?>(nameof(IconTemplate));

	/// <summary>
	/// Identifies the <see cref="IsAnimationEnabled"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> IsAnimationEnabledProperty = ThemeProperties.IsAnimationEnabledProperty.AddOwner<InfoBar>();

	/// <summary>
	/// Identifies the <see cref="IsIconVisible"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsIconVisibleProperty = AvaloniaProperty.Register<InfoBar, bool?>(nameof(IsIconVisible), coerce: CoerceIsIconVisible);

	/// <summary>
	/// Identifies the <see cref="IsOpen"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> IsOpenProperty = AvaloniaProperty.Register<InfoBar, bool>(nameof(IsOpen), true, coerce: CoerceIsOpen, defaultBindingMode: BindingMode.TwoWay);

	/// <summary>
	/// Identifies the <see cref="IsWrapped"/> dependency property.
	/// </summary>
	public static readonly DirectProperty<InfoBar, bool> IsWrappedProperty = AvaloniaProperty.RegisterDirect<InfoBar, bool>(nameof(IsWrapped), d => d.IsWrapped);

	/// <summary>
	/// Identifies the <see cref="Message"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> MessageProperty = AvaloniaProperty.Register<InfoBar, string?>(nameof(Message));

	/// <summary>
	/// Identifies the <see cref="Severity"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<InfoBarSeverity> SeverityProperty = AvaloniaProperty.Register<InfoBar, InfoBarSeverity>(nameof(Severity), InfoBarSeverity.Information);

	/// <summary>
	/// Identifies the <see cref="Title"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> TitleProperty = AvaloniaProperty.Register<InfoBar, string?>(nameof(Title));

	/// <summary>
	/// Identifies the <see cref="VerticalSpacing"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<double> VerticalSpacingProperty = AvaloniaProperty.Register<InfoBar, double>(nameof(VerticalSpacing), 10d);

	internal const string ActionPresenterPartName = "PART_ActionPresenter";
	internal const string CloseButtonPartName = "PART_CloseButton";
	internal const string ContentPresenterPartName = "PART_ContentPresenter";
	internal const string IconPresenterPartName = "PART_IconPresenter";
	internal const string MessageElementPartName = "PART_MessageElement";
	internal const string TitleElementPartName = "PART_TitleElement";

	/// <summary>
	/// Occurs when the close button is clicked.
	/// </summary>
	public event EventHandler<global::Avalonia.Interactivity.RoutedEventArgs>? CloseButtonClick;

	/// <summary>
	/// Occurs when the infobar closed.
	/// </summary>
	public event EventHandler<EventArgs>? Closed;

	/// <summary>
	/// Occurs when the infobar closing.
	/// </summary>
	public event EventHandler<InfoBarClosingEventArgs>? Closing;

	/// <summary>
	/// Initializes <see cref="InfoBar"/> object's type information.
	/// </summary>
	static InfoBar()
	{
		AvaloniaObjectExtensions.AddClassHandler<InfoBar>(ActionProperty.Changed, (x, e) => x.OnActionPropertyChanged(e));
		// HasContent tracks only null versus non-null Content. An empty string still counts as
		// content.
		AvaloniaObjectExtensions.AddClassHandler<InfoBar>(ContentProperty.Changed, (x, e) => x.HasContent = e.NewValue != null);
		// An empty Message or Title counts as absent, because these use the CoerceMessage string
		// rule.
		AvaloniaObjectExtensions.AddClassHandler<InfoBar>(MessageProperty.Changed, (x, e) => x.HasMessage = CoerceMessage(e.NewValue, false));
		AvaloniaObjectExtensions.AddClassHandler<InfoBar>(TitleProperty.Changed, (x, e) => x.HasTitle = CoerceMessage(e.NewValue, false));
		AvaloniaObjectExtensions.AddClassHandler<InfoBar>(IconProperty.Changed, (x, e) => x.OnIconPropertyChanged(e));
		AvaloniaObjectExtensions.AddClassHandler<InfoBar>(IsOpenProperty.Changed, (x, e) => x.OnIsOpenPropertyChanged(e));
		// IsWrapped is a direct property, so this handler keeps the :wrapped pseudo class in step
		// with it.
		AvaloniaObjectExtensions.AddClassHandler<InfoBar>(IsWrappedProperty.Changed, (x, e) => x.HandlePseudoClassBinding());
		AvaloniaObjectExtensions.AddClassHandler<InfoBar>(SeverityProperty.Changed, (x, e) => x.OnSeverityPropertyChanged(e));
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="InfoBar"/> class.
	/// </summary>
	public InfoBar()
	{
		AssemblyInfo.Instance.ValidateLicense(this);

		// Class change handlers run only on changes. This applies the default severity's icon and
		// pseudo class to a fresh instance whose properties still hold their defaults.
		this.SyncIconPresenterVisibility();
		this.HandlePseudoClassBinding();
	}

	/// <summary>
	/// Gets or sets the inner close button.
	/// </summary>
	[SuppressMessage("CodeQuality", "IDE0052:Remove unread private members", Justification = "Coding convention.")]
	private Button? InnerCloseButton
	{
		get => innerCloseButton;
		set
		{
			// Detach from the old button before swapping it. Otherwise a re-applied template would
			// leave the handler on the previous button, or attach it twice.
			if (innerCloseButton != null)
				innerCloseButton.Click -= HandleInnerCloseButtonClick;
			innerCloseButton = value;
			if (innerCloseButton != null)
				innerCloseButton.Click += HandleInnerCloseButtonClick;
		}
	}

	private void SyncIconPresenterVisibility()
	{
		// IsIconVisible is coerced before Icon. If coercing Icon changes its value, the Icon
		// change handler coerces IsIconVisible again, so it ends up matching the final icon.
		this.CoerceValue(IsIconVisibleProperty);
		this.CoerceValue(IconProperty);
	}

	private static object? CoerceIcon(AvaloniaObject obj, object? value)
	{
		// A null Icon is replaced by the default image for the current Severity. An explicit icon
		// is kept. A severity outside the four known values yields null, so there is no icon.
		// Severity changes re-run this coercion.
		if (obj is InfoBar infoBar && value == null)
		{
			var provider = ImageProvider.Default;
			object? image = infoBar.Severity switch
			{
				InfoBarSeverity.Information => provider.GetImageSource("QuaneniaSharedImageSourceInfoBarInformation"),
				InfoBarSeverity.Success => provider.GetImageSource("QuaneniaSharedImageSourceInfoBarSuccess"),
				InfoBarSeverity.Warning => provider.GetImageSource("QuaneniaSharedImageSourceInfoBarWarning"),
				InfoBarSeverity.Error => provider.GetImageSource("QuaneniaSharedImageSourceInfoBarError"),

				_ => null,
			};

			return image;
		}
		return value;
	}

	private static bool? CoerceIsIconVisible(AvaloniaObject obj, bool? value)
	{
		// Only an unset (null) IsIconVisible is derived, and it is true when Icon holds a value.
		// An explicit true or false is kept as given.
		if (obj is InfoBar infoBar && !value.HasValue)
			return CoerceMessage(infoBar.Icon, false);

		return value;
	}

	private static bool CoerceIsOpen(AvaloniaObject obj, bool value)
	{
		// Only a request to close goes through Closing. If a Closing handler cancels, the value is
		// coerced back to true and the bar stays open. Any request to open always returns true.
		if (!value)
		{
			// OnClosing reads closeReason. The button click handler sets it before assigning
			// IsOpen, so Closing sees CloseButton for a click and Programmatic otherwise.
			if (obj is InfoBar infoBar && infoBar.OnClosing(out _))
			{
				// A cancelled close resets the reason, so a later programmatic close is not
				// reported with the close-button reason left over from this attempt.
				infoBar.closeReason = InfoBarCloseReason.Programmatic;
				return true;
			}
			return value;
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// With ignoreEmpty false, which is what every caller passes, a string counts only when it is
	/// non-empty and any other value counts when it is non-null. For example, "" gives false, " "
	/// gives true and an image object gives true. With ignoreEmpty true, any non-null value counts,
	/// including "".
	/// </summary>
	private static bool CoerceMessage(object? value, bool ignoreEmpty = false)
		=> value is string text && !ignoreEmpty
			? !string.IsNullOrEmpty(text)
			: value != null;

	private void OnActionPropertyChanged(AvaloniaPropertyChangedEventArgs e)
	{
		HasAction = e.NewValue != null;
		// Old and new Action values are swapped in the logical children so only the current action
		// is part of the control's logical tree.
		if (e.OldValue is ILogical oldLogical)
			LogicalChildren.Remove(oldLogical);
		if (e.NewValue is ILogical newLogical)
			LogicalChildren.Add(newLogical);
	}

	private void HandleInnerCloseButtonClick(object? sender, global::Avalonia.Interactivity.RoutedEventArgs e)
	{
		if (e.Handled)
			return;

		// Set before CloseButtonClick and before IsOpen is assigned, so the Closing args carry the
		// close-button reason.
		closeReason = InfoBarCloseReason.CloseButton;

		// The delegate is copied so that unsubscribing between the null check and the call cannot
		// cause a null invocation.
		var buttonClick = CloseButtonClick;
		buttonClick?.Invoke(this, e);

		// A CloseButtonClick handler that marks the event handled keeps the bar open.
		if (e.Handled)
			return;

		// When a close-button command is set, the bar does not close itself on click.
		if (CloseButtonCommand == null)
			IsOpen = false;
	}

	private void OnClosed()
	{
		var handler = Closed;
		handler?.Invoke(this, EventArgs.Empty);
	}

	private bool OnClosing(out bool cancel)
	{
		// The cancel flag is both returned and passed out. Without subscribers, closing is never
		// cancelled.
		cancel = false;
		var handler = Closing;
		if (handler != null)
		{
			InfoBarClosingEventArgs args;
			handler(this, args = new InfoBarClosingEventArgs(closeReason));
			cancel = args.Cancel;
		}
		return cancel;
	}

	private void OnIconPropertyChanged(AvaloniaPropertyChangedEventArgs e)
	{
		this.CoerceValue(IsIconVisibleProperty);

		// Same logical-child swap as for Action. A default image supplied by coercion is handled
		// here too when it is an ILogical.
		if (e.OldValue is ILogical oldLogical)
			LogicalChildren.Remove(oldLogical);
		if (e.NewValue is ILogical newLogical)
			LogicalChildren.Add(newLogical);
	}

	private void OnIsOpenPropertyChanged(AvaloniaPropertyChangedEventArgs e)
	{
		// This runs only after coercion let false through, so no Closing handler cancelled.
		var isOpen = e.GetNewValue<bool>();
		if (!isOpen)
		{
			OnClosed();
			// The reason is reset after Closed, so Closed handlers could still read it and the
			// next close defaults to Programmatic.
			closeReason = InfoBarCloseReason.Programmatic;
		}
	}

	private void OnSeverityPropertyChanged(AvaloniaPropertyChangedEventArgs e)
	{
		this.CoerceValue(IconProperty);
		HandlePseudoClassBinding();
	}

	private void HandlePseudoClassBinding()
	{
		// Exactly one severity pseudo class is set for a known Severity, and none for any other
		// value. All are re-evaluated together so a previous severity's class is always cleared.
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":wrapped", IsWrapped);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":information", Severity == InfoBarSeverity.Information);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":warning", Severity == InfoBarSeverity.Warning);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":success", Severity == InfoBarSeverity.Success);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":error", Severity == InfoBarSeverity.Error);
	}

	/// <summary>
	/// Gets or sets the optional action to display if the <see cref="InfoBar"/> is open.
	/// </summary>
	[DependsOn(nameof(ActionTemplate))]
	public object? Action
	{
		get => GetValue(ActionProperty);
		set => SetValue(ActionProperty, value);
	}

	/// <summary>
	/// Gets or sets an <see cref="IDataTemplate"/> to apply to the optional <see cref="Action"/>.
	/// </summary>
	public IDataTemplate? ActionTemplate
	{
		get => GetValue(ActionTemplateProperty);
		set => SetValue(ActionTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the close button is visible and can close the <see cref="InfoBar"/>.
	/// </summary>
	public bool CanClose
	{
		get => GetValue(CanCloseProperty);
		set => SetValue(CanCloseProperty, value);
	}

	/// <summary>
	/// Gets or sets the command that is invoked when the InfoBar close button is clicked.
	/// </summary>
	public ICommand? CloseButtonCommand
	{
		get => GetValue(CloseButtonCommandProperty);
		set => SetValue(CloseButtonCommandProperty, value);
	}

	/// <summary>
	/// Gets or sets the value of the parameter that is passed to the command of the <see cref="InfoBar"/> close button when the button is pressed.
	/// </summary>
	public object? CloseButtonCommandParameter
	{
		get => GetValue(CloseButtonCommandParameterProperty);
		set => SetValue(CloseButtonCommandParameterProperty, value);
	}

	/// <summary>
	/// Gets or sets the theme that is applied to the close button.
	/// </summary>
	public ControlTheme? CloseButtonTheme
	{
		get => GetValue(CloseButtonThemeProperty);
		set => SetValue(CloseButtonThemeProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether the <see cref="InfoBar"/> has an action.
	/// </summary>
	public bool HasAction
	{
		get => hasAction;
		private set => SetAndRaise(HasActionProperty, ref hasAction, value);
	}

	/// <summary>
	/// Gets a value indicating whether the <see cref="InfoBar"/> has content.
	/// </summary>
	public bool HasContent
	{
		get => hasContent;
		private set => SetAndRaise(HasContentProperty, ref hasContent, value);
	}

	/// <summary>
	/// Gets a value indicating whether the <see cref="InfoBar"/> has a message.
	/// </summary>
	public bool HasMessage
	{
		get => hasMessage;
		private set => SetAndRaise(HasMessageProperty, ref hasMessage, value);
	}

	/// <summary>
	/// Gets a value indicating whether the <see cref="InfoBar"/> has a title.
	/// </summary>
	public bool HasTitle
	{
		get => hasTitle;
		private set => SetAndRaise(HasTitleProperty, ref hasTitle, value);
	}

	/// <summary>
	/// Gets or sets the horizontal spacing between internal elements.
	/// </summary>
	public double HorizontalSpacing
	{
		get => GetValue(HorizontalSpacingProperty);
		set => SetValue(HorizontalSpacingProperty, value);
	}

	/// <summary>
	/// Gets or sets the optional icon.
	/// </summary>
	[DependsOn(nameof(IconTemplate))]
	public object? Icon
	{
		get => GetValue(IconProperty);
		set => SetValue(IconProperty, value);
	}

	/// <summary>
	/// Gets or sets an <see cref="IDataTemplate"/> to apply to the optional <see cref="Icon"/>.
	/// </summary>
	public IDataTemplate? IconTemplate
	{
		get => GetValue(IconTemplateProperty);
		set => SetValue(IconTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether animation is enabled within the <see cref="InfoBar"/> (this is an attached property used by the theme and all children will pick it up).
	/// </summary>
	public bool IsAnimationEnabled
	{
		get => GetValue(IsAnimationEnabledProperty);
		set => SetValue(IsAnimationEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the icon is visible.
	/// </summary>
	public bool? IsIconVisible
	{
		get => GetValue(IsIconVisibleProperty);
		set => SetValue(IsIconVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether <see cref="InfoBar"/> is open.
	/// </summary>
	public bool IsOpen
	{
		get => GetValue(IsOpenProperty);
		set => SetValue(IsOpenProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="InfoBar"/> is wrapped.
	/// </summary>
	public bool IsWrapped
	{
		get => isWrapped;
		// The setter is public, unlike the other direct properties, so the template or a caller
		// can report wrapping.
		set => SetAndRaise(IsWrappedProperty, ref isWrapped, value);
	}

	/// <summary>
	/// Gets or sets the message to display.
	/// </summary>
	public string? Message
	{
		get => GetValue(MessageProperty);
		set => SetValue(MessageProperty, value);
	}

	/// <inheritdoc cref="TemplatedControl.OnApplyTemplate"/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		// Re-coerce once the template is applied so the icon and its visibility are current for
		// the new presenters.
		this.SyncIconPresenterVisibility();

		// Find returns null when the template has no close button, and the setter then only
		// detaches the previous one.
		InnerCloseButton = e.NameScope.Find<Button>(CloseButtonPartName);
	}

	/// <inheritdoc cref="InputElement.OnCreateAutomationPeer"/>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new InfoBarAutomationPeer(this);

	/// <inheritdoc cref="ContentControl.RegisterContentPresenter(ContentPresenter)"/>
	protected override bool RegisterContentPresenter(ContentPresenter presenter)
	{
		// The action and icon presenters are claimed here so the base class does not register
		// either one as the presenter for Content. Every other presenter goes to the base class.
		switch (presenter.Name)
		{
			case ActionPresenterPartName:
			case IconPresenterPartName:
				return true;
			default:
				return base.RegisterContentPresenter(presenter);
		}
	}

	/// <summary>
	/// Gets or sets the severity.
	/// </summary>
	public InfoBarSeverity Severity
	{
		get => GetValue(SeverityProperty);
		set => SetValue(SeverityProperty, value);
	}

	/// <summary>
	/// Gets or sets the title.
	/// </summary>
	public string? Title
	{
		get => GetValue(TitleProperty);
		set => SetValue(TitleProperty, value);
	}

	/// <summary>
	/// Returns a <see cref="string"/> that represents the current <see cref="object"/>.
	/// </summary>
	/// <returns>
	/// A <see cref="string"/> that represents the current <see cref="object"/>
	/// </returns>
	public override string ToString()
		=> $"{GetType().FullName}[Title='{Title}']";

	/// <summary>
	/// Gets or sets the vertical spacing between internal elements.
	/// </summary>
	public double VerticalSpacing
	{
		get => GetValue(VerticalSpacingProperty);
		set => SetValue(VerticalSpacingProperty, value);
	}
}
