using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// The tabs of one auto-hidden tool container (items: its tool windows). Hovering or clicking a tab slides its window
/// out through the dock host's <see cref="AutoHidePopupController"/>; leaving the tabs lets the popup close.
/// </summary>
public class AutoHideTabGroup : ItemsControl
{
	private ToolWindow hoveredWindow;

	private AutoHidePopupController Controller => this.FindAncestorOfType<DockHost>()?.GetAutoHidePopupController();

	private static ToolWindow WindowAt(object source)
		=> (source as Visual)?.GetSelfAndVisualAncestors().OfType<ContentControl>().FirstOrDefault(x => x.Tag is ToolWindow)?.Tag as ToolWindow;

	/// <inheritdoc />
	protected override bool NeedsContainerOverride(object item, int index, out object recycleKey)
	{
		recycleKey = DefaultRecycleKey;
		return true;
	}

	/// <inheritdoc />
	protected override Control CreateContainerForItemOverride(object item, int index, object recycleKey) => new ContentControl();

	/// <inheritdoc />
	protected override void PrepareContainerForItemOverride(Control container, object item, int index)
	{
		// A tab shows the window's title (the window itself stays in its container)
		if (container is ContentControl tab && item is ToolWindow window)
		{
			tab.Tag = window;
			tab[!ContentControl.ContentProperty] = window[!DockingWindow.TitleProperty];
		}
	}

	/// <inheritdoc />
	protected override void OnPointerMoved(PointerEventArgs e)
	{
		base.OnPointerMoved(e);
		var window = WindowAt(e.Source);
		if (window == this.hoveredWindow)
			return;

		this.hoveredWindow = window;
		this.Controller?.BeginAutoHide(window, false);
	}

	/// <inheritdoc />
	protected override void OnPointerExited(PointerEventArgs e)
	{
		base.OnPointerExited(e);
		this.Controller?.EndAutoHide(this.hoveredWindow, false);
		this.hoveredWindow = null;
	}

	/// <inheritdoc />
	protected override void OnPointerPressed(PointerPressedEventArgs e)
	{
		base.OnPointerPressed(e);
		if (e.Handled || WindowAt(e.Source) is not { } window)
			return;

		e.Handled = true;
		this.Controller?.BeginAutoHide(window, true);
	}
}
