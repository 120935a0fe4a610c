using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies which parts of a ribbon's state a <see cref="RibbonSerializer"/> saves and restores.
/// </summary>
[Flags]
public enum RibbonSerializerOptions
{
	/// <summary>Nothing.</summary>
	None = 0,

	/// <summary>The layout mode.</summary>
	LayoutMode = 1,

	/// <summary>Whether the ribbon is minimized.</summary>
	MinimizedState = 2,

	/// <summary>Whether the quick access toolbar shows labels.</summary>
	QuickAccessToolBarAllowLabels = 4,

	/// <summary>The items on the quick access toolbar.</summary>
	QuickAccessToolBarItems = 8,

	/// <summary>The location of the quick access toolbar.</summary>
	QuickAccessToolBarLocation = 16,

	/// <summary>The mode of the quick access toolbar.</summary>
	QuickAccessToolBarMode = 32,

	/// <summary>Everything.</summary>
	All = LayoutMode | MinimizedState | QuickAccessToolBarAllowLabels | QuickAccessToolBarItems | QuickAccessToolBarLocation | QuickAccessToolBarMode,
}
