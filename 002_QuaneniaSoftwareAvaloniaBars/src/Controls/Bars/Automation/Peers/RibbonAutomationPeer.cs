namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
  using global::Avalonia.Automation;
  using global::Avalonia.Controls;
  using global::Avalonia.Controls.Primitives;
  using global::Avalonia.Automation.Peers;
  using global::Avalonia.Automation.Provider;
  using System;
  using System.Linq;
  using System.Collections.Generic;
 
  /// <summary>
  /// Represents an automation peer that provides UI automation for a <see cref="Ribbon"/>.
  /// </summary>
  public class RibbonAutomationPeer : global::Avalonia.Automation.Peers.ControlAutomationPeer, global::Avalonia.Automation.Provider.IExpandCollapseProvider
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonAutomationPeer"/> class.
    /// </summary>
    public RibbonAutomationPeer(Ribbon owner)
      : base(owner)
    { }
		
		/// <inheritdoc/>
    void IExpandCollapseProvider.Collapse()
    {
      // The enabled check runs first, so a disabled ribbon throws before IsMinimizable is tested.
      if (!this.IsEnabled())
        throw new ElementNotEnabledException();

      // If the owner is not a Ribbon, Collapse does nothing and does not throw.
      var ownerControl = base.Owner as Ribbon;
      if (ownerControl != null) 
      {
        // A ribbon that cannot be minimized refuses Collapse. Expand has no such check, since
        // setting IsMinimized to false is always allowed.
        if (!ownerControl.IsMinimizable)
          throw new InvalidOperationException();
          
        ownerControl.IsMinimized = true;
      }
    }
		
		/// <inheritdoc/>
    void IExpandCollapseProvider.Expand()
    {
      if (!this.IsEnabled())
        throw new ElementNotEnabledException();

      var ownerControl = base.Owner as Ribbon;
      if (ownerControl != null)
        ownerControl.IsMinimized = false;
    }
		
		/// <inheritdoc/>
    ExpandCollapseState IExpandCollapseProvider.ExpandCollapseState
    {
      get
      {
        var ownerControl = base.Owner as Ribbon;
        // A non-minimizable ribbon always reports Expanded, in line with Collapse throwing for it.
        if ((ownerControl != null) && (ownerControl.IsMinimizable))
          return (ownerControl.IsMinimized ? ExpandCollapseState.Collapsed : ExpandCollapseState.Expanded);
        return ExpandCollapseState.Expanded;
      }
    }
		
		/// <inheritdoc/>
    bool IExpandCollapseProvider.ShowsMenu => false;
    
    /// <summary>
		/// Raises a property changed automation event for the expand/collapse state of the ribbon.
		/// </summary>
		/// <param name="isMinimized">A value indicating whether the ribbon is minimized.</param>
		internal void RaiseExpandCollapseStatePropertyChangedAutomationEvent(bool isMinimized)
		{
		  // The old value is the opposite of the new one: isMinimized true raises Expanded to
		  // Collapsed, and false raises Collapsed to Expanded.
		  this.RaisePropertyChangedEvent(
		    ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
		    (isMinimized ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed),
		    (isMinimized ? ExpandCollapseState.Collapsed : ExpandCollapseState.Expanded)
		  );
		}
    
    /// <inheritdoc/>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
      // Automation clients see the ribbon as a toolbar.
      return AutomationControlType.ToolBar;
		}
		
		/// <inheritdoc/>
		protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
		{
		  // Remove RibbonTabItem children
		  var result = base.GetChildrenCore()?.ToList();
		  // ToList copies the base children, so removing the tab item peers leaves the base list
		  // unchanged. The tabs are not reported as the ribbon's children.
		  result?.RemoveAll(p => p is RibbonTabItemAutomationPeer);
		  return result;
		}
		
		/// <inheritdoc/>
		protected override string GetClassNameCore()
		{
		  return base.Owner.GetType().Name;
		}
		
		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
		  return "ribbon";
		}
	}
}
