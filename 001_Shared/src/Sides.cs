using System;

namespace QuaneniaSoftware.UI.Avalonia;

/// <summary>
/// Specifies sides of a rectangle.
/// </summary>
[Flags]
public enum Sides
{
	/// <summary>The left side.</summary>
	Left = 1,
	/// <summary>The top side.</summary>
	Top = 2,
	/// <summary>The right side.</summary>
	Right = 4,
	/// <summary>The bottom side.</summary>
	Bottom = 8,
}
