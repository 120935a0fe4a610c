using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a control that displays grouped, inline avatars.
/// </summary>
[TemplatePart("PART_OverflowPanel", typeof(Panel))]
[TemplatePart("PART_OverflowButton", typeof(Button))]
public class AvatarGroup : ItemsControl, IOverflowingItemsControl
{
	/// <summary>
	/// Identifies the <see cref="IsOverflowed"/> avalonia property.
	/// </summary>
	public static readonly DirectProperty<AvatarGroup, bool> IsOverflowedProperty
		= AvaloniaProperty.RegisterDirect<AvatarGroup, bool>(
			nameof(IsOverflowed),
			o => o.IsOverflowed
		);

	/// <summary>
	/// Identifies the <see cref="ItemLength"/> avaloniaProperty.
	/// </summary>
	public static readonly StyledProperty<double> ItemLengthProperty
		= AvaloniaProperty.Register<AvatarGroup, double>(
			nameof(ItemLength),
			40);

	/// <summary>
	/// Identifies the <see cref="MaxInlineCount"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<int> MaxInlineCountProperty
		= AvaloniaProperty.Register<AvatarGroup, int>(
			nameof(MaxInlineCount),
			int.MaxValue);

	/// <summary>
	/// Identifies the <see cref="Orientation"/> avalonia property,
	/// </summary>
	public static readonly StyledProperty<Orientation> OrientationProperty
		= AvaloniaProperty.Register<AvatarGroup, Orientation>(
			nameof(Orientation),
			defaultValue: Orientation.Horizontal);

	/// <summary>
	/// Identifies the <see cref="OverflowedItemCount"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<int> OverflowedItemCountProperty
		= OverflowingItemsControlPanelBase.OverflowedItemCountProperty.AddOwner<AvatarGroup>();

	/// <summary>
	/// Identifies the <see cref="OverflowKind"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<AvatarGroupOverflowKind> OverflowKindProperty
		= AvaloniaProperty.Register<AvatarGroup, AvatarGroupOverflowKind>(
			nameof(OverflowKind),
			AvatarGroupOverflowKind.Popup);

	/// <summary>
	/// Identifies the <see cref="OverflowOrientation"/> avalonia property,
	/// </summary>
	public static readonly StyledProperty<Orientation> OverflowOrientationProperty
		= AvaloniaProperty.Register<AvatarGroup, Orientation>(
			nameof(OverflowOrientation),
			defaultValue: Orientation.Horizontal);

	/// <summary>
	/// Identifies the <see cref="OverflowStringFormat"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<string> OverflowStringFormatProperty
		= AvaloniaProperty.Register<AvatarGroup, string>(
			nameof(OverflowStringFormat),
			"+{0}");

	/// <summary>
	/// Identifies the <see cref="OverlapPercentage"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<double> OverlapPercentageProperty
		= AvaloniaProperty.Register<AvatarGroup, double>(
			nameof(OverlapPercentage),
			0.2);

	/// <summary>
	/// Backing field for the direct property. It is written only through SetAndRaise, so
	/// property-change notifications always fire.
	/// </summary>
	private bool isOverflowed;
	private Panel? overflowPanel;

	/// <summary>
	/// Any property that changes item size, spacing or the inline limit remeasures both panels,
	/// because the overflow split is decided during measure.
	/// </summary>
	static AvatarGroup()
	{
		// Change event handlers
		ItemLengthProperty.Changed.AddClassHandler<AvatarGroup>((x, e) => x.InvalidateOverflowedState());
		MaxInlineCountProperty.Changed.AddClassHandler<AvatarGroup>((x, e) => x.InvalidateOverflowedState());
		OrientationProperty.Changed.AddClassHandler<AvatarGroup>((x, e) => x.InvalidateOverflowedState());
		// A count change only recomputes IsOverflowed. It does not remeasure, so the measure that
		// produced the count is not triggered again.
		OverflowedItemCountProperty.Changed.AddClassHandler<AvatarGroup>((x, e) => x.InvalidateOverflowingState());
		OverflowKindProperty.Changed.AddClassHandler<AvatarGroup>((x, e) => x.OnOverflowKindChanged());
		OverlapPercentageProperty.Changed.AddClassHandler<AvatarGroup>((x, e) => x.InvalidateOverflowedState());
	}

	/// <inheritdoc />
	bool IOverflowingItemsControl.CanOverflow => this.CanOverflow();

	/// <inheritdoc />
	Panel IOverflowingItemsControl.ItemsHostPanel => this.ItemsPanelRoot!;

	/// <inheritdoc />
	Panel? IOverflowingItemsControl.OverflowPanel => this.OverflowPanel;

	/// <summary>
	/// None is the only kind that disables overflow. Every other kind allows items to move out of
	/// the inline panel.
	/// </summary>
	private bool CanOverflow() => this.OverflowKind != AvatarGroupOverflowKind.None;

