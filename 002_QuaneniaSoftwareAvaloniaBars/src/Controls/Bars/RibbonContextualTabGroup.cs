using Avalonia;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a contextual tab group of a <see cref="Ribbon"/>: a coloured header over the tabs that name it by key, which
/// are shown only while the group is visible.
/// </summary>
public class RibbonContextualTabGroup : ContentControl
{
	/// <summary>Identifies the <see cref="Key"/> property.</summary>
	public static readonly StyledProperty<string?> KeyProperty =
		AvaloniaProperty.Register<RibbonContextualTabGroup, string?>(nameof(Key));

	/// <summary>Gets or sets the key that tabs use (<see cref="RibbonTabItem.ContextualTabGroupKey"/>) to join the group.</summary>
	public string? Key { get => GetValue(KeyProperty); set => SetValue(KeyProperty, value); }
}
