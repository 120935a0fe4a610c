namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using global::Avalonia.Controls;

/// <summary>
/// Represents the up scroll button for the <see cref="RibbonGallery"/>.
/// </summary>
[System.ComponentModel.ToolboxItem(false)]
public class RibbonGalleryScrollUpButton : RepeatButton {
	
	/// <summary>
	/// Sets up screen tip properties once for this button type.
	/// </summary>
	static RibbonGalleryScrollUpButton() {
		ScreenTipService.ConfigureScreenTipProperties<RibbonGalleryScrollUpButton>();
	}	
}
