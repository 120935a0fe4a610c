using Avalonia.Controls;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// The tab of one auto-hidden tool container (its content: the container). Written plainly here: a click docks the
/// container back to its place; the slide-out popup comes with the auto-hide issue.
/// </summary>
public class AutoHideTabGroup : ContentControl
{
	/// <inheritdoc />
	protected override void OnPointerPressed(PointerPressedEventArgs e)
	{
		base.OnPointerPressed(e);
		if (e.Handled || this.Content is not ToolWindowContainer container || !container.DockCommand.CanExecute(null))
			return;

		e.Handled = true;
		container.DockCommand.Execute(null);
	}
}
