using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies the keys that start key tip mode.
/// </summary>
[Flags]
public enum KeyTipModeShortcuts
{
	/// <summary>No key.</summary>
	None = 0,

	/// <summary>The F10 key.</summary>
	F10 = 1,

	/// <summary>The left Alt key.</summary>
	LeftAlt = 2,

	/// <summary>The right Alt key.</summary>
	RightAlt = 4,

	/// <summary>All keys.</summary>
	All = F10 | LeftAlt | RightAlt,
}
