namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using global::Avalonia.Automation;
  using global::Avalonia.Automation.Peers;
  using System.Collections.Generic;

  /// <summary>
  /// Represents an automation peer that provides UI automation for a <see cref="RibbonBackstageTabItem"/>.
  /// </summary>
  public class RibbonBackstageTabItemAutomationPeer : global::Avalonia.Automation.Peers.ListItemAutomationPeer
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonBackstageTabItemAutomationPeer"/> class.
    /// </summary>
    public RibbonBackstageTabItemAutomationPeer(RibbonBackstageTabItem owner)
      : base(owner)
    { }

		/// <inheritdoc/>
    protected override string GetAutomationIdCore()
    {
      // The base lookup is passed in as a delegate for ResolveAutomationId to use.
      return this.ResolveAutomationId(base.GetAutomationIdCore);
    }

		/// <inheritdoc/>
		protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
		{
		  // No child peers are reported, so the tab's header content is not exposed separately.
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
		  return "ribbon backstage tab";
		}

    /// <inheritdoc/>
    protected override string GetNameCore()
    {
      // The name is resolved through ResolveName, with the base name lookup handed over as a
      // delegate.
      return this.ResolveName(base.GetNameCore);
    }
  }
}
