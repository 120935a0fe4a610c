/*
 * Exposes a recent-document item to UI automation as a list item that can also be toggled, with
 * the toggle state mirroring the item's pinned flag. Reading the state and toggling both cast the
 * owner to RecentDocumentItem, and toggling hands off to TogglePin. The peer reports no children
 * and takes its class name from the owner's runtime type.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
  using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
	using global::Avalonia.Automation;
	using global::Avalonia.Controls;
	using global::Avalonia.Controls.Primitives;
	using global::Avalonia.Automation.Peers;
	using global::Avalonia.Automation.Provider;
	using System.Collections.Generic;
	
	/// <summary>
  /// Represents an automation peer that provides UI automation for a <see cref="RecentDocumentItem"/>.
  /// </summary>
  public class RecentDocumentItemAutomationPeer : global::Avalonia.Automation.Peers.ButtonAutomationPeer, global::Avalonia.Automation.Provider.IToggleProvider
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RecentDocumentItemAutomationPeer"/> class.
    /// </summary>
    public RecentDocumentItemAutomationPeer(RecentDocumentItem owner)
      : base((Button)owner)
    { }
		
		/// <inheritdoc/>
    ToggleState IToggleProvider.ToggleState
    {
      get
      {
        // When the owner is not a RecentDocumentItem, the pin flag cannot be read, so
        // Indeterminate is reported instead of On or Off.
        RecentDocumentItem ownerControl = base.Owner as RecentDocumentItem;
        if (ownerControl == null)
          return ToggleState.Indeterminate;
        return (ownerControl.IsPinned ? ToggleState.On : ToggleState.Off);
      }
    }
		
		/// <inheritdoc/>
    void IToggleProvider.Toggle()
    {
      // A disabled element rejects the toggle with ElementNotEnabledException, and the pin state
      // is left as it was.
      if (!this.IsEnabled())
        throw new ElementNotEnabledException();

      var ownerControl = base.Owner as RecentDocumentItem;
      // If the owner is not a RecentDocumentItem, this call does nothing.
      ownerControl?.TogglePin();
    }
			
		/// <inheritdoc/>
    protected override string GetAutomationIdCore()
    {
      return this.ResolveAutomationId(base.GetAutomationIdCore);
    }
    
    /// <inheritdoc/>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
		  return AutomationControlType.ListItem;
		}
		
		/// <inheritdoc/>
		protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
		{
		  // Returning null means no child peers are reported for the item's content.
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
		  return "recent document";
		}
	}
}
