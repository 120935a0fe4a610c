namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies which size variants an item may take.
/// </summary>
public enum ItemVariantBehavior
{
	/// <summary>All variants.</summary>
	All,

	/// <summary>Always the large variant.</summary>
	AlwaysLarge,

	/// <summary>Always the medium variant.</summary>
	AlwaysMedium,

	/// <summary>Always the small variant.</summary>
	AlwaysSmall,

	/// <summary>Any variant but the large one.</summary>
	NeverLarge,

	/// <summary>Any variant but the medium one.</summary>
	NeverMedium,

	/// <summary>Any variant but the small one.</summary>
	NeverSmall,
}
