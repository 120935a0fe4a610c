namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies when the labels of ribbon groups are shown.
/// </summary>
public enum RibbonGroupLabelMode
{
	/// <summary>Labels are shown in the classic layout and hidden in the simplified layout.</summary>
	Default,

	/// <summary>Labels are always shown.</summary>
	Visible,

	/// <summary>Labels are never shown.</summary>
	Collapsed,
}
