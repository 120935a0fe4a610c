/*
 * Gives a tool window container the shared docking-container automation behavior of its base peer,
 * changing only the localized control type.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers
{
	
	public class ToolWindowContainerAutomationPeer : global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers.DockingWindowContainerBaseAutomationPeer
	{
		
		public ToolWindowContainerAutomationPeer(global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.ToolWindowContainer owner) : 
				base(owner)
		{
		}
		
		protected override string GetLocalizedControlTypeCore()
		{
			return "tool window container";
		}

	}
	
}
