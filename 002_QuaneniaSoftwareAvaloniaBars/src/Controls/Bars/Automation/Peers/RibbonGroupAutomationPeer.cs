/*
 * Exposes a ribbon group to automation as a group whose children skip the control-group layer.
 * Each RibbonControlGroupAutomationPeer or RibbonMultiRowControlGroupAutomationPeer in the base
 * children is replaced, in place, by that peer's own children. Controls inside control groups then
 * appear as direct children of the ribbon group. Name and automation ID pass through ResolveName
 * and ResolveAutomationId, with the base getters supplied.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using global::Avalonia.Automation.Peers;
  using System.Collections.Generic;
  using System.Linq;
 
	/// <summary>
  /// Represents an automation peer that provides UI automation for a <see cref="RibbonGroup"/>.
  /// </summary>
  public class RibbonGroupAutomationPeer : global::Avalonia.Automation.Peers.ControlAutomationPeer
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonGroupAutomationPeer"/> class.
    /// </summary>
    public RibbonGroupAutomationPeer(RibbonGroup owner)
      : base(owner)
    { }

    /// <inheritdoc/>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
		  return AutomationControlType.Group;
		}
		
    /// <inheritdoc/>
    protected override string GetAutomationIdCore()
    {
      return this.ResolveAutomationId(base.GetAutomationIdCore);
    }
    
		/// <inheritdoc/>
		protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
		{
      var baseResult = base.GetChildrenCore()?.ToList();
      
      // Replace control group peers with their children
      if (baseResult != null)
      {
        // The loop walks backwards, so indices not yet visited stay valid when one entry turns
        // into several, and inserted children are never revisited. For example, [A, G(x,y), B]
        // becomes [A, B] after removing G at 1. Inserting y and then x at 1 gives [A, x, y, B].
        for (int index = baseResult.Count - 1; index >= 0; index--)
        {
          if ((baseResult[index] is RibbonControlGroupAutomationPeer) ||
              (baseResult[index] is RibbonMultiRowControlGroupAutomationPeer))
          {
            AutomationPeer controlGroupPeer = (AutomationPeer)baseResult[index];
            baseResult.RemoveAt(index);
            // Only one level is flattened, so a control group nested inside these children stays
            // as it is.
            var children = controlGroupPeer.GetChildren();
            // A control group with null children is simply dropped.
            if (children != null)
            {
              // Inserting in reverse at the same index keeps the children in their original order.
              for (int childIndex = children.Count - 1; childIndex >= 0; childIndex--)
                baseResult.Insert(index, children[childIndex]);
            }
          }
        }
      }
      
      // A null base result stays null.
      return baseResult;
		}
		
		/// <inheritdoc/>
		protected override string GetClassNameCore()
		{
		  return base.Owner.GetType().Name;
		}

    /// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
		  return "ribbon group";
		}
  
    /// <inheritdoc/>
    protected override string GetNameCore()
    {
      return this.ResolveName(base.GetNameCore);
    }
	}
}
