using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a badge to decorate other controls with notifications.
/// </summary>
[TemplatePart(Name = "PART_RootContent", Type = typeof(Visual))]
[PseudoClasses(":hide", ":show")]
[PseudoClasses(":dot")]
public class Badge : ContentControl
{
	/// <summary>
	/// Identifies the <see cref="DotLength"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<double> DotLengthProperty
		= AvaloniaProperty.Register<Badge, double>(
			nameof(DotLength),
			8);

	/// <summary>
	/// Identifies the <see cref="IsActive"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsActiveProperty
		= AvaloniaProperty.Register<Badge, bool>(
			nameof(IsActive),
			true);

	/// <summary>
	/// Identifies the <see cref="IsAnimationEnabled"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsAnimationEnabledProperty
		= ThemeProperties.IsAnimationEnabledProperty.AddOwner<Badge>();

	/// <summary>
	/// Identifies the <see cref="Kind"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<BadgeKind> KindProperty
		= AvaloniaProperty.Register<Badge, BadgeKind>(
			nameof(Kind),
			BadgeKind.Default);

	/// <summary>
	/// Null means the adorned element's visibility is unknown, and the IsVisible coercion then
	/// treats it as visible.
	/// </summary>
	private bool? isAdornedElementVisible;
	private Visual? adornedElement;

	/// <summary>
	/// The badge is visible only when its own IsVisible value, IsActive and the adorned element's
	/// visibility are all true. Each of these changes must re-coerce IsVisible.
	/// </summary>
	static Badge()
	{
		// Override default metadata
		IsVisibleProperty.OverrideMetadata<Badge>(
			new StyledPropertyMetadata<bool>(
				coerce: (o, v) => (o is Badge b) ? ((b.IsAdornedElementVisible ?? true) && v && b.IsActive) : v));

		// Private events
		IsActiveProperty.Changed.AddClassHandler<Badge>(OnIsActiveChanged);

		// Change event handlers
		ContentTemplateProperty.Changed.AddClassHandler<Badge>(CoerceKindValue);
		// Content, ContentTemplate and Kind all feed the Default inference, so a change to any of
		// them recomputes :dot.
		ContentProperty.Changed.AddClassHandler<Badge>(CoerceKindValue);
		KindProperty.Changed.AddClassHandler<Badge>(CoerceKindValue);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="Badge"/> class.
	/// </summary>
	public Badge()
		: base()
	{
		QuaneniaSoftware.Properties.Fundamentals.AssemblyInfo.Instance.ValidateLicense(this);

		// Initialize coerced values
		this.CoerceKindValue();
	}

	internal bool? IsAdornedElementVisible
	{
		get => this.isAdornedElementVisible;
		set
		{
			// The equality check skips coercing IsVisible when the value is unchanged.
			if (this.isAdornedElementVisible != value)
			{
				this.isAdornedElementVisible = value;

				// Coerce the visible value
				this.CoerceValue(IsVisibleProperty);
			}
		}
	}

	/// <summary>
	/// Adapts the class-handler signature to the instance method. Non-Badge senders are ignored.
	/// </summary>
	private static void CoerceKindValue(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs _)
	{
		if (obj as Badge is { } badge)
			badge.CoerceKindValue();
	}

	private static void OnIsActiveChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
	{
		if (obj is not Badge badge)
			return;

		// Becoming active re-coerces IsVisible before :show is applied, because the coercion reads
		// IsActive.
		if (e.GetNewValue<bool>())
		{
			// Coerce visible
			badge.CoerceValue(IsVisibleProperty);

			badge.ShowIndicator();
		}
		else
			badge.HideIndicator();
	}

	// Handle adorned element visible property changes
	private void AdornedElement_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
	{
		if (e.Property == IsVisibleProperty)
			this.CoerceValue(IsVisibleProperty);
	}

	/// <summary>
	/// Gets or sets the visual that the badge is adorning.
	/// </summary>
	private Visual? AdornedElement
	{
		get => this.adornedElement;
		set
		{
			// The handler is detached from the old element before replacing it. Otherwise the old
			// element would keep raising visibility coercions on this badge.
			if (this.adornedElement != null)
				this.adornedElement.PropertyChanged -= this.AdornedElement_PropertyChanged;

			this.adornedElement = value;

			if (this.adornedElement != null)
				this.adornedElement.PropertyChanged += this.AdornedElement_PropertyChanged;
		}
	}

	/// <summary>
	/// Coerces the values of all properties that depend on the template.
	/// </summary>
	protected virtual void CoerceAllProperties()
	{
		// Coerce IsVisibleProperty
		this.CoerceValue(IsVisibleProperty);
	}

	private void CoerceKindValue()
	{
		// Validate Kind property
		bool isKindContent;
		switch (this.Kind)
		{
			case BadgeKind.Dot:
				isKindContent = false;
				break;
			case BadgeKind.Content:
				isKindContent = true;
				break;
			// With no content and no template, the badge renders as a dot.
			default: // Infer from whether content is present
				isKindContent = this.Content is not null || this.ContentTemplate is not null;
				break;
		}

		// Coerce style class
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":dot", !isKindContent);
	}

	/// <summary>
	/// Gets or sets the desired <see cref="double"/> length (diameter) to render if the <see cref="BadgeKind.Dot"/> is the <see cref="Kind"/> being rendered.
	/// </summary>
	public double DotLength
	{
		get => this.GetValue(DotLengthProperty);
		set => this.SetValue(DotLengthProperty, value);
	}

	/// <summary>
	/// Gets or sets whether whether the control is active as an indicator.
	/// </summary>
	public bool IsActive
	{
		get => this.GetValue(IsActiveProperty);
		set => this.SetValue(IsActiveProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether animation is enabled in the control.
	/// </summary>
	public bool IsAnimationEnabled
	{
		get => this.GetValue(IsAnimationEnabledProperty);
		set => this.SetValue(IsAnimationEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="BadgeKind"/> of the control.
	/// </summary>
	public BadgeKind Kind
	{
		get => this.GetValue(KindProperty);
		set => this.SetValue(KindProperty, value);
	}

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size availableSize)
	{
		// Perform default measure logic
		var result = base.MeasureOverride(availableSize);

		// Validate width to maintain round appearance
		if (!this.PseudoClasses.Contains(":dot"))
		{
			// If height is greater than width, match width to height
			if (result.Width < result.Height)
				return result.WithWidth(result.Height);
		}

		// Return result
		return result;
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		// Coerce all template properties
		this.CoerceAllProperties();
		// This runs after base.OnApplyTemplate so the :dot class is correct for the newly applied
		// template.
		this.CoerceKindValue();

		// Get the root content
		this.AdornedElement = e.NameScope.Get<Visual>("PART_RootContent");
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new Automation.Peers.BadgeAutomationPeer(this);

	/// <inheritdoc/>
	public override string ToString() => $"{this.GetType().FullName}[Kind='{this.Kind}']";

	/// <summary>
	/// Each call sets one of :hide and :show and clears the other, so after either call exactly one
	/// is present.
	/// </summary>
	private void HideIndicator()
	{
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":hide", true);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":show", false);
	}

	private void ShowIndicator()
	{
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":show", true);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":hide", false);
	}
}
