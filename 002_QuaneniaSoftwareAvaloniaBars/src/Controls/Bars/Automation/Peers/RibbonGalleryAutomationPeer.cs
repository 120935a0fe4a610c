/*
 * Exposes a ribbon gallery to automation, with expand and collapse mapped onto the gallery's
 * popup. Expand and Collapse set IsPopupOpen, and ExpandCollapseState reads it back. Both actions
 * throw ElementNotEnabledException when the peer is disabled and do nothing when the owner is not
 * a RibbonGallery. The children list adds peers for the collapsed button and the more button to
 * the base gallery peer's children, each only while that button is visible.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
  using global::Avalonia.Automation;
  using global::Avalonia.Controls;
  using global::Avalonia.Controls.Primitives;
  using global::Avalonia.Automation.Peers;
  using global::Avalonia.Automation.Provider;
 
  /// <summary>
  /// Represents an automation peer that provides UI automation for a <see cref="RibbonGallery"/>.
  /// </summary>
  public class RibbonGalleryAutomationPeer : BarGalleryBaseAutomationPeer, global::Avalonia.Automation.Provider.IExpandCollapseProvider
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonGalleryAutomationPeer"/> class.
    /// </summary>
    public RibbonGalleryAutomationPeer(RibbonGallery owner)
      : base(owner)
    { }
    
		/// <inheritdoc/>
    void IExpandCollapseProvider.Collapse()
    {
      if (!this.IsEnabled())
        throw new ElementNotEnabledException();

      var ownerControl = base.Owner as RibbonGallery;
      if (ownerControl == null)
        return;
        
      ownerControl.IsPopupOpen = false;
    }
    
		/// <inheritdoc/>
    void IExpandCollapseProvider.Expand()
    {
      if (!this.IsEnabled())
        throw new ElementNotEnabledException();

      var ownerControl = base.Owner as RibbonGallery;
      if (ownerControl == null)
        return;
        
      ownerControl.IsPopupOpen = true;
    }
		
		/// <inheritdoc/>
    ExpandCollapseState IExpandCollapseProvider.ExpandCollapseState => 
      ((base.Owner as RibbonGallery)?.IsPopupOpen == true
      ? ExpandCollapseState.Expanded
      : ExpandCollapseState.Collapsed);
		
		/// <inheritdoc/>
    bool IExpandCollapseProvider.ShowsMenu => true;
 
    /// <inheritdoc/>
		protected override System.Collections.Generic.IReadOnlyList<AutomationPeer> GetChildrenCore()
		{
      // The base children may be null; for a RibbonGallery owner, that leaves only the button
      // peers in the result.
      var baseResult = base.GetChildrenCore();

      var ownerControl = base.Owner as RibbonGallery;
      if (ownerControl != null)
      {
        // A new list is built because the base result is typed as a read-only list.
        var result = new System.Collections.Generic.List<AutomationPeer>();
        if (baseResult != null)
          result.AddRange(baseResult);
          
        var collapsedButton = ownerControl.CollapsedButton;
        // The check "== true" skips both a null button and a hidden one.
        if (collapsedButton?.IsVisible == true)
        {
          // CreatePeerForElement can return null, and a null peer is not added.
          var collapsedButtonPeer = CreatePeerForElement(collapsedButton);
          if (collapsedButtonPeer != null)
            result.Add(collapsedButtonPeer);
        }
        
        // Because the more button is appended last, the order is the base children, then the
        // collapsed button, then the more button.
        var moreButton = ownerControl.MoreButton;
        if (moreButton?.IsVisible == true)
        {
          var moreButtonPeer = CreatePeerForElement(moreButton);
          if (moreButtonPeer != null)
            result.Add(moreButtonPeer);
        }

        baseResult = result;
      }
      
      // For an owner that is not a RibbonGallery, the base result is returned unchanged, including
      // null.
      return baseResult;
		}
		
		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
		  return "ribbon gallery";
		}
  }
}
