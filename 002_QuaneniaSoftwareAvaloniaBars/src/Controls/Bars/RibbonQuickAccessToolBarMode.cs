namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies whether a ribbon has a quick access toolbar and whether it is shown.
/// </summary>
public enum RibbonQuickAccessToolBarMode
{
	/// <summary>The ribbon has no quick access toolbar.</summary>
	None,

	/// <summary>The quick access toolbar is hidden; the user can show it.</summary>
	Hidden,

	/// <summary>The quick access toolbar is visible.</summary>
	Visible,
}
