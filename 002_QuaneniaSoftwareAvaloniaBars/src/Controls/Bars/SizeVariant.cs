namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using global::Avalonia;

/// <summary>
/// Represents a size variant definition.
/// </summary>
public class SizeVariant : VariantBase, ISizeVariant {
	/// <summary>
	/// Identifies the <see cref="Size"/> property.
	/// </summary>
	public static readonly StyledProperty<VariantSize> SizeProperty =
		AvaloniaProperty.Register<SizeVariant, VariantSize>(nameof(Size), VariantSize.Small);

	/// <summary>
	/// Identifies the <see cref="TargetKey"/> property.
	/// </summary>
	public static readonly StyledProperty<string> TargetKeyProperty =
		AvaloniaProperty.Register<SizeVariant, string>(nameof(TargetKey));

	/// <summary>
	/// Initializes a new instance of the <see cref="SizeVariant"/> class.
	/// </summary>
	public SizeVariant() {
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SizeVariant"/> class.
	/// </summary>
	/// <param name="targetKey">The target key.</param>
	/// <param name="size">The size.</param>
	public SizeVariant(string targetKey, VariantSize size) : this() {
		// Values assigned here have local priority and override styled values.
		this.TargetKey = targetKey;
		this.Size = size;
	}

	/// <summary>
	/// Gets or sets the size.
	/// </summary>
	/// <value>The size.</value>
	public VariantSize Size {
		// Reads Small when never set.
		get => GetValue(SizeProperty);
		set => SetValue(SizeProperty, value);
	}

	/// <summary>
	/// Gets or sets the target key.
	/// </summary>
	public string TargetKey {
		// Has no registered default, so reads null until assigned.
		get => GetValue(TargetKeyProperty);
		set => SetValue(TargetKeyProperty, value);
	}
}
