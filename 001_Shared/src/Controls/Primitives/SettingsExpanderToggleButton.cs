/*
 * Toggle button that handles key presses and releases only while it holds focus itself, ignoring
 * keys routed through it from elsewhere.
 */
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives
{
	public class SettingsExpanderToggleButton : ToggleButton
	{
		protected override void OnKeyDown(KeyEventArgs e) {
			if (IsFocused) base.OnKeyDown(e);
		}
		protected override void OnKeyUp(KeyEventArgs e) {
			if (IsFocused) {
				base.OnKeyUp(e);
			}
		}
	}
}
