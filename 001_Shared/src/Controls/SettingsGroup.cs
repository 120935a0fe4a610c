using System.Collections.Generic;
using System.Diagnostics;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.LogicalTree;
using Avalonia.Metadata;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a settings group that can contain <see cref="SettingsCard"/> controls and <see cref="SettingsExpander"/>
/// controls.
/// </summary>
/// <remarks>
/// <see cref="SettingsGroup"/> controls are meant to be used in a <see cref="SettingsPage"/>.
/// </remarks>
[TemplatePart(Name = "PART_DescriptionPresenter", Type = typeof(ContentPresenter))]
[TemplatePart(Name = "PART_HeaderPresenter", Type = typeof(ContentPresenter))]
[TemplatePart(Name = "PART_ItemsPresenter", Type = typeof(ItemsPresenter))]
[DebuggerDisplay("SettingsGroup; Header=[{" + nameof(SettingsGroup.Header) + "}]")]
public class SettingsGroup : ItemsControl {

	/// <summary>
	/// Identifies the <see cref="Description"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> DescriptionProperty =
		AvaloniaProperty.Register<SettingsGroup, object?>(nameof(Description));
	
	/// <summary>
	/// Identifies the <see cref="DescriptionTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> DescriptionTemplateProperty =
		AvaloniaProperty.Register<SettingsGroup, IDataTemplate?>(nameof(DescriptionTemplate));
	
	/// <summary>
	/// Identifies the <see cref="Header"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> HeaderProperty =
		AvaloniaProperty.Register<SettingsGroup, object?>(nameof(Header));
	
	/// <summary>
	/// Identifies the <see cref="HeaderTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> HeaderTemplateProperty =
		AvaloniaProperty.Register<SettingsGroup, IDataTemplate?>(nameof(HeaderTemplate));

	/// <summary>
	/// Identifies the <see cref="IsAnimationEnabled"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsAnimationEnabledProperty = ThemeProperties.IsAnimationEnabledProperty.AddOwner<SettingsGroup>();

	/// <summary>
	/// Identifies the <see cref="IsDescriptionVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsDescriptionVisibleProperty =
		AvaloniaProperty.Register<SettingsGroup, bool?>(
			nameof(IsDescriptionVisible),
			coerce: (obj, value) => {
				// An explicit value wins. Null resolves to whether Description holds content, with
				// an empty string counting as none.
				if (obj is SettingsGroup control)
					return value ?? HasContent(control.Description);
				return value;
			});

	/// <summary>
	/// Identifies the <see cref="IsHeaderVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsHeaderVisibleProperty =
		AvaloniaProperty.Register<SettingsGroup, bool?>(
			nameof(IsHeaderVisible),
			coerce: (obj, value) => {
				// Same rule as IsDescriptionVisible, applied to Header.
				if (obj is SettingsGroup control)
					return value ?? HasContent(control.Header);
				return value;
			});
	
	/// <summary>
	/// Identifies the <see cref="IsItemsFooterVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsItemsFooterVisibleProperty =
		AvaloniaProperty.Register<SettingsGroup, bool?>(
			nameof(IsItemsFooterVisible),
			coerce: (obj, value) => {
				// Same rule, applied to ItemsFooter.
				if (obj is SettingsGroup control)
					return value ?? HasContent(control.ItemsFooter);
				return value;
			});

	/// <summary>
	/// Identifies the <see cref="IsItemsHeaderVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsItemsHeaderVisibleProperty =
		AvaloniaProperty.Register<SettingsGroup, bool?>(
			nameof(IsItemsHeaderVisible),
			coerce: (obj, value) => {
				// Same rule, applied to ItemsHeader.
				if (obj is SettingsGroup control)
					return value ?? HasContent(control.ItemsHeader);
				return value;
			});
	
	/// <summary>
	/// Identifies the <see cref="ItemsFooter"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> ItemsFooterProperty =
		AvaloniaProperty.Register<SettingsGroup, object?>(nameof(ItemsFooter));

	/// <summary>
	/// Identifies the <see cref="ItemsFooterTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> ItemsFooterTemplateProperty =
		AvaloniaProperty.Register<SettingsGroup, IDataTemplate?>(nameof(ItemsFooterTemplate));
	
