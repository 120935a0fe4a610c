using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes a <see cref="BarMenuGallery"/> to UI automation.
/// </summary>
public class BarMenuGalleryAutomationPeer : BarGalleryBaseAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuGalleryAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="BarMenuGallery"/>.</param>
	public BarMenuGalleryAutomationPeer(BarMenuGallery owner) : base(owner) { }

	/// <summary>
	/// When overridden in a derived class, is called by <see cref="AutomationPeer.GetLocalizedControlType" />.
	/// </summary>
	/// <returns>The value that is returned by <see cref="AutomationPeer.GetLocalizedControlType" />.</returns>
	protected override string GetLocalizedControlTypeCore() => "bar menu gallery";

}
