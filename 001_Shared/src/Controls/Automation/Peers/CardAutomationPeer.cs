using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents a <see cref="ButtonAutomationPeer" /> implementation for <see cref="Card" /> controls.
/// </summary>
public class CardAutomationPeer : ButtonAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="CardAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">The owner.</param>
	public CardAutomationPeer(Card owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the control type of the element that is associated with this object.
	/// </summary>
	/// <returns>The UIA type.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Group;

	/// <summary>
	/// Gets the UIA localized control type name for the type.
	/// </summary>
	/// <returns>The control name.</returns>
	protected override string GetLocalizedControlTypeCore()
		=> "card";
}
