using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// The tabs of auto-hidden tool containers on a dock host edge (items: the containers). Written plainly here: it lists
/// the containers' tabs; the popup that slides them out comes with the auto-hide issue.
/// </summary>
public class AutoHideTabStrip : ItemsControl
{
	/// <inheritdoc />
	protected override Control CreateContainerForItemOverride(object item, int index, object recycleKey) => new AutoHideTabGroup();

	/// <inheritdoc />
	protected override bool NeedsContainerOverride(object item, int index, out object recycleKey) => this.NeedsContainer<AutoHideTabGroup>(item, out recycleKey);
}
