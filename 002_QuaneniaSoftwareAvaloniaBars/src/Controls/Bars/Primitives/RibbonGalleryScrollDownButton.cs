namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using global::Avalonia.Controls;

/// <summary>
/// Represents the down scroll button for the <see cref="RibbonGallery"/>.
/// </summary>
[System.ComponentModel.ToolboxItem(false)]
public class RibbonGalleryScrollDownButton : RepeatButton {
	
	/// <summary>
	/// Sets up screen tip properties once for this button type.
	/// </summary>
	static RibbonGalleryScrollDownButton() {
		ScreenTipService.ConfigureScreenTipProperties<RibbonGalleryScrollDownButton>();
	}
}
