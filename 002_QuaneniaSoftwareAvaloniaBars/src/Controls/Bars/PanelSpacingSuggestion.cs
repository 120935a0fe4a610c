using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies on which sides of a child a panel should add spacing.
/// </summary>
[Flags]
public enum PanelSpacingSuggestion
{
	/// <summary>No spacing.</summary>
	None = 0,

	/// <summary>Spacing before the child.</summary>
	Before = 1,

	/// <summary>Spacing after the child.</summary>
	After = 2,

	/// <summary>Spacing before and after the child.</summary>
	Both = Before | After,

	/// <summary>The same as <see cref="Before"/>.</summary>
	Leading = Before,

	/// <summary>The same as <see cref="After"/>.</summary>
	Trailing = After,
}