	/// <summary>
	/// Identifies the <see cref="ItemsHeader"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> ItemsHeaderProperty =
		AvaloniaProperty.Register<SettingsGroup, object?>(nameof(ItemsHeader));
	
	/// <summary>
	/// Identifies the <see cref="ItemsHeaderTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> ItemsHeaderTemplateProperty =
		AvaloniaProperty.Register<SettingsGroup, IDataTemplate?>(nameof(ItemsHeaderTemplate));
	
	/// <summary>
	/// Identifies the <see cref="Spacing"/> property.
	/// </summary>
	public static readonly StyledProperty<double> SpacingProperty =
		AvaloniaProperty.Register<SettingsGroup, double>(nameof(Spacing));

	/// <summary>
	/// Holds the presenters hooked by UpdatePart, keyed by template part name, so a re-applied
	/// template can unhook the previous presenter first.
	/// </summary>
	private readonly Dictionary<string, ContentPresenter> presenters = new();

	static SettingsGroup() {
		// Coercion only runs when asked for, so each content change re-coerces its visibility.
		// Otherwise a null visibility would keep the result derived from the old content.
		DescriptionProperty.Changed.AddClassHandler<SettingsGroup>((control, e) => control.CoerceValue(IsDescriptionVisibleProperty));
		HeaderProperty.Changed.AddClassHandler<SettingsGroup>((control, e) => control.CoerceValue(IsHeaderVisibleProperty));
		ItemsFooterProperty.Changed.AddClassHandler<SettingsGroup>((control, e) => control.CoerceValue(IsItemsFooterVisibleProperty));
		ItemsHeaderProperty.Changed.AddClassHandler<SettingsGroup>((control, e) => control.CoerceValue(IsItemsHeaderVisibleProperty));
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SettingsGroup"/> class.
	/// </summary>
	public SettingsGroup() {
		AssemblyInfo.Instance.ValidateLicense(this);

		// Gives the four visibility properties their derived values from construction on, before
		// any of their sources has changed.
		UpdatePseudoClasses();
	}

	/// <summary>
	/// Re-coerces the four derived visibilities. It is called at construction and again when a
	/// template is applied.
	/// </summary>
	private void UpdatePseudoClasses() {
		this.CoerceValue(IsDescriptionVisibleProperty);
		this.CoerceValue(IsHeaderVisibleProperty);
		this.CoerceValue(IsItemsFooterVisibleProperty);
		this.CoerceValue(IsItemsHeaderVisibleProperty);
	}
	
	/// <summary>
	/// Null and the empty string count as no content. Any other object counts, including a
	/// whitespace-only string. With the flag set, an empty string counts as content as well.
	/// </summary>
	private static bool HasContent(object? value, bool isWhitespaceConsideredAnEmptyString = false) {
		if (value is string s && !isWhitespaceConsideredAnEmptyString)
			return !string.IsNullOrEmpty(s);

		return value is not null;
	}

	/// <inheritdoc />
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) => new SettingsCard();
	
	/// <summary>
	/// Gets or sets the description.
	/// </summary>
	[DependsOn(nameof(DescriptionTemplate))]
	public object? Description {
		get => GetValue(DescriptionProperty);
		set => SetValue(DescriptionProperty, value);
	}

