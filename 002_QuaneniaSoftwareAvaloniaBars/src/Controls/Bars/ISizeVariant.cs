namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a variant that sets the size of the item with a key.
/// </summary>
public interface ISizeVariant : IVariant
{
	/// <summary>
	/// Gets the size to apply.
	/// </summary>
	VariantSize Size { get; }

	/// <summary>
	/// Gets the key of the item to size.
	/// </summary>
	string? TargetKey { get; }
}
