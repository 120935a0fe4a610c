using Avalonia.Automation;
using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// An automation peer for bar galleries.
/// </summary>
public class BarGalleryBaseAutomationPeer : SelectingItemsControlAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="BarGalleryBaseAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="BarGalleryBase"/>.</param>
	public BarGalleryBaseAutomationPeer(BarGalleryBase owner) : base(owner) { }

	/// <summary>
	/// Returns the string that uniquely identifies the <see cref="Avalonia.Automation.Automation.AutomationIdProperty" />. Overrides <see cref="AutomationPeer.GetAutomationIdCore" />.
	/// </summary>
	/// <returns>The string that identifies the element.</returns>
	protected override string GetAutomationIdCore() => AutomationPeerExtensions.ResolveAutomationId(this, base.GetAutomationIdCore);

	/// <summary>
	/// When overridden in a derived class, is called by
	/// <see cref="AutomationPeer.GetAutomationControlType" />
	/// .
	/// </summary>
	/// <returns>
	/// The <see cref="AutomationControlType" />
	/// that is returned by <see cref="AutomationPeer.GetAutomationControlType" />
	/// .
	/// </returns>
	protected override AutomationControlType GetAutomationControlTypeCore() {
		// Every gallery reports MenuItem unless a subclass overrides it, as
		// BarComboBoxAutomationPeer does with ComboBox. Name and automation id go through the
		// shared resolver, and the class name is the owner's runtime type name.
		return AutomationControlType.MenuItem;
	}

	/// <summary>
	/// Gets the class name for this <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>The class name.</returns>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <summary>
	/// Gets the string representing the name for the associated
	/// <see cref="SelectingItemsControlAutomationPeer" />.
	/// </summary>
	/// <returns>
	/// The string that contains the label.
	/// </returns>
	protected override string GetNameCore() => AutomationPeerExtensions.ResolveName(this, base.GetNameCore);

}
