namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies the size variant of a bar item; the values are ordered from smallest to largest.
/// </summary>
public enum VariantSize
{
	/// <summary>The item has moved to an overflow menu (simplified layout).</summary>
	Overflow = -1,

	/// <summary>The item is collapsed.</summary>
	Collapsed,

	/// <summary>A small item (icon only, or icon and label in a row).</summary>
	Small,

	/// <summary>A medium item (icon and label in a row).</summary>
	Medium,

	/// <summary>A large item (large icon over the label).</summary>
	Large,
}
