using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes a <see cref="RecentDocumentControl"/> to UI automation.
/// </summary>
public class RecentDocumentControlAutomationPeer : ItemsControlAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="RecentDocumentControlAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="RecentDocumentControl"/>.</param>
	public RecentDocumentControlAutomationPeer(RecentDocumentControl owner) : base(owner) { }

	/// <summary>
	/// Resets the cached children cache.
	/// </summary>
	internal void ResetChildrenCache() => RaiseChildrenChangedEvent();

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
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.List;

	/// <summary>
	/// Gets the class name for this <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>The class name.</returns>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <summary>
	/// Gets the value that represents the type of control for the associated <see cref="RecentDocumentControl"/>.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "recent documents";

}
