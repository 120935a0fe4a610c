namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies whether an item may collapse when space runs short.
/// </summary>
public enum ItemCollapseBehavior
{
	/// <summary>The item collapses when its kind allows it.</summary>
	Default,

	/// <summary>The item may always collapse.</summary>
	Always,

	/// <summary>The item never collapses.</summary>
	Never,
}
