using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>An item of the window switcher: one docking window.</summary>
public class StandardSwitcherItem : ContentControl
{
	/// <summary>Identifies the <see cref="IsSelected"/> property.</summary>
	public static readonly StyledProperty<bool> IsSelectedProperty = AvaloniaProperty.Register<StandardSwitcherItem, bool>(nameof(IsSelected));

	/// <summary>Whether the item is selected.</summary>
	public bool IsSelected
	{
		get => this.GetValue(IsSelectedProperty);
		set => this.SetValue(IsSelectedProperty, value);
	}

	/// <summary>The window the item represents.</summary>
	internal DockingWindow RepresentedWindow => this.Content as DockingWindow;

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new StandardSwitcherItemAutomationPeer(this);
}
