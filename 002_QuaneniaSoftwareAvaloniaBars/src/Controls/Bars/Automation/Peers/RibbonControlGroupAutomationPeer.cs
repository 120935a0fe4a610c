namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using global::Avalonia.Automation.Peers;
 
	/// <summary>
  /// Represents an automation peer that provides UI automation for a <see cref="RibbonControlGroup"/>.
  /// </summary>
  public class RibbonControlGroupAutomationPeer : global::Avalonia.Automation.Peers.ControlAutomationPeer
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonControlGroupAutomationPeer"/> class.
    /// </summary>
    public RibbonControlGroupAutomationPeer(RibbonControlGroup owner)
      : base(owner)
    { }

    /// <inheritdoc/>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
		  // The group type applies only while this peer is visible. RibbonGroupAutomationPeer
		  // replaces it with its children.
		  return AutomationControlType.Group;
		}
	
    /// <inheritdoc/>
		protected override string GetClassNameCore()
		{
		  return base.Owner.GetType().Name;
		}

    /// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
		  return "ribbon control group";
		}
    
		/// <inheritdoc/>
    protected override string GetNameCore()
    {
      // The group has no name of its own, since its children are what get exposed.
      return null;
    }
	}
}
