using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// The items control of a classic MDI host (its panel is a <see cref="StandardMdiPanel"/>): each document shows in a
/// <see cref="WindowControl"/>, cascaded; pressing a window activates its document and closing it closes the document.
/// </summary>
public class StandardMdiItemsControl : ItemsControl
{
	/// <inheritdoc />
	protected override bool NeedsContainerOverride(object item, int index, out object recycleKey)
	{
		recycleKey = null;
		return true;
	}

	/// <inheritdoc />
	protected override Control CreateContainerForItemOverride(object item, int index, object recycleKey)
	{
		var windowControl = new WindowControl { Width = 360, Height = 240 };
		windowControl.AddHandler(PointerPressedEvent, (_, _) => (windowControl.Content as DockingWindow)?.Activate(), RoutingStrategies.Tunnel);
		windowControl.AddHandler(WindowControl.ClosingEvent, (_, e) =>
		{
			// The document closes through its site (events, breadcrumbs); its window goes with it
			e.Cancel = true;
			(windowControl.Content as DockingWindow)?.Close();
		});
		return windowControl;
	}

	/// <inheritdoc />
	protected override void PrepareContainerForItemOverride(Control container, object item, int index)
	{
		if (container is not WindowControl windowControl || item is not DockingWindow window)
			return;

		windowControl.Content = window;
		windowControl[!WindowControl.TitleProperty] = window[!DockingWindow.TitleProperty];
		windowControl.Left = windowControl.Top = 24 * (index % 8);
	}
}
