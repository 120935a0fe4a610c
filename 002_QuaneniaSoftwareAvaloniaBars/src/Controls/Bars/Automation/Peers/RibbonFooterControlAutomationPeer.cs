namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using global::Avalonia.Automation.Peers;
 
  /// <summary>
  /// Represents an automation peer that provides UI automation for a <see cref="RibbonFooterControl"/>.
  /// </summary>
  public class RibbonFooterControlAutomationPeer : global::Avalonia.Automation.Peers.ControlAutomationPeer
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonFooterControlAutomationPeer"/> class.
    /// </summary>
    public RibbonFooterControlAutomationPeer(RibbonFooterControl owner)
      : base(owner)
    { }

    /// <inheritdoc/>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
		  // The footer is exposed as a pane, a container rather than an interactive control.
		  return AutomationControlType.Pane;
		}
	
    /// <inheritdoc/>
		protected override string GetClassNameCore()
		{
		  // The runtime type name lets a derived footer report its own class name.
		  return base.Owner.GetType().Name;
		}

    /// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
		  return "ribbon footer";
		}
	}
}
