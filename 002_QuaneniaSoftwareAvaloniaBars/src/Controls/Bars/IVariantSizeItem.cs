using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents an item whose size a variant-sizing container steps down until the items fit.
/// </summary>
public interface IVariantSizeItem
{
	/// <summary>
	/// Gets the key that identifies the item.
	/// </summary>
	string? Key { get; }

	/// <summary>
	/// Gets or sets the current size variant.
	/// </summary>
	VariantSize VariantSize { get; set; }

	/// <summary>
	/// Gets or sets the index of the current step within the current size variant.
	/// </summary>
	int VariantStepIndex { get; set; }

	/// <summary>
	/// Returns the count of steps that the item offers within a size variant.
	/// </summary>
	int GetVariantStepCount(VariantSize variantSize);

	/// <summary>
	/// Returns whether the item supports a size variant in the container.
	/// </summary>
	bool IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize);

	/// <summary>
	/// Measures the item in its current variant and returns its desired size.
	/// </summary>
	Size MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize);
}
