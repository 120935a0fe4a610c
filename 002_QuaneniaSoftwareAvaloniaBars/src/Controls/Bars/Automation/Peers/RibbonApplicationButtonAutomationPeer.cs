namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	/// <summary>
  /// Represents an automation peer that provides UI automation for a <see cref="RibbonApplicationButton"/>.
  /// </summary>
  public class RibbonApplicationButtonAutomationPeer : BarButtonAutomationPeer
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonApplicationButtonAutomationPeer"/> class.
    /// </summary>
    public RibbonApplicationButtonAutomationPeer(RibbonApplicationButton owner)
      : base(owner)
    { }

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
		  // Only the localized type text differs from the inherited BarButtonAutomationPeer.
		  return "ribbon application button";
		}
	}
}
