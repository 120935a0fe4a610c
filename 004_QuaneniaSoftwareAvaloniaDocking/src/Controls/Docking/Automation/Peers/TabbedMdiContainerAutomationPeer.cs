/*
 * Gives a tabbed MDI container the shared docking-container automation behavior of its base peer,
 * changing only the localized control type.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers
{
	
	public class TabbedMdiContainerAutomationPeer : global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers.DockingWindowContainerBaseAutomationPeer
	{
		
		public TabbedMdiContainerAutomationPeer(global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.TabbedMdiContainer owner) : 
				base(owner)
		{
		}
		
		protected override string GetLocalizedControlTypeCore()
		{
			return "tabbed mdi container";
		}

	}
	
}
