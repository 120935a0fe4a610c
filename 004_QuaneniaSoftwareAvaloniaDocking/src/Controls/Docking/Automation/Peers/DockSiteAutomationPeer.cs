using Avalonia.Automation.Peers;
using Avalonia.Controls;

#pragma warning disable 1591 // Ignore missing XML comments

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers
{
	/// <summary>
	/// Exposes <see cref="DockSite"/> types to UI Automation.
	/// </summary>
	public class DockSiteAutomationPeer : ControlAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DockSiteAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The owner <see cref="DockSite"/>.</param>
		public DockSiteAutomationPeer(DockSite owner)
			: base(owner)
		{
		}
	
		/// <summary>
		/// Gets the control type for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The control type.</returns>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			// GetChildrenCore is not overridden, so the children come from the base
			// ControlAutomationPeer.
			return AutomationControlType.Group;
		}
	
		/// <summary>
		/// Gets the class name for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The class name.</returns>
		protected override string GetClassNameCore()
		{
			// Returns the runtime type name. DockHostAutomationPeer uses this value as its id
			// prefix when the site has no automation id.
			return Owner.GetType().Name;
		}
	
		/// <summary>
		/// Gets the string that describes the localized control type for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The localized control type.</returns>
		protected override string GetLocalizedControlTypeCore()
		{
			return "dock site";
		}
	}
}
