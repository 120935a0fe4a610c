using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a button that shows a person or entity as an image or, for text content, its initials.
/// </summary>
public class Avatar : Button
{
	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new AvatarAutomationPeer(this);
}
