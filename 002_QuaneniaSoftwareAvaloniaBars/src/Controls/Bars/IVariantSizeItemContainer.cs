using System.Collections.Generic;
using Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a container (e.g. a toolbar or a ribbon tab) that sizes its items with variants until they fit.
/// </summary>
public interface IVariantSizeItemContainer : IOrientedElement
{
	/// <summary>
	/// Gets the variant-size items.
	/// </summary>
	IEnumerable<IVariantSizeItem> Items { get; }

	/// <summary>
	/// Gets the variants to apply in order, or <c>null</c> for the default stepping.
	/// </summary>
	IEnumerable<IVariant>? Variants { get; }

	/// <summary>
	/// Gets or sets whether some items are overflowed.
	/// </summary>
	bool HasOverflowedItems { get; set; }

	/// <summary>
	/// Applies variant sizing for the available size and returns the desired size.
	/// </summary>
	Size ApplyVariantSizing(Size availableSize);
}
