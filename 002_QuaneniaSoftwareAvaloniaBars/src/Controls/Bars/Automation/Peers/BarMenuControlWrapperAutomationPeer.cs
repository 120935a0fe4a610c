using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes a <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.BarMenuControlWrapper"/> to UI automation.
/// </summary>
public class BarMenuControlWrapperAutomationPeer : MenuItemAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuControlWrapperAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.BarMenuControlWrapper"/>.</param>
	public BarMenuControlWrapperAutomationPeer(BarMenuControlWrapper owner) : base(owner) { }

	/// <summary>
	/// Gets the class name for this <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>The class name.</returns>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <summary>
	/// Gets the value that represents the type of control for the associated <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.BarMenuControlWrapper"/>.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "bar menu control wrapper";

	/// <summary>
	/// Gets the string that can represent the name of the <see cref="AutomationPeer.GetName()"/> in the accessibility tree. This value is used
	/// internally, callers should use <see cref="AutomationPeer.GetName()"/> which forwards to this method.
	/// </summary>
	/// <returns>The string that contains the name.</returns>
	protected override string GetNameCore() {
		// This stays null unless the header is a Control, so a text or data header falls back to
		// the base name.
		string hosted = null;
		// The wrapper announces the BarControlService.LabelProperty value read through the peer of
		// the control it hosts.
		if (Owner is BarMenuControlWrapper menuControlWrapper && menuControlWrapper.Header is Control headerControl)
			hosted = (ControlAutomationPeer.CreatePeerForElement(headerControl) as ControlAutomationPeer).GetStringPropertyValue(BarControlService.LabelProperty);
		// Only a null label falls back to the base menu item name. An empty label is returned as
		// is.
		return hosted ?? base.GetNameCore();
	}

}
