namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using global::Avalonia.Automation.Peers;

	/// <summary>
  /// Represents an automation peer that provides UI automation for a <see cref="RibbonBackstageHeaderSeparator"/>.
  /// </summary>
  public class RibbonBackstageHeaderSeparatorAutomationPeer : global::Avalonia.Automation.Peers.ControlAutomationPeer
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonBackstageHeaderSeparatorAutomationPeer"/> class.
    /// </summary>
    public RibbonBackstageHeaderSeparatorAutomationPeer(RibbonBackstageHeaderSeparator owner)
      : base(owner)
    { }

    /// <inheritdoc/>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
		  // The separator is exposed with the Separator type instead of the default for a plain
		  // control.
		  return AutomationControlType.Separator;
		}
	
    /// <inheritdoc/>
		protected override string GetClassNameCore()
		{
		  return base.Owner.GetType().Name;
		}

    /// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
		  return "ribbon backstage header separator";
		}

    /// <inheritdoc/>
		protected override bool IsContentElementCore()
		{
		  // Returning false keeps the separator out of the content view, so readers that walk only
		  // content skip it.
		  return false;
		}
	}
}
