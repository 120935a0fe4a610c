using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>Represents a filter button within a bar menu gallery.</summary>
	[ToolboxItem(false)]
	public class BarMenuGalleryFilterButton : BarPopupButtonBase
	{
		/// <summary>Called to create the <see cref="AutomationPeer"/> associated with this <see cref="BarMenuGalleryFilterButton"/>.</summary>
		protected override AutomationPeer OnCreateAutomationPeer() => new BarMenuGalleryFilterButtonAutomationPeer(this);
	}
}
