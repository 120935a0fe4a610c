using System.Linq;
using Avalonia;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>The panel of a classic MDI host: windows placed at their own positions; a maximized window fills the panel.</summary>
public class StandardMdiPanel : Canvas
{
	static StandardMdiPanel() => AffectsParentArrange<StandardMdiPanel>(WindowControl.WindowStateProperty);

	/// <inheritdoc />
	protected override Size ArrangeOverride(Size finalSize)
	{
		foreach (var window in this.Children.OfType<WindowControl>().Where(x => x.WindowState == WindowState.Maximized))
			window.LayoutBounds = new Rect(finalSize);

		return base.ArrangeOverride(finalSize);
	}
}
