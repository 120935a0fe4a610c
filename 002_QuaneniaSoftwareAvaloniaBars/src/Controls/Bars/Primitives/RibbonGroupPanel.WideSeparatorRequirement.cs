namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

public partial class RibbonGroupPanel
{
	/// <summary>
	/// Specifies whether a wide separator is required between two children of a ribbon group.
	/// </summary>
	private enum WideSeparatorRequirement
	{
		/// <summary>No wide separator.</summary>
		None,

		/// <summary>A wide separator is required.</summary>
		Required,
	}
}
