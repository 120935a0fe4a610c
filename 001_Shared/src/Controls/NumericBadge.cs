namespace QuaneniaSoftware.UI.Avalonia.Controls;

using System;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;

/// <summary>
/// Displays a small value or indicator over or adjacent to a control.
/// </summary>
public class NumericBadge : Badge {

	#region Exposed Styled Properties

	/// <summary>
	/// Identifies the <see cref="Count"/> property.
	/// </summary>
	public static readonly StyledProperty<int> CountProperty = AvaloniaProperty.Register<NumericBadge, int>(
		nameof(Count),
		-1);

	/// <summary>
	/// Identifies the <see cref="IsActiveWhenZero"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsActiveWhenZeroProperty = AvaloniaProperty.Register<NumericBadge, bool>(
		nameof(IsActiveWhenZero),
		false);

	/// <summary>
	/// Identifies the <see cref="OverflowCount"/> property.
	/// </summary>
	public static readonly StyledProperty<int> OverflowCountProperty = AvaloniaProperty.Register<NumericBadge, int>(
		nameof(OverflowCount),
		99);

	/// <summary>
	/// Identifies the <see cref="OverflowStringFormat"/> property.
	/// </summary>
	public static readonly StyledProperty<string> OverflowStringFormatProperty = AvaloniaProperty.Register<NumericBadge, string>(
		nameof(OverflowStringFormat),
		"{0}+");

	#endregion

	#region Exposed Regular Properties

	/// <inheritdoc />
	protected override Type StyleKeyOverride => typeof(Badge);

	#endregion

	#region Constructors, Initializers and Finalizers

	/// <summary>
	/// Initializes internal static members of the <see cref="NumericBadge"/> class.
	/// </summary>
	static NumericBadge() {
		// Coerce the content to display the count
		ContentProperty.OverrideMetadata<NumericBadge>(new StyledPropertyMetadata<object>(coerce:
			static (obj, value) => obj is NumericBadge numericBadge
				? (numericBadge.OverflowCount > 0 && numericBadge.Count > numericBadge.OverflowCount)
					? string.Format(numericBadge.OverflowStringFormat, numericBadge.OverflowCount)
					: (numericBadge.Count >= 0) ? numericBadge.Count.ToString() : string.Empty
				: value
		));

		// Any incoming value is ignored. A positive count makes the badge active, a negative count
		// (the default is -1) makes it inactive, and zero follows IsActiveWhenZero.
		IsActiveProperty.OverrideMetadata<NumericBadge>(new StyledPropertyMetadata<bool>(coerce:
			static (obj, value) => obj is NumericBadge numericBadge
				? (numericBadge.Count != 0) ? (numericBadge.Count > 0) : numericBadge.IsActiveWhenZero
				: value
		));

		// Coercion runs only when it is triggered, so changing an input re-coerces Content.
		// Example: Count 150 with OverflowCount 99 and format "{0}+" shows "99+". A negative count
		// shows an empty string, and OverflowCount of 0 or less turns overflow display off.
		CountProperty.Changed.AddClassHandler<Badge>(static (target, e) => target.CoerceValue(ContentProperty));
		OverflowCountProperty.Changed.AddClassHandler<Badge>(static (target, e) => target.CoerceValue(ContentProperty));
		// Count affects both Content and IsActive, so it has a second handler here.
		CountProperty.Changed.AddClassHandler<Badge>(static (target, e) => target.CoerceValue(IsActiveProperty));
		IsActiveWhenZeroProperty.Changed.AddClassHandler<Badge>(static (target, e) => target.CoerceValue(IsActiveProperty));
	}

	/// <inheritdoc />
	protected override void CoerceAllProperties() {
		// The base coercions run first, then both values this class overrides are recomputed from
		// the current count.
		base.CoerceAllProperties();
		this.CoerceValue(ContentProperty);
		this.CoerceValue(IsActiveProperty);
	}

	#endregion

	#region Exposed Styled Property Accessors

	/// <summary>
	/// Gets or sets the number that is shown on the <see cref="NumericBadge"/>.
	/// </summary>
	public int Count {
		get => this.GetValue(CountProperty);
		set => this.SetValue(CountProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the badge is active when the <see cref="NumericBadge"/> number is 0.
	/// </summary>
	public bool IsActiveWhenZero {
		get => this.GetValue(IsActiveWhenZeroProperty);
		set => this.SetValue(IsActiveWhenZeroProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum number that can be shown. When <see cref="Count"/> is set to a higher number,
	/// this property specifies the number displayed, as defined by <see cref="OverflowStringFormat"/>. The default value is 99.
	/// </summary>
	public int OverflowCount {
		get => this.GetValue(OverflowCountProperty);
		set => this.SetValue(OverflowCountProperty, value);
	}

	/// <summary>
	/// Gets or sets the value used to format the content of the <see cref="NumericBadge"/> when <see cref="Count"/> goes over <see cref="OverflowCount"/>.
	/// </summary>
	public string OverflowStringFormat {
		get => this.GetValue(OverflowStringFormatProperty);
		set => this.SetValue(OverflowStringFormatProperty, value);
	}

	#endregion

	#region Overridden Methods

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new Automation.Peers.NumericBadgeAutomationPeer(this);

	/// <inheritdoc />
	public override string ToString()
		=> $"{this.GetType().FullName}[Count='{this.Count}']";

	#endregion
}
