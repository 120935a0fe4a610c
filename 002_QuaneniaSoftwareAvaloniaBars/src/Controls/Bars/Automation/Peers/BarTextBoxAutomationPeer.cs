using Avalonia.Automation;
using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes a <see cref="BarTextBox"/> to UI automation.
/// </summary>
public class BarTextBoxAutomationPeer : TextBoxAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="BarTextBoxAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="BarTextBox"/>.</param>
	public BarTextBoxAutomationPeer(BarTextBox owner) : base(owner) { }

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
	/// Gets the value that represents the type of control for the associated <see cref="BarTextBox"/>.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "bar textbox";

	/// <summary>
	/// Gets the string representing the name for the associated
	/// <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>
	/// The string that contains the label.
	/// </returns>
	protected override string GetNameCore() => AutomationPeerExtensions.ResolveName(this, base.GetNameCore);

}
