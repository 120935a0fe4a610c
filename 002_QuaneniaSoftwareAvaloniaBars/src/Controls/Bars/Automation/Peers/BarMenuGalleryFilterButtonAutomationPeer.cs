using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes a <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.BarMenuGalleryFilterButton"/> to UI automation.
/// </summary>
public class BarMenuGalleryFilterButtonAutomationPeer : BarPopupButtonBaseAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuGalleryFilterButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.BarMenuGalleryFilterButton"/>.</param>
	public BarMenuGalleryFilterButtonAutomationPeer(BarMenuGalleryFilterButton owner) : base(owner) { }

	/// <summary>
	/// Gets the value that represents the type of control for the associated <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.BarMenuGalleryFilterButton"/>.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "bar menu gallery filter button";

}
