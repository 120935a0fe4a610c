using Avalonia.Automation;
using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes a <see cref="BarGalleryItem"/> to UI automation.
/// </summary>
public class BarGalleryItemAutomationPeer : ControlAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="BarGalleryItemAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="BarGalleryItem"/>.</param>
	public BarGalleryItemAutomationPeer(BarGalleryItem owner) : base(owner) { }

	/// <summary>
	/// Returns the string that uniquely identifies the <see cref="Avalonia.Automation.Automation.AutomationIdProperty" />. Overrides <see cref="AutomationPeer.GetAutomationIdCore" />.
	/// </summary>
	/// <returns>The string that identifies the element.</returns>
	protected override string GetAutomationIdCore() => AutomationPeerExtensions.ResolveAutomationId(this, base.GetAutomationIdCore);

	/// <summary>
	/// Gets the class name for this <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>The class name.</returns>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <summary>
	/// Gets the value that represents the type of control for the associated <see cref="BarGalleryItem"/>.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "bar gallery item";

	/// <summary>
	/// Gets the string representing the name for the associated
	/// <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>
	/// The string that contains the label.
	/// </returns>
	protected override string GetNameCore() => AutomationPeerExtensions.ResolveName(this, base.GetNameCore);

}
