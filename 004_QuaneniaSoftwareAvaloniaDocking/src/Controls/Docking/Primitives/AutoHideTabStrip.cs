using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>The tabs of auto-hidden tool containers on a dock host edge (items: the containers, one tab group each).</summary>
public class AutoHideTabStrip : ItemsControl
{
	/// <inheritdoc />
	protected override Control CreateContainerForItemOverride(object item, int index, object recycleKey) => new AutoHideTabGroup();

	/// <inheritdoc />
	protected override bool NeedsContainerOverride(object item, int index, out object recycleKey) => this.NeedsContainer<AutoHideTabGroup>(item, out recycleKey);

	/// <inheritdoc />
	protected override void PrepareContainerForItemOverride(Control container, object item, int index)
	{
		// The container goes to the popup when it slides out, so the group lists its windows instead of holding it
		if (container is AutoHideTabGroup group && item is ToolWindowContainer toolWindowContainer)
			group.ItemsSource = toolWindowContainer.Windows;
	}
}
