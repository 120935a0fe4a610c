namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a variant-size item that holds variant-size items of its own (e.g. a ribbon group).
/// </summary>
public interface ISubContainerVariantSizeItem : IVariantSizeItem
{
	/// <summary>
	/// Gets whether the item acts as a sub-container.
	/// </summary>
	bool IsSubContainer { get; }

	/// <summary>
	/// Gets whether overflowed child items move into the item itself.
	/// </summary>
	bool OverflowsToSelf { get; }

	/// <summary>
	/// Gets or sets whether some child items are overflowed.
	/// </summary>
	bool HasOverflowedItems { get; set; }
}
