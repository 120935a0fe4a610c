namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the horizontal position of an adornment (e.g. a badge) relative to the adorned element, from left to right.
/// </summary>
public enum AdornmentHorizontalAlignment
{
	/// <summary>Outside the left edge.</summary>
	Left,

	/// <summary>Centered on the left edge.</summary>
	CenterAroundLeft,

	/// <summary>Inside, flush with the left edge.</summary>
	LeftInterior,

	/// <summary>Ending at the center.</summary>
	Outer,

	/// <summary>Centered on the center.</summary>
	CenterAroundInterior,

	/// <summary>Starting at the center.</summary>
	Inner,

	/// <summary>Inside, flush with the right edge.</summary>
	RightInterior,

	/// <summary>Centered on the right edge.</summary>
	CenterAroundExterior,

	/// <summary>Outside the right edge.</summary>
	Right,
}
