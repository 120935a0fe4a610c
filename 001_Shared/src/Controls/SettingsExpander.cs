using System.Collections.Generic;
using System.Diagnostics;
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
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Metadata;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents an expandable settings control that displays a header and a list of
/// <see cref="SettingsCard"/> items in its expandable region.
/// </summary>
[PseudoClasses(
	WrappedLayoutPseudoClass,
	ExpandedPseudoClass)]
[TemplatePart(
   name: "PART_HeaderPresenter",
   type: typeof(ContentPresenter))]
[TemplatePart(
   name: "PART_HeaderIconPresenter",
   type: typeof(ContentPresenter))]
[TemplatePart(
   name: "PART_DescriptionPresenter",
   type: typeof(ContentPresenter))]
[TemplatePart(
   name: "PART_ContentPresenter",
   type: typeof(ContentPresenter))]
[TemplatePart(
   name: "PART_ItemsPresenter",
   type: typeof(ItemsPresenter))]
[TemplatePart(
   name: "PART_ItemsHeaderPresenter",
   type: typeof(ContentPresenter))]
[TemplatePart(
   name: "PART_ItemsFooterPresenter",
   type: typeof(ContentPresenter))]
[DebuggerDisplay("SettingsExpander; Header=[{Header}]")]
public class SettingsExpander : ItemsControl {

	/// <summary>
	/// Both pseudo-class names are listed in the PseudoClasses attribute, so renaming one here also
	/// changes the selectors that styles must use.
	/// </summary>
	private const string WrappedLayoutPseudoClass = ":wrapped";
	private const string ExpandedPseudoClass = ":expanded";

	/// <summary>
	/// Maps each template part name to the presenter currently registered for it, so there is at
	/// most one presenter per name.
	/// </summary>
	private readonly Dictionary<string, ContentPresenter> presenters = [];
	/// <summary>
	/// Backing field for the HasContent direct property; only its private setter changes it, so a
	/// change is always raised.
	/// </summary>
	private bool hasContent;

