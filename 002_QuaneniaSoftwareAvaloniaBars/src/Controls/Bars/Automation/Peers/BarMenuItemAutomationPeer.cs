using Avalonia.Automation.Peers;
using System.Collections.Generic;

using QuaneniaSoftware.UI.Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes a <see cref="BarMenuItem"/> to UI automation.
/// </summary>
public class BarMenuItemAutomationPeer : MenuItemAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuItemAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="BarMenuItem"/>.</param>
	public BarMenuItemAutomationPeer(BarMenuItem owner) : base(owner) { }

	/// <summary>
	/// Returns the string that uniquely identifies the <see cref="Avalonia.Automation.Automation.AutomationIdProperty" />. Overrides <see cref="AutomationPeer.GetAutomationIdCore" />.
	/// </summary>
	/// <returns>The string that identifies the element.</returns>
	protected override string GetAutomationIdCore() => AutomationPeerExtensions.ResolveAutomationId(this, base.GetAutomationIdCore);

	/// <summary>
	/// Called by <see cref="AutomationPeer.GetChildren" />.
	/// </summary>
	/// <returns>An element's child peers.</returns>
	protected override IReadOnlyList<AutomationPeer> GetChildrenCore() => null;

	/// <summary>
	/// Gets the class name for this <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>The class name.</returns>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <summary>
	/// Gets the value that represents the type of control for the associated <see cref="BarMenuItem"/>.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "bar menu item";

	/// <summary>
	/// Gets the string representing the name for the associated
	/// <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>
	/// The string that contains the label.
	/// </returns>
	protected override string GetNameCore() => AutomationPeerExtensions.ResolveName(this, base.GetNameCore);

}
