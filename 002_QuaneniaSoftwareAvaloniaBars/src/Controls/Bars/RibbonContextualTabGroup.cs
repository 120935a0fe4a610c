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

	static RibbonContextualTabGroup()
	{
		IsVisibleProperty.Changed.AddClassHandler<RibbonContextualTabGroup>((g, _) => g.OnIsVisibleChanged());
	}

	// The visibility of the group's tabs is coerced from the group's: coerce it again
	private void OnIsVisibleChanged()
	{
		if (BarControlService.GetRootBarControl(this) is Ribbon ribbon)
			BarsHelper.ExecuteOnItemsControlChildren<RibbonTabItem>(ribbon, t =>
			{
				if (t.ContextualTabGroup == this)
					t.CoerceValue(IsVisibleProperty);
			});
	}
}
