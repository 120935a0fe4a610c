/*
 * Reports a title bar panel to automation as a pane whose class name is the owner's runtime type
 * name, so subclasses report their own names.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers
{
	
	public class TitleBarPanelAutomationPeer : global::Avalonia.Automation.Peers.ControlAutomationPeer
	{
		
		public TitleBarPanelAutomationPeer(global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.TitleBarPanel owner) : 
				base(owner)
		{
		}
		
		protected override global::Avalonia.Automation.Peers.AutomationControlType GetAutomationControlTypeCore()
		{
			return global::Avalonia.Automation.Peers.AutomationControlType.Pane;
		}
		
		protected override string GetClassNameCore()
		{
			global::Avalonia.Controls.Control owner = this.Owner;
			return owner.GetType().Name;
		}
		
		protected override string GetLocalizedControlTypeCore()
		{
			return "title bar panel";
		}

	}
	
}
