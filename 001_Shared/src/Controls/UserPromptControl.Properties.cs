/*
 * Registers every Avalonia property of the prompt control in its static constructor, grouped by
 * area: buttons, header, status icon, content, check box, expanded information, footer and tray.
 * Many registrations pass a coerce callback, which Avalonia runs on each value change, so the
 * stored value is the coerced one rather than the raw one. Shadow and animation properties are
 * reused from other owners instead of being registered again. Read-only state and older aliases
 * are direct properties backed by CLR members. Class handlers are registered only after all
 * property fields are assigned.
 */
using System.Collections;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

public partial class UserPromptControl {
	#region Static Constructor

	/// <summary>
	/// Registers the Avalonia properties and class handlers of <see cref="UserPromptControl"/>.
	/// </summary>
	static UserPromptControl() {
		// Attached properties for button items
		ButtonClipboardTextProperty = AvaloniaProperty.RegisterAttached<UserPromptControl, Control, string>("ButtonClipboardText");
		// Attached to any Control, so each element in ButtonItems can carry its own result; an
		// element without a value reads None.
		ButtonResultProperty = AvaloniaProperty.RegisterAttached<UserPromptControl, Control, MessageBoxResult>("ButtonResult", MessageBoxResult.None);

		// Buttons
		ButtonItemsProperty = AvaloniaProperty.Register<UserPromptControl, IEnumerable?>(nameof(ButtonItems), coerce: coerceButtonItems);
		// The coerce callbacks on this and the other clipboard-text properties run on every set,
		// so a read returns the coerced text, not the assigned one.
		ButtonItemsClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(ButtonItemsClipboardText), coerce: coerceButtonClipboardText);
		// Buttons default to the right edge of their row.
		ButtonItemsHorizontalAlignmentProperty = AvaloniaProperty.Register<UserPromptControl, HorizontalAlignment>(nameof(ButtonItemsHorizontalAlignment), HorizontalAlignment.Right);
		ButtonThemeProperty = AvaloniaProperty.Register<UserPromptControl, ControlTheme>(nameof(ButtonTheme));
		// The type is nullable, so null is a distinct value from MessageBoxResult.None and reaches
		// the coerce callback as such.
		CloseResultProperty = AvaloniaProperty.Register<UserPromptControl, MessageBoxResult?>(nameof(CloseResult), coerce: coerceCloseResult);
		DefaultButtonClassesProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(DefaultButtonClasses));
		DefaultResultProperty = AvaloniaProperty.Register<UserPromptControl, MessageBoxResult>(nameof(DefaultResult), MessageBoxResult.None);
		HelpCommandProperty = AvaloniaProperty.Register<UserPromptControl, ICommand?>(nameof(HelpCommand));
		HelpCommandParameterProperty = AvaloniaProperty.Register<UserPromptControl, object?>(nameof(HelpCommandParameter));
		ResultProperty = AvaloniaProperty.Register<UserPromptControl, object?>(nameof(Result), coerce: coerceResult);
		// The default is OK, so a prompt that never sets StandardButtons still has an OK button
		// value to work from.
		StandardButtonsProperty = AvaloniaProperty.Register<UserPromptControl, MessageBoxButtons>(nameof(StandardButtons), MessageBoxButtons.OK);

		// Header
		HeaderProperty.OverrideMetadata<UserPromptControl>(new StyledPropertyMetadata<object?>(coerce: coerceEmptyStringContent));
		// Only the font size has a non-default value in this group: 16.
		HeaderBackgroundProperty = AvaloniaProperty.Register<UserPromptControl, IBrush?>(nameof(HeaderBackground));
		HeaderBorderBrushProperty = AvaloniaProperty.Register<UserPromptControl, IBrush?>(nameof(HeaderBorderBrush));
		HeaderBorderThicknessProperty = AvaloniaProperty.Register<UserPromptControl, Thickness>(nameof(HeaderBorderThickness));
		HeaderClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(HeaderClipboardText), coerce: coerceHeaderClipboardText);
		HeaderFontSizeProperty = AvaloniaProperty.Register<UserPromptControl, double>(nameof(HeaderFontSize), 16d);
		HeaderForegroundProperty = AvaloniaProperty.Register<UserPromptControl, IBrush?>(nameof(HeaderForeground));

		// Status icon
		StandardStatusIconProperty = AvaloniaProperty.Register<UserPromptControl, MessageBoxImage>(nameof(StandardStatusIcon), MessageBoxImage.None);
		// The icon is an object, so it can hold any content; StatusIconTemplate decides how that
		// content is shown.
		StatusIconProperty = AvaloniaProperty.Register<UserPromptControl, object?>(nameof(StatusIcon), coerce: coerceStatusIconImageSource);
		StatusIconTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate?>(nameof(StatusIconTemplate));
		// Nullable bool: null is a third state next to true and false, and it is passed through
		// the coerce callback like the other values.
		IsStatusIconVisibleProperty = AvaloniaProperty.Register<UserPromptControl, bool?>(nameof(IsStatusIconVisible), coerce: coerceIsStatusIconVisible);

		// Content
		ContentClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(ContentClipboardText), coerce: coerceContentClipboardText);
		// Positive infinity as the default means the content area has no size cap until a value is
		// set.
		ContentMaxHeightProperty = AvaloniaProperty.Register<UserPromptControl, double>(nameof(ContentMaxHeight), double.PositiveInfinity);
		ContentMaxWidthProperty = AvaloniaProperty.Register<UserPromptControl, double>(nameof(ContentMaxWidth), double.PositiveInfinity);
		// Disabled, not Hidden, makes the scroll viewer measure content at the viewport width, so
		// wide content is held to the prompt's width, while the Auto vertical bar appears only
		// when the content is taller than the viewport.
		HorizontalScrollBarVisibilityProperty = AvaloniaProperty.Register<UserPromptControl, ScrollBarVisibility>(nameof(HorizontalScrollBarVisibility), ScrollBarVisibility.Disabled);
		VerticalScrollBarVisibilityProperty = AvaloniaProperty.Register<UserPromptControl, ScrollBarVisibility>(nameof(VerticalScrollBarVisibility), ScrollBarVisibility.Auto);

		// Check box
		CheckBoxContentProperty = AvaloniaProperty.Register<UserPromptControl, object?>(nameof(CheckBoxContent), coerce: coerceEmptyStringContent);
		CheckBoxContentClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(CheckBoxContentClipboardText), coerce: coerceCheckBoxContentClipboardText);
		CheckBoxContentTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate?>(nameof(CheckBoxContentTemplate));
		// Two-way by default, so a binding that gives no mode still writes the user's check back
		// to its source.
		IsCheckedProperty = AvaloniaProperty.Register<UserPromptControl, bool>(nameof(IsChecked), defaultBindingMode: BindingMode.TwoWay);

		// Expanded information
		ExpandedInformationCollapsedHeaderTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(ExpandedInformationCollapsedHeaderText), coerce: coerceEmptyString);
		ExpandedInformationContentProperty = AvaloniaProperty.Register<UserPromptControl, object?>(nameof(ExpandedInformationContent), coerce: coerceEmptyStringContent);
		ExpandedInformationContentClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(ExpandedInformationContentClipboardText), coerce: coerceExpandedInformationContentClipboardText);
		ExpandedInformationContentTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate?>(nameof(ExpandedInformationContentTemplate));
		ExpandedInformationExpandedHeaderTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(ExpandedInformationExpandedHeaderText), coerce: coerceEmptyString);
		// Two-way by default, like IsChecked, so the expanded state flows back to a bound source.
		IsExpandedProperty = AvaloniaProperty.Register<UserPromptControl, bool>(nameof(IsExpanded), defaultBindingMode: BindingMode.TwoWay);

		// Footer
		FooterProperty = AvaloniaProperty.Register<UserPromptControl, object?>(nameof(Footer), coerce: coerceEmptyStringContent);
		FooterClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(FooterClipboardText), coerce: GetNonEmptyFooterClipboardText);
		FooterIconProperty = AvaloniaProperty.Register<UserPromptControl, object?>(nameof(FooterIcon));
		FooterIconTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate?>(nameof(FooterIconTemplate));
		FooterTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate?>(nameof(FooterTemplate));
		// Nullable like IsStatusIconVisible, so null stays a separate case from false.
		IsFooterIconVisibleProperty = AvaloniaProperty.Register<UserPromptControl, bool?>(nameof(IsFooterIconVisible), coerce: coerceIsFooterIconVisible);

		// Tray
		TrayBackgroundProperty = AvaloniaProperty.Register<UserPromptControl, IBrush?>(nameof(TrayBackground));
		TrayForegroundProperty = AvaloniaProperty.Register<UserPromptControl, IBrush?>(nameof(TrayForeground));

		// Shared theme and shadow properties
		IsAnimationEnabledProperty = ThemeProperties.IsAnimationEnabledProperty.AddOwner<UserPromptControl>();
		// AddOwner shares ShadowChrome's property instance, so a template can bind a ShadowChrome
		// directly to these values, and the defaults carry over: elevation 4, shadow on, black
		// color, opacity 0.3.
		ElevationProperty = ShadowChrome.ElevationProperty.AddOwner<UserPromptControl>();
		IsShadowEnabledProperty = ShadowChrome.IsShadowEnabledProperty.AddOwner<UserPromptControl>();
		ShadowColorProperty = ShadowChrome.ShadowColorProperty.AddOwner<UserPromptControl>();
		ShadowOpacityProperty = ShadowChrome.ShadowOpacityProperty.AddOwner<UserPromptControl>();

		// Read-only state
		CanExpandProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(nameof(CanExpand), o => o.CanExpand);
		// Direct properties with only a getter are read-only from outside; bindings see a new
		// value only when the control raises a change notification for it.
		HasAlignedHeaderProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(nameof(HasAlignedHeader), o => o.HasAlignedHeader);
		HasCheckBoxContentProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(nameof(HasCheckBoxContent), o => o.HasCheckBoxContent);
		HasExpandedInformationContentProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(nameof(HasExpandedInformationContent), o => o.HasExpandedInformationContent);
		HasFooterProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(nameof(HasFooter), o => o.HasFooter);
		HasHeaderProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(nameof(HasHeader), o => o.HasHeader);

		// Obsolete aliases
#pragma warning disable CS0618
		FooterImageSourceProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, IImage?>(nameof(FooterImageSource), o => o.FooterImageSource, (o, v) => o.FooterImageSource = v);
		HasFooterImageProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(nameof(HasFooterImage), o => o.HasFooterImage);
		HasStatusImageProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(nameof(HasStatusImage), o => o.HasStatusImage);
		StandardStatusImageProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, MessageBoxImage>(nameof(StandardStatusImage), o => o.StandardStatusImage, (o, v) => o.StandardStatusImage = v);
		StatusImageSourceProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, IImage?>(nameof(StatusImageSource), o => o.StatusImageSource, (o, v) => o.StatusImageSource = v);
#pragma warning restore CS0618

		// Called last, once every property field above has been assigned, so handlers that refer
		// to those fields find them set.
		RegisterClassHandlers();
	}

	#endregion
}
