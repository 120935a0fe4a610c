namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies what is cloned when an item is added to the ribbon quick access toolbar.
/// </summary>
public enum CloneToRibbonQuickAccessToolBarStrategy
{
	/// <summary>The default for the kind of item.</summary>
	Default,

	/// <summary>The item itself: the default strategy under the name the attached property's default uses.</summary>
	Self = Default,

	/// <summary>The parent of the item.</summary>
	Parent,
}
