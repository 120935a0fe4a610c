using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents a <see cref="ContentControlAutomationPeer" /> implementation for <see cref="Badge" /> controls.
/// </summary>
public class BadgeAutomationPeer : ContentControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BadgeAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">The owner.</param>
	public BadgeAutomationPeer(Badge owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the control type of the element that is associated with this object.
	/// </summary>
	/// <returns>The <see cref="T:Avalonia.Automation.Peers.AutomationControlType" />.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Custom;

	/// <summary>
	/// Gets the name of the class of the item that is associated with this object.
	/// </summary>
	/// <returns>The class name.</returns>
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <summary>
	/// Gets the UIA localized control type name for the type.
	/// </summary>
	/// <returns>The control name.</returns>
	protected override string GetLocalizedControlTypeCore()
		=> "badge";

	/// <summary>
	/// Gets a value indicating whether the element is a content element.
	/// </summary>
	/// <returns><c>false</c>.</returns>
	protected override bool IsContentElementCore() => false;

	/// <summary>
	/// Gets a value indicating whether the element is a control element.
	/// </summary>
	/// <returns><c>false</c>.</returns>
	protected override bool IsControlElementCore() => false;
}
