using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents a <see cref="ItemsControlAutomationPeer" /> implementation for <see cref="AvatarGroup" /> controls.
/// </summary>
public class AvatarGroupAutomationPeer : ItemsControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="AvatarGroupAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">The owner.</param>
	public AvatarGroupAutomationPeer(AvatarGroup owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the UIA localized control type name for the type.
	/// </summary>
	/// <returns>The control name.</returns>
	protected override string GetLocalizedControlTypeCore()
		=> "avatar group";
}
