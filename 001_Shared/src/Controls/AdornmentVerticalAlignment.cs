namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the vertical position of an adornment (e.g. a badge) relative to the adorned element, from top to bottom.
/// </summary>
public enum AdornmentVerticalAlignment
{
	/// <summary>Outside the top edge.</summary>
	FlushTopExterior,

	/// <summary>Centered on the top edge.</summary>
	CenterAroundTop,

	/// <summary>Inside, flush with the top edge.</summary>
	FlushTopInterior,

	/// <summary>Ending at the center.</summary>
	Outer,

	/// <summary>Centered on the center.</summary>
	CenterAroundInterior,

	/// <summary>Starting at the center.</summary>
	Inner,

	/// <summary>Inside, flush with the bottom edge.</summary>
	FlushBottomInterior,

	/// <summary>Centered on the bottom edge.</summary>
	CenterAroundExterior,

	/// <summary>Outside the bottom edge.</summary>
	FlushBottomExterior,

	/// <summary>Aligned with the top edge; the same as <see cref="FlushTopInterior"/>.</summary>
	Top = FlushTopInterior,
}