	/// <summary>
	/// Identifies the <see cref="Content"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<object> ContentProperty =
		AvaloniaProperty.Register<SettingsExpander, object>(
			nameof(Content),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="ContentTemplate"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate> ContentTemplateProperty =
		AvaloniaProperty.Register<SettingsExpander, IDataTemplate>(
			nameof(ContentTemplate));

	/// <summary>
	/// Identifies the <see cref="Description"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<object> DescriptionProperty =
		AvaloniaProperty.Register<SettingsExpander, object>(
			nameof(Description),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="DescriptionTemplate"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate> DescriptionTemplateProperty =
		AvaloniaProperty.Register<SettingsExpander, IDataTemplate>(
			nameof(DescriptionTemplate));

	/// <summary>
	/// Identifies the <see cref="HasContent"/> dependency property.
	/// </summary>
	public static readonly DirectProperty<SettingsExpander, bool> HasContentProperty =
		AvaloniaProperty.RegisterDirect<SettingsExpander, bool>(
			nameof(HasContent),
			o => o.HasContent);

	/// <summary>
	/// Identifies the <see cref="Header"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<object> HeaderProperty =
		AvaloniaProperty.Register<SettingsExpander, object>(
			nameof(Header),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="HeaderIcon"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<object> HeaderIconProperty =
		AvaloniaProperty.Register<SettingsExpander, object>(
			nameof(HeaderIcon),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="HeaderIconTemplate"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate> HeaderIconTemplateProperty =
		AvaloniaProperty.Register<SettingsExpander, IDataTemplate>(
			nameof(HeaderIconTemplate));

	/// <summary>
	/// Identifies the <see cref="HeaderTemplate"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate> HeaderTemplateProperty =
		AvaloniaProperty.Register<SettingsExpander, IDataTemplate>(
			nameof(HeaderTemplate));

	/// <summary>
	/// Identifies the <see cref="HorizontalContentAlignment"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<HorizontalAlignment> HorizontalContentAlignmentProperty =
		AvaloniaProperty.Register<SettingsExpander, HorizontalAlignment>(
			nameof(HorizontalContentAlignment),
			defaultValue: HorizontalAlignment.Stretch);

	/// <summary>
	/// Identifies the <see cref="IsAnimationEnabled"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> IsAnimationEnabledProperty =
		ThemeProperties.IsAnimationEnabledProperty.AddOwner<SettingsExpander>();

	/// <summary>
	/// Identifies the <see cref="IsDescriptionVisible"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsDescriptionVisibleProperty =
		AvaloniaProperty.Register<SettingsExpander, bool?>(
			nameof(IsDescriptionVisible),
			defaultValue: default,
			coerce: (o, v) => (o is SettingsExpander c && !v.HasValue) ? CoerceHasValue(c.Description) : v);

	/// <summary>
	/// Identifies the <see cref="IsExpanded"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> IsExpandedProperty =
		AvaloniaProperty.Register<SettingsExpander, bool>(
			nameof(IsExpanded),
			defaultValue: false,
			defaultBindingMode: BindingMode.TwoWay);

	/// <summary>
	/// Identifies the <see cref="IsHeaderIconVisible"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsHeaderIconVisibleProperty =
		AvaloniaProperty.Register<SettingsExpander, bool?>(
			nameof(IsHeaderIconVisible),
			defaultValue: default,
			coerce: (o, v) => (o is SettingsExpander c && !v.HasValue) ? CoerceHasValue(c.HeaderIcon) : v);

	/// <summary>
	/// Identifies the <see cref="IsHeaderVisible"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsHeaderVisibleProperty =
		AvaloniaProperty.Register<SettingsExpander, bool?>(
			nameof(IsHeaderVisible),
			defaultValue: default,
			coerce: (o, v) => (o is SettingsExpander c && !v.HasValue) ? CoerceHasValue(c.Header) : v);

	/// <summary>
	/// Identifies the <see cref="IsItemsFooterVisible"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsItemsFooterVisibleProperty =
		AvaloniaProperty.Register<SettingsExpander, bool?>(
			nameof(IsItemsFooterVisible),
			defaultValue: default,
			coerce: (o, v) => (o is SettingsExpander c && !v.HasValue) ? CoerceHasValue(c.ItemsFooter) : v);

	/// <summary>
	/// Identifies the <see cref="IsItemsHeaderVisible"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsItemsHeaderVisibleProperty =
		AvaloniaProperty.Register<SettingsExpander, bool?>(
			nameof(IsItemsHeaderVisible),
			defaultValue: default,
			coerce: (o, v) => (o is SettingsExpander c && !v.HasValue) ? CoerceHasValue(c.ItemsHeader) : v);

	/// <summary>
	/// Identifies the <see cref="IsWrapped"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsWrappedProperty =
		AvaloniaProperty.Register<SettingsExpander, bool?>(
			nameof(IsWrapped),
			defaultValue: default,
			defaultBindingMode: BindingMode.TwoWay,
			coerce: (o, v) => (o is SettingsExpander c && !v.HasValue) ? c.Bounds.Width <= c.WrapThreshold : v);

	/// <summary>
	/// Identifies the <see cref="ItemsFooter"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<object> ItemsFooterProperty =
		AvaloniaProperty.Register<SettingsExpander, object>(
			nameof(ItemsFooter),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="ItemsFooterTemplate"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate> ItemsFooterTemplateProperty =
		AvaloniaProperty.Register<SettingsExpander, IDataTemplate>(
			nameof(ItemsFooterTemplate));

	/// <summary>
	/// Identifies the <see cref="ItemsHeader"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<object> ItemsHeaderProperty =
		AvaloniaProperty.Register<SettingsExpander, object>(
			nameof(ItemsHeader),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="ItemsHeaderTemplate"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate> ItemsHeaderTemplateProperty =
		AvaloniaProperty.Register<SettingsExpander, IDataTemplate>(
			nameof(ItemsHeaderTemplate));

	/// <summary>
	/// Identifies the <see cref="VerticalContentAlignment"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<VerticalAlignment> VerticalContentAlignmentProperty =
		AvaloniaProperty.Register<SettingsExpander, VerticalAlignment>(
			nameof(VerticalContentAlignment),
			defaultValue: VerticalAlignment.Stretch);

	/// <summary>
	/// Identifies the <see cref="WrapThreshold"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<double> WrapThresholdProperty =
		AvaloniaProperty.Register<SettingsExpander, double>(
			nameof(WrapThreshold),
			defaultValue: 470);

	/// <summary>
	/// Each visibility and wrap flag is coerced from another property. These handlers re-run the
	/// coercion whenever that source property changes, because coercion otherwise runs only when
	/// the flag itself is set.
	/// </summary>
	static SettingsExpander() {
		ContentProperty.Changed.AddClassHandler<SettingsExpander>((control, args) => {
			// This is a plain null check, so an empty string Content gives true here. The
			// visibility coercions below treat an empty string as no value.
			control.HasContent = args.NewValue != null;
		});
		DescriptionProperty.Changed.AddClassHandler<SettingsExpander>((control, _) => {
			control.CoerceValue(IsDescriptionVisibleProperty);
		});
		HeaderIconProperty.Changed.AddClassHandler<SettingsExpander>((control, _) => {
			control.CoerceValue(IsHeaderIconVisibleProperty);
		});
		HeaderProperty.Changed.AddClassHandler<SettingsExpander>((control, _) => {
			control.CoerceValue(IsHeaderVisibleProperty);
		});
		ItemsFooterProperty.Changed.AddClassHandler<SettingsExpander>((control, _) => {
			control.CoerceValue(IsItemsFooterVisibleProperty);
		});
		ItemsHeaderProperty.Changed.AddClassHandler<SettingsExpander>((control, _) => {
			control.CoerceValue(IsItemsHeaderVisibleProperty);
		});
		// Both pseudo classes are derived from property values, so they must be refreshed on every
		// change.
		IsExpandedProperty.Changed.AddClassHandler<SettingsExpander>((control, _) => {
			control.UpdatePseudoClasses();
		});
		IsWrappedProperty.Changed.AddClassHandler<SettingsExpander>((control, _) => {
			control.UpdatePseudoClasses();
		});
		// The automatic wrap decision compares width against the threshold. A new threshold can
		// flip it without any size change.
		WrapThresholdProperty.Changed.AddClassHandler<SettingsExpander>((control, _) => {
			control.CoerceValue(IsWrappedProperty);
		});
	}

	/// <inheritdoc/>
	public SettingsExpander() {
		AssemblyInfo.Instance.ValidateLicense(this);

		// Runs every coercion once, so the flags reflect the initial property values instead of
		// waiting for the first change.
		InitializeCoerceValue();

		// Sets the initial pseudo-class state. With IsWrapped still null, :wrapped starts off.
		UpdatePseudoClasses();
	}

	/// <summary>
	/// Shared by the constructor and OnApplyTemplate.
	/// </summary>
	private void InitializeCoerceValue() {
		CoerceValue(IsDescriptionVisibleProperty);
		CoerceValue(IsHeaderIconVisibleProperty);
		CoerceValue(IsHeaderVisibleProperty);
		CoerceValue(IsItemsFooterVisibleProperty);
		CoerceValue(IsItemsHeaderVisibleProperty);
		CoerceValue(IsWrappedProperty);
	}

	/// <summary>
	/// An empty string counts as having no value, while any other non-null object counts as a
	/// value, including a whitespace-only string. For example, Header = "" makes IsHeaderVisible
	/// false, and Header = " " makes it true.
	/// </summary>
	private static bool? CoerceHasValue(object content) {
		return content switch {
			string s => !string.IsNullOrEmpty(s),
			_ => content is not null,
		};
	}

	/// <summary>
	/// Keeps the logical tree in step when a registered presenter swaps its child: the old child is
	/// removed as a logical child of this control and the new one is added. Changes to other
	/// properties are ignored.
	/// </summary>
	void OnContentPresenterParentChanged(object? sender, AvaloniaPropertyChangedEventArgs args) {
		if (args.Property != ContentPresenter.ChildProperty)
			return;
		if (args.OldValue is ILogical oldChild)
			LogicalChildren.Remove(oldChild);
		if (args.NewValue is ILogical newChild)
			LogicalChildren.Add(newChild);
	}

	/// <summary>
	/// When a template is re-applied, the presenter from the previous template is unhooked first
	/// and its child is removed from this control's logical children. Otherwise the old presenter
	/// would keep adding and removing logical children here.
	/// </summary>
	private void RegisterContentPresenter(INameScope nameScope, string name) {
		if (presenters.TryGetValue(name, out var oldPresenter)) {
			var oldChild = oldPresenter.Child;
			if (oldChild is not null)
				LogicalChildren.Remove(oldChild);
			oldPresenter.PropertyChanged -= OnContentPresenterParentChanged;
			presenters.Remove(name);
		}

		// A template that lacks this part returns null. Nothing is registered, and the control
		// works without it.
		var presenter = nameScope.Find<ContentPresenter>(name);
		if (presenter is not null) {
			var child = presenter.Child;
			// The presenter's current child is added to this control's logical children, so
			// presented content takes part in the logical tree (style and resource lookup) under
			// the expander.
			if (child is not null)
				LogicalChildren.Add(child);
			// Later child swaps on this presenter are tracked through
			// OnContentPresenterParentChanged.
			presenter.PropertyChanged += OnContentPresenterParentChanged;
			presenters[name] = presenter;
		}
	}

	private void UpdatePseudoClasses() {
		PseudoClasses.SetWorkaround(ExpandedPseudoClass, IsExpanded);
		// A null IsWrapped maps to no :wrapped class. Coercion normally replaces null with a
		// computed bool.
		PseudoClasses.SetWorkaround(WrappedLayoutPseudoClass, IsWrapped.GetValueOrDefault());
	}

	/// <inheritdoc/>
	protected override void ClearContainerForItemOverride(Control container) {
		// Undoes the three bindings made in PrepareContainerForItemOverride, so a card that is
		// released or recycled keeps none of this expander's values.
		if (container is SettingsCard card) {
			card.ClearValue(SettingsCard.WrapThresholdProperty);
			card.ClearValue(BorderBrushProperty);
			card.ClearValue(StyledElement.ThemeProperty);
		}

		base.ClearContainerForItemOverride(container);
	}

	/// <summary>
	/// Gets or sets the content to be displayed by the expander as part of the expandable region.
	/// </summary>
	[DependsOn(nameof(ContentTemplate))]
	public object Content {
		get => GetValue(ContentProperty);
		set => SetValue(ContentProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="IDataTemplate"/> to apply to the content of the expander.
	/// </summary>
	public IDataTemplate ContentTemplate {
		get => GetValue(ContentTemplateProperty);
		set => SetValue(ContentTemplateProperty, value);
	}

	/// <inheritdoc/>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
		// Every generated container is a new SettingsCard. Items that are already SettingsCard
		// instances are used directly (see NeedsContainerOverride).
		return new SettingsCard();
	}

	/// <summary>
	/// Gets or sets an optional description to include in the header for the expander.
	/// </summary>
	[DependsOn(nameof(DescriptionTemplate))]
	public object Description {
		get => GetValue(DescriptionProperty);
		set => SetValue(DescriptionProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="IDataTemplate"/> to apply to the description of the expander.
	/// </summary>
	public IDataTemplate DescriptionTemplate {
		get => GetValue(DescriptionTemplateProperty);
		set => SetValue(DescriptionTemplateProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether <see cref="Content"/> has content.
	/// </summary>
	internal bool HasContent {
		get => hasContent;
		// SetAndRaise raises a change only when the value actually differs.
		private set => SetAndRaise(HasContentProperty, ref hasContent, value);
	}

	/// <summary>
	/// Gets or sets the content header of the expander.
	/// </summary>
	[DependsOn(nameof(HeaderTemplate))]
	public object Header {
		get => GetValue(HeaderProperty);
		set => SetValue(HeaderProperty, value);
	}

	/// <summary>
	/// Gets or sets the icon of the content header of the expander.
	/// </summary>
	[DependsOn(nameof(HeaderIconTemplate))]
	public object HeaderIcon {
		get => GetValue(HeaderIconProperty);
		set => SetValue(HeaderIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="IDataTemplate"/> to apply to the content header icon of the expander.
	/// </summary>
	public IDataTemplate HeaderIconTemplate {
		get => GetValue(HeaderIconTemplateProperty);
		set => SetValue(HeaderIconTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="IDataTemplate"/> to apply to the content header of the expander.
	/// </summary>
	public IDataTemplate HeaderTemplate {
		get => GetValue(HeaderTemplateProperty);
		set => SetValue(HeaderTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the horizontal alignment of the content.
	/// </summary>
	public HorizontalAlignment HorizontalContentAlignment {
		get => GetValue(HorizontalContentAlignmentProperty);
		set => SetValue(HorizontalContentAlignmentProperty, value);
	}

	/// <summary>
	/// Gets or sets a value that indicates whether the expand animation is enabled.
	/// </summary>
	/// <value>
	/// <c>true</c> if the expand animation is enabled; otherwise, <c>false</c>.
	/// </value>
	public bool IsAnimationEnabled {
		get => GetValue(IsAnimationEnabledProperty);
		set => SetValue(IsAnimationEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="Description"/> is visible.
	/// </summary>
	public bool? IsDescriptionVisible {
		get => GetValue(IsDescriptionVisibleProperty);
		set => SetValue(IsDescriptionVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the expander is currently expanded.
	/// </summary>
	/// <value>
	/// <c>true</c> if the expander is expanded; otherwise, <c>false</c>.
	/// The default value is <c>false</c>.
	/// </value>
	public bool IsExpanded {
		get => GetValue(IsExpandedProperty);
		set => SetValue(IsExpandedProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="HeaderIcon"/> is visible.
	/// </summary>
	public bool? IsHeaderIconVisible {
		get => GetValue(IsHeaderIconVisibleProperty);
		set => SetValue(IsHeaderIconVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="Header"/> is visible.
	/// </summary>
	public bool? IsHeaderVisible {
		get => GetValue(IsHeaderVisibleProperty);
		set => SetValue(IsHeaderVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="ItemsFooter"/> is visible.
	/// </summary>
	public bool? IsItemsFooterVisible {
		get => GetValue(IsItemsFooterVisibleProperty);
		set => SetValue(IsItemsFooterVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="ItemsHeader"/> is visible.
	/// </summary>
	public bool? IsItemsHeaderVisible {
		get => GetValue(IsItemsHeaderVisibleProperty);
		set => SetValue(IsItemsHeaderVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the wrapped layout is used.
	/// When not set, the layout is wrapped while the width doesn't exceed <see cref="WrapThreshold"/>.
	/// </summary>
	public bool? IsWrapped {
		get => GetValue(IsWrappedProperty);
		set => SetValue(IsWrappedProperty, value);
	}

	/// <summary>
	/// Gets or sets an additional item that will appear below the list of <see cref="ItemsControl.Items"/>.
	/// </summary>
	[DependsOn(nameof(ItemsFooterTemplate))]
	public object ItemsFooter {
		get => GetValue(ItemsFooterProperty);
		set => SetValue(ItemsFooterProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="IDataTemplate"/> to apply to the <see cref="ItemsFooter"/>.
	/// </summary>
	public IDataTemplate ItemsFooterTemplate {
		get => GetValue(ItemsFooterTemplateProperty);
		set => SetValue(ItemsFooterTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets an additional item that will appear above the list of <see cref="ItemsControl.Items"/>.
	/// </summary>
	[DependsOn(nameof(ItemsHeaderTemplate))]
	public object ItemsHeader {
		get => GetValue(ItemsHeaderProperty);
		set => SetValue(ItemsHeaderProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="IDataTemplate"/> to apply to the <see cref="ItemsHeader"/>.
	/// </summary>
	public IDataTemplate ItemsHeaderTemplate {
		get => GetValue(ItemsHeaderTemplateProperty);
		set => SetValue(ItemsHeaderTemplateProperty, value);
	}

	/// <inheritdoc/>
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
		// Returns false when the item is itself a SettingsCard, so such items are placed as they
		// are, without a wrapper card.
		return NeedsContainer<SettingsCard>(item, out recycleKey);
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);
		// Re-runs the coercions so the flags are current once the template's parts exist.
		InitializeCoerceValue();
		// Registration order does not matter, because each part name is handled independently.
		RegisterContentPresenter(e.NameScope, "PART_ContentPresenter");
		RegisterContentPresenter(e.NameScope, "PART_DescriptionPresenter");
		RegisterContentPresenter(e.NameScope, "PART_HeaderPresenter");
		RegisterContentPresenter(e.NameScope, "PART_HeaderIconPresenter");
		RegisterContentPresenter(e.NameScope, "PART_ItemsFooterPresenter");
		RegisterContentPresenter(e.NameScope, "PART_ItemsHeaderPresenter");
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new SettingsExpanderAutomationPeer(this);
	}

	/// <inheritdoc/>
	protected override void OnSizeChanged(SizeChangedEventArgs e) {
		base.OnSizeChanged(e);
		// The automatic wrap decision reads Bounds.Width, so it must be re-evaluated after each
		// resize. With the default threshold of 470, a width of 400 gives wrapped, and a width of
		// 600 gives unwrapped. An explicit true or false set by the caller is kept as it is.
		CoerceValue(IsWrappedProperty);
	}

	/// <inheritdoc/>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		if (container is SettingsCard card) {
			// Cards share the expander's threshold, so they switch layout at the same width as the
			// expander.
			card.BindToProperty(
				SettingsCard.WrapThresholdProperty,
				this,
				WrapThresholdProperty,
				BindingMode.OneWay);
			card.BindToProperty(
				BorderBrushProperty,
				this,
				BorderBrushProperty,
				BindingMode.OneWay);
			// The item container theme is applied to each card as its Theme. Clearing it in
			// ClearContainerForItemOverride restores the card's own theme.
			card.BindToProperty(
				StyledElement.ThemeProperty,
				this,
				ItemContainerThemeProperty,
				BindingMode.OneWay);
		}

		// The bindings are set before the base call, so they are in place during the base
		// preparation.
		base.PrepareContainerForItemOverride(container, item, index);
	}

	/// <summary>
	/// Gets or sets the vertical alignment of the content.
	/// </summary>
	public VerticalAlignment VerticalContentAlignment {
		get => GetValue(VerticalContentAlignmentProperty);
		set => SetValue(VerticalContentAlignmentProperty, value);
	}

	/// <summary>
	/// Gets or sets the threshold size where the control switches from a wrapping to
	/// a non-wrapping (stacked) layout.
	/// </summary>
	public double WrapThreshold {
		get => GetValue(WrapThresholdProperty);
		set => SetValue(WrapThresholdProperty, value);
	}

}
