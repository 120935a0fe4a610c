using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>Lays out a title bar: docked items (icon, buttons) at the edges and the last child (the title) filling the rest.</summary>
public class TitleBarPanel : DockPanel
{
	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new TitleBarPanelAutomationPeer(this);

	/// <inheritdoc />
	protected override void OnPointerPressed(PointerPressedEventArgs e)
	{
		base.OnPointerPressed(e);

		// The tool container captures the pointer on a press in its title bar (to watch for a drag), which keeps the
		// gesture recognizer from seeing a double tap, so the title bar raises it itself
		if (e.ClickCount % 2 == 0 && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
			this.RaiseEvent(new TappedEventArgs(Gestures.DoubleTappedEvent, e));
	}
}