	/// <summary>
	/// Gets or sets the description template.
	/// </summary>
	public IDataTemplate? DescriptionTemplate {
		get => GetValue(DescriptionTemplateProperty);
		set => SetValue(DescriptionTemplateProperty, value);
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
	/// Gets or sets the header template.
	/// </summary>
	public IDataTemplate? HeaderTemplate {
		get => GetValue(HeaderTemplateProperty);
		set => SetValue(HeaderTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets a value that determines whether animations are enabled.
	/// </summary>
	public bool IsAnimationEnabled {
		get => GetValue(IsAnimationEnabledProperty);
		set => SetValue(IsAnimationEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets a value that indicates whether the description is visible.
	/// </summary>
	public bool? IsDescriptionVisible {
		get => GetValue(IsDescriptionVisibleProperty);
		set => SetValue(IsDescriptionVisibleProperty, value);
	}
	
	/// <summary>
	/// Gets or sets a value that indicates whether the header is visible.
	/// </summary>
	public bool? IsHeaderVisible {
		get => GetValue(IsHeaderVisibleProperty);
		set => SetValue(IsHeaderVisibleProperty, value);
	}
	
	/// <summary>
	/// Gets or sets a value that indicates whether the items footer is visible.
	/// </summary>
	public bool? IsItemsFooterVisible {
		get => GetValue(IsItemsFooterVisibleProperty);
		set => SetValue(IsItemsFooterVisibleProperty, value);
	}
	
	/// <summary>
	/// Gets or sets a value that indicates whether the items header is visible.
	/// </summary>
	public bool? IsItemsHeaderVisible {
		get => GetValue(IsItemsHeaderVisibleProperty);
		set => SetValue(IsItemsHeaderVisibleProperty, value);
	}
	
	/// <summary>
	/// Gets or sets the items footer.
	/// </summary>
	[DependsOn(nameof(ItemsFooterTemplate))]
	public object? ItemsFooter {
		get => GetValue(ItemsFooterProperty);
		set => SetValue(ItemsFooterProperty, value);
	}

	/// <summary>
	/// Gets or sets the items footer template.
	/// </summary>
	public IDataTemplate? ItemsFooterTemplate {
		get => GetValue(ItemsFooterTemplateProperty);
		set => SetValue(ItemsFooterTemplateProperty, value);
	}
	
	/// <summary>
	/// Gets or sets the items header.
	/// </summary>
	[DependsOn(nameof(ItemsHeaderTemplate))]
	public object? ItemsHeader {
		get => GetValue(ItemsHeaderProperty);
		set => SetValue(ItemsHeaderProperty, value);
	}
	
	/// <summary>
	/// Gets or sets the items header template.
	/// </summary>
	public IDataTemplate? ItemsHeaderTemplate {
		get => GetValue(ItemsHeaderTemplateProperty);
		set => SetValue(ItemsHeaderTemplateProperty, value);
	}

	/// <inheritdoc />
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) => NeedsContainer<SettingsCard>(item, out recycleKey) && NeedsContainer<SettingsExpander>(item, out recycleKey);

	/// <inheritdoc />
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		// Refreshes the derived visibilities for the newly applied template.
		UpdatePseudoClasses();
		
		// Only the description and header presenters join this control's logical tree through
		// UpdatePart.
		UpdatePart(e.NameScope, "PART_DescriptionPresenter");
		UpdatePart(e.NameScope, "PART_HeaderPresenter");
	}

	/// <summary>
	/// Returns <see cref="AutomationPeer"/> implementations for this <see cref="SettingsGroup"/> control by the Avalonia automation infrastructure.
	/// </summary>
	/// <returns>
	/// <see cref="AutomationPeer"/> implementations for this <see cref="SettingsGroup"/> control.
	/// </returns>
	protected override AutomationPeer OnCreateAutomationPeer() => new QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers.SettingsGroupAutomationPeer(this);

	/// <summary>
	/// Adds a template presenter's child to this control's logical children and follows later child
	/// changes. The presenter stored earlier under the same name is unhooked first, so re-applying
	/// the template leaves neither stale children nor a second handler. A missing part is skipped.
	/// </summary>
	private void UpdatePart(INameScope nameScope, string name) {
		if (presenters.TryGetValue(name, out var existing)) {
			if (existing.Child is { } oldChild)
				LogicalChildren.Remove(oldChild);
			existing.PropertyChanged -= PresenterPropertyChanged;
			presenters.Remove(name);
		}

		if (nameScope.Find<ContentPresenter>(name) is { } presenter) {
			if (presenter.Child is { } child)
				LogicalChildren.Add(child);
			presenter.PropertyChanged += PresenterPropertyChanged;
			presenters[name] = presenter;
		}
	}

	/// <summary>
	/// Keeps logical children in step when a tracked presenter replaces its child. The old child is
	/// removed before the new one is added.
	/// </summary>
	private void PresenterPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e) {
		if (e.Property == ContentPresenter.ChildProperty) {
			if (e.OldValue is ILogical logical)
				LogicalChildren.Remove(logical);
			if (e.NewValue is ILogical logical2)
				LogicalChildren.Add(logical2);
		}
	}

	/// <summary>
	/// Gets or sets the spacing.
	/// </summary>
	public double Spacing {
		get => GetValue(SpacingProperty);
		set => SetValue(SpacingProperty, value);
	}
}
