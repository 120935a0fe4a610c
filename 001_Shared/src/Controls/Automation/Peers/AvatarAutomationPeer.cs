using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents a <see cref="ButtonAutomationPeer" /> implementation for <see cref="Avatar" /> controls.
/// </summary>
public class AvatarAutomationPeer : ButtonAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="AvatarAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">The owner.</param>
	public AvatarAutomationPeer(Avatar owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the UIA localized control type name for the type.
	/// </summary>
	/// <returns>The control name.</returns>
	protected override string GetLocalizedControlTypeCore()
		=> "avatar";
}
