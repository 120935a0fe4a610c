namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies when separators are drawn between ribbon control groups.
/// </summary>
public enum RibbonControlGroupSeparatorMode
{
	/// <summary>The panel decides.</summary>
	Default,

	/// <summary>Separators are always drawn.</summary>
	Always,

	/// <summary>Separators are never drawn.</summary>
	Never,

	/// <summary>Separators are drawn only in a two-row multi-row layout.</summary>
	MultiRowTwoRowOnly,

	/// <summary>Separators are drawn only in a three-row multi-row layout.</summary>
	MultiRowThreeRowOnly,

	/// <summary>Separators are drawn between stacked neighbours of different variant size.</summary>
	StackingNeighborDifferentVariantSize,

	/// <summary>Separators are drawn between stacked neighbours of the same variant size.</summary>
	StackingNeighborSameVariantSize,
}
