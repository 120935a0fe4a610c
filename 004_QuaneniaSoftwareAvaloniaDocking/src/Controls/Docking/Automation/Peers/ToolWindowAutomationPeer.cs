/*
 * Reuses the base docking-window automation peer for tool windows, overriding only the localized
 * control type string.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers
{
	
	public class ToolWindowAutomationPeer : global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers.DockingWindowAutomationPeerBase
	{
		
		public ToolWindowAutomationPeer(global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.ToolWindow owner) : 
				base(owner)
		{
		}
		
		protected override string GetLocalizedControlTypeCore()
		{
			return "tool window";
		}

	}
	
}
