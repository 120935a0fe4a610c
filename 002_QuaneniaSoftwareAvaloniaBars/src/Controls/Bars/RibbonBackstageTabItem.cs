using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a tab of a <see cref="RibbonBackstage"/>.
/// </summary>
public class RibbonBackstageTabItem : TabItem
{
	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonBackstageTabItemAutomationPeer(this);

	/// <summary>Selects the tab on a left press (the backstage leaves the tab control's own press handling out).</summary>
	protected override void OnPointerPressed(PointerPressedEventArgs e)
	{
		base.OnPointerPressed(e);
		if (!e.Handled && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
		{
			this.SetCurrentValue(IsSelectedProperty, true);
			e.Handled = true;
		}
	}
}
