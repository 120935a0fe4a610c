namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
  using global::Avalonia.Automation.Peers;
  using System.Collections.Generic;
 
  /// <summary>
  /// Represents an automation peer that provides UI automation for a <see cref="RibbonBackstageCloseButton"/>.
  /// </summary>
  public class RibbonBackstageCloseButtonAutomationPeer : global::Avalonia.Automation.Peers.ButtonAutomationPeer
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonBackstageCloseButtonAutomationPeer"/> class.
    /// </summary>
    public RibbonBackstageCloseButtonAutomationPeer(RibbonBackstageCloseButton owner)
      : base(owner)
    { }

		/// <inheritdoc/>
		protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
		{
		  // No child peers are reported, so the button's content is hidden from automation
		  // clients.
		  return null;
		}
		
		/// <inheritdoc/>
		protected override string GetClassNameCore()
		{
		  return base.Owner.GetType().Name;
		}

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
		  return "ribbon backstage close button";
		}

		/// <inheritdoc/>
		protected override string GetNameCore()
		{
		  // The name is this fixed text, whatever the button's content is.
		  return "Close";
		}
	}
}
