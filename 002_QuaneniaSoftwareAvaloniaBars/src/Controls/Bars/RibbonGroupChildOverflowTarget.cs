namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies where the overflowed children of a ribbon group go in the simplified layout.
/// </summary>
public enum RibbonGroupChildOverflowTarget
{
	/// <summary>To the overflow menu of the tab.</summary>
	Tab,

	/// <summary>To the overflow menu of the group.</summary>
	Group,
}
