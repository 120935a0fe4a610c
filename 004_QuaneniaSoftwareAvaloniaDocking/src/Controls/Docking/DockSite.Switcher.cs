using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

// The Ctrl+Tab window switcher: Ctrl+Tab opens it over the site, further Tab (Shift+Tab) moves the selection, releasing
// Ctrl activates the selected window, Esc closes it without a change.
public partial class DockSite
{
	/// <summary>
	/// Created on the first Ctrl+Tab and reused afterward.
	/// </summary>
	private Popup switcherPopup;

	static DockSite()
	{
		// Bubbling, so a tab control that has the focus switches its own tabs; the switcher takes what nothing inside handled
		KeyDownEvent.AddClassHandler<DockSite>((x, e) => x.OnSwitcherKeyDown(e), RoutingStrategies.Bubble);
		// Tunnel, so the Ctrl release reaches the switcher before a focused control can handle it.
		KeyUpEvent.AddClassHandler<DockSite>((x, e) => x.OnSwitcherKeyUp(e), RoutingStrategies.Tunnel);

		// With the focus nowhere the keys go to the top level itself (or the switcher's popup): its dock site takes them
		KeyDownEvent.AddClassHandler<TopLevel>((x, e) => GetDockSite(x, e)?.OnSwitcherKeyDown(e), RoutingStrategies.Tunnel);
		KeyUpEvent.AddClassHandler<TopLevel>((x, e) => GetDockSite(x, e)?.OnSwitcherKeyUp(e), RoutingStrategies.Tunnel);
	}

	/// <summary>
	/// Only keys whose source is the top level itself are handled. The switcher's own popup root
	/// maps back to its site; any other top level uses its first dock site.
	/// </summary>
	private static DockSite GetDockSite(TopLevel topLevel, KeyEventArgs e)
		=> e.Source != topLevel ? null
			: topLevel is PopupRoot { Parent: Popup { Parent: DockSite site } } ? site : topLevel.GetVisualDescendants().OfType<DockSite>().FirstOrDefault();

	/// <summary>The open window switcher, if any.</summary>
	internal StandardSwitcher GetOpenSwitcher() => this.switcherPopup is { IsOpen: true, Child: StandardSwitcher switcher } ? switcher : null;

	private void OnSwitcherKeyDown(KeyEventArgs e)
	{
		// HasFlag also matches Ctrl+Shift+Tab; Shift only picks the direction.
		if (e.Key == Key.Tab && e.KeyModifiers.HasFlag(KeyModifiers.Control))
		{
			var forward = !e.KeyModifiers.HasFlag(KeyModifiers.Shift);
			if (this.GetOpenSwitcher() is { } switcher)
				switcher.MoveSelection(forward);
			else
				this.OpenSwitcher(forward);
			e.Handled = true;
		}
		else if (e.Key == Key.Escape && this.GetOpenSwitcher() is not null)
		{
			this.switcherPopup.IsOpen = false;
			e.Handled = true;
		}
	}

	private void OnSwitcherKeyUp(KeyEventArgs e)
	{
		// Only a Ctrl release commits. Releasing Tab or Shift does nothing.
		if (e.Key is not (Key.LeftCtrl or Key.RightCtrl) || this.GetOpenSwitcher() is not { } switcher)
			return;

		// The switcher closes before activation, so the activated window is not behind an open
		// popup.
		this.switcherPopup.IsOpen = false;
		switcher.SelectedWindow?.Activate();
	}

	private void OpenSwitcher(bool forward)
	{
		var windows = this.GetOpenWindows().ToArray();
		// With no open window, no switcher opens.
		if (windows.Length == 0)
			return;

		if (this.switcherPopup is null)
		{
			this.switcherPopup = new Popup { PlacementTarget = this, Placement = PlacementMode.Center, Child = new StandardSwitcher() };
			// A logical child of the site, so the popup and switcher are part of the site's
			// logical tree.
			this.LogicalChildren.Add(this.switcherPopup);
		}

		var switcher = (StandardSwitcher)this.switcherPopup.Child;
		switcher.SetWindows(windows, this.ActiveWindow);
		if (!forward)
		{
			switcher.MoveSelection(false);
			switcher.MoveSelection(false);
		}

		this.switcherPopup.IsOpen = true;
	}
}
