namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using global::Avalonia.Automation.Peers;
  using System.Collections.Generic;

  /// <summary>
  /// Represents an automation peer that provides UI automation for a <see cref="RibbonBackstageHeaderButton"/>.
  /// </summary>
  public class RibbonBackstageHeaderButtonAutomationPeer : global::Avalonia.Automation.Peers.ButtonAutomationPeer
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonBackstageHeaderButtonAutomationPeer"/> class.
    /// </summary>
    public RibbonBackstageHeaderButtonAutomationPeer(RibbonBackstageHeaderButton owner)
      : base(owner)
    { }
    
		/// <inheritdoc/>
    protected override string GetAutomationIdCore()
    {
      // The base lookup is passed in as a delegate, so ResolveAutomationId decides whether and
      // when it runs.
      return this.ResolveAutomationId(base.GetAutomationIdCore);
    }
    
		/// <inheritdoc/>
		protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
		{
		  // No child peers are reported, so the header content is not exposed separately.
		  return null;
		}
		
		/// <inheritdoc/>
		protected override string GetClassNameCore()
		{
		  // The runtime type name lets a derived button report its own class name.
		  return base.Owner.GetType().Name;
		}

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
		  return "ribbon backstage header button";
		}
		
	}
}
