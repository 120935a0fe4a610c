using System.Collections.Generic;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a set of size variants that are applied together, as one step.
/// </summary>
public interface IVariantSet : IVariant
{
	/// <summary>
	/// Gets the size variants in the set.
	/// </summary>
	IEnumerable<ISizeVariant> SizeVariants { get; }
}
