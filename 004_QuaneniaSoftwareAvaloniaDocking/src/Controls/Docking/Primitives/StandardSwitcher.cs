using Avalonia.Automation.Peers;
using Avalonia.Controls.Primitives;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>The Ctrl+Tab window switcher. Written minimally here: a grid of items; the switcher job comes with a later issue.</summary>
public class StandardSwitcher : TemplatedControl
{
	private readonly Grid grid = new();

	/// <summary>Returns the grid of items.</summary>
	internal Panel GetGrid() => this.grid;

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new StandardSwitcherAutomationPeer(this);
}
