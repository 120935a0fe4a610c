namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies where a ribbon shows its quick access toolbar.
/// </summary>
public enum RibbonQuickAccessToolBarLocation
{
	/// <summary>Above the ribbon (in the title bar where possible).</summary>
	Above,

	/// <summary>Below the ribbon.</summary>
	Below,
}