	/// <summary>
	/// Either panel can still be null if a property changes before the template is applied or the
	/// items panel exists, so each is checked.
	/// </summary>
	private void InvalidateOverflowedState()
	{
		// Get the items host panel
		if (this.ItemsPanelRoot is { } itemsPanelRoot)
			itemsPanelRoot.InvalidateMeasure();

		// Get the overflow panel
		if (this.OverflowPanel is { } overflowPanel)
			overflowPanel.InvalidateMeasure();
	}

	/// <summary>
	/// The remeasure can leave OverflowedItemCount unchanged, so its change handler might not fire.
	/// IsOverflowed also depends on CanOverflow, so it is recomputed here directly.
	/// </summary>
	private void OnOverflowKindChanged()
	{
		// Remeasure the panels
		this.InvalidateOverflowedState();

		// Update the "IsOverflowed" state
		this.InvalidateOverflowingState();
	}

	private Panel? OverflowPanel
	{
		get => this.overflowPanel;
		set => this.overflowPanel = value;
	}

	private void InvalidateOverflowingState()
	{
		// IsOverflowed is true only when overflow is enabled and at least one item overflowed.
		// With OverflowKind None it stays false even if the count is nonzero.
		this.IsOverflowed = this.CanOverflow() && this.OverflowedItemCount > 0;
	}

	/// <inheritdoc />
	protected override void ClearContainerForItemOverride(Control container)
	{
		if (container is Avatar avatar)
		{
			// These clear the bindings made in PrepareContainerForItemOverride, so a reused
			// container no longer follows this group's ItemLength.
			avatar.ClearValue(WidthProperty);
			avatar.ClearValue(HeightProperty);
		}

		base.ClearContainerForItemOverride(container);
	}

	/// <inheritdoc />
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
		=> new Avatar();

	/// <summary>
	/// Gets a value indicating whether the control is in an overflowed state.
	/// </summary>
	public bool IsOverflowed
	{
		get => this.isOverflowed;
		// IsOverflowed is read-only to callers. It is derived only in InvalidateOverflowingState.
		private set => this.SetAndRaise(IsOverflowedProperty, ref this.isOverflowed, value);
	}

	/// <summary>
	/// Gets or sets the length of each item.
	/// </summary>
	public double ItemLength
	{
		get => this.GetValue(ItemLengthProperty);
		set => this.SetValue(ItemLengthProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum number of items to display inline before overflowing.
	/// </summary>
	public int MaxInlineCount
	{
		get => this.GetValue(MaxInlineCountProperty);
		set => this.SetValue(MaxInlineCountProperty, value);
	}

	/// <inheritdoc />
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
		=> this.NeedsContainer<Avatar>(item, out recycleKey);

	/// <inheritdoc />
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);
		// Get fails if the template lacks a Panel named PART_OverflowPanel, so templates must
		// supply one.
		this.OverflowPanel = e.NameScope.Get<Panel>("PART_OverflowPanel");
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new Automation.Peers.AvatarGroupAutomationPeer(this);

	/// <summary>
	/// Gets or sets a value indicating the <see cref="Orientation"/> of items.
	/// </summary>
	public Orientation Orientation
	{
		get => this.GetValue(OrientationProperty);
		set => this.SetValue(OrientationProperty, value);
	}

	/// <summary>
	/// Gets the number of items being overflowed.
	/// </summary>
	public int OverflowedItemCount
	{
		get => this.GetValue(OverflowedItemCountProperty);
		private set => this.SetValue(OverflowedItemCountProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="AvatarGroupOverflowKind"/>.
	/// </summary>
	public AvatarGroupOverflowKind OverflowKind
	{
		get => this.GetValue(OverflowKindProperty);
		set => this.SetValue(OverflowKindProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating the <see cref="Orientation"/> of items in the overflow panel.
	/// </summary>
	public Orientation OverflowOrientation
	{
		get => this.GetValue(OverflowOrientationProperty);
		set => this.SetValue(OverflowOrientationProperty, value);
	}

	/// <summary>
	/// Gets or sets the format to apply to the overflow indicator text.
	/// </summary>
	public string OverflowStringFormat
	{
		get => this.GetValue(OverflowStringFormatProperty);
		set => this.SetValue(OverflowStringFormatProperty, value);
	}

	/// <summary>
	/// Gets or sets the overlap percentage of all inline items, which can be between <c>0</c> and <c>1</c>, inclusive.
	/// </summary>
	public double OverlapPercentage
	{
		get => this.GetValue(OverlapPercentageProperty);
		set => this.SetValue(OverlapPercentageProperty, value);
	}

	/// <inheritdoc />
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
	{
		if (container is Avatar avatar)
		{
			// Width and height both track ItemLength, so every avatar is square. Changing
			// ItemLength resizes all of them without preparing containers again.
			avatar.BindToProperty(WidthProperty, this, ItemLengthProperty);
			avatar.BindToProperty(HeightProperty, this, ItemLengthProperty);
		}

		base.PrepareContainerForItemOverride(container, item, index);
	}
}
