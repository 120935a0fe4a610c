/*
 * Exposes a workspace to automation as a content control reported as a pane, with its class name
 * taken from the owner's runtime type and a fixed localized type.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers
{
	
	public class WorkspaceAutomationPeer : global::Avalonia.Automation.Peers.ContentControlAutomationPeer
	{
		
		public WorkspaceAutomationPeer(global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Workspace owner) : 
				base(owner)
		{
		}
		
		protected override global::Avalonia.Automation.Peers.AutomationControlType GetAutomationControlTypeCore()
		{
			return global::Avalonia.Automation.Peers.AutomationControlType.Pane;
		}
		
		protected override string GetClassNameCore()
		{
			global::Avalonia.Controls.ContentControl owner = this.Owner;
			return owner.GetType().Name;
		}
		
		protected override string GetLocalizedControlTypeCore()
		{
			return "workspace";
		}

	}
	
}
