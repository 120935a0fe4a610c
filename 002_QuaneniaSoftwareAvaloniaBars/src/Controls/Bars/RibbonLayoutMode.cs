namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies the layout mode of a ribbon and of the bar controls in it.
/// </summary>
public enum RibbonLayoutMode
{
	/// <summary>The classic layout: groups with large, medium and small items in several rows.</summary>
	Classic,

	/// <summary>The simplified layout: one row of items.</summary>
	Simplified,
}
