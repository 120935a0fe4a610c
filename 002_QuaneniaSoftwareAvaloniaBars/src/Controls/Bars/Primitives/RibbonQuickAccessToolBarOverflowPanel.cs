using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {
	/// <summary>Represents the panel within a <see cref="RibbonQuickAccessToolBarOverflowButton"/>.</summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class RibbonQuickAccessToolBarOverflowPanel : OverflowingItemsControlOverflowPanel {

		/// <summary>Initialize a new instance of the <see cref="RibbonQuickAccessToolBarOverflowPanel"/> class.</summary>
		public RibbonQuickAccessToolBarOverflowPanel() {
			// Every new instance starts with 2 units between overflow items, and assigning
			// ItemSpacing later replaces it.
			this.ItemSpacing = 2d;
		}

	}
}
