namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
  using global::Avalonia.Automation.Peers;
 
  /// <summary>
  /// Represents an automation peer that provides UI automation for a <see cref="RibbonGroupLauncherButton"/>.
  /// </summary>
  public class RibbonGroupLauncherButtonAutomationPeer : global::Avalonia.Automation.Peers.ButtonAutomationPeer
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonGroupLauncherButtonAutomationPeer"/> class.
    /// </summary>
    public RibbonGroupLauncherButtonAutomationPeer(RibbonGroupLauncherButton owner)
      : base(owner)
    { }
    
		/// <inheritdoc/>
    protected override string GetAutomationIdCore()
    {
      // The base lookup is passed in as a delegate for ResolveAutomationId to use.
      return this.ResolveAutomationId(base.GetAutomationIdCore);
    }

		/// <inheritdoc/>
		protected override string GetClassNameCore()
		{
		  // The runtime type name lets a derived launcher report its own class name.
		  return base.Owner.GetType().Name;
		}

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
		  return "ribbon group launcher button";
		}
	}
}
