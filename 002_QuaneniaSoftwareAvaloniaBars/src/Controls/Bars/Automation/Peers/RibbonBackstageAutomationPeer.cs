namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	/// <summary>
  /// Represents an automation peer that provides UI automation for a <see cref="RibbonBackstage"/>.
  /// </summary>
  public class RibbonBackstageAutomationPeer : global::Avalonia.Automation.Peers.SelectingItemsControlAutomationPeer
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonBackstageAutomationPeer"/> class.
    /// </summary>
    public RibbonBackstageAutomationPeer(RibbonBackstage owner)
      : base(owner)
    { }
    
		/// <inheritdoc/>
		protected override string GetClassNameCore()
		{
		  // The runtime type name is used, so a derived backstage reports its own class name.
		  return base.Owner.GetType().Name;
		}

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
		  // Selection behaviour is inherited unchanged from SelectingItemsControlAutomationPeer.
		  return "ribbon backstage";
		}
	}
}
