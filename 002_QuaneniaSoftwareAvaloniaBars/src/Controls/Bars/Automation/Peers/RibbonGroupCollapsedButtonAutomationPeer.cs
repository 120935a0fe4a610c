namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using global::Avalonia;
  using global::Avalonia.Automation.Peers;
  using global::Avalonia.Controls;
  using global::Avalonia.VisualTree;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Represents an automation peer that provides UI automation for a <see cref="Primitives.RibbonGroupCollapsedButton"/>.
  /// </summary>
  public class RibbonGroupCollapsedButtonAutomationPeer : BarButtonAutomationPeer
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonGroupCollapsedButtonAutomationPeer"/> class.
    /// </summary>
    public RibbonGroupCollapsedButtonAutomationPeer(Primitives.RibbonGroupCollapsedButton owner)
      : base(owner)
    { }
    
    /// <summary>
    /// Gets the automation peers of the visual descendants of the object as an <see cref="IEnumerable{T}"/>,
    /// looking into control groups and descendants without a peer.
    /// </summary>
    /// <param name="baseObject">An object which must be a <see cref="Visual"/>.</param>
    static IEnumerable<AutomationPeer> GetLogicalDescendents(AvaloniaObject baseObject)
    {
      // Any non-visual object yields no peers at all. The root is visited first, so if it has a
      // peer of its own, that single peer is the whole result.
      var original = baseObject as Visual;
      if (original == null)
        yield break;

      var stack = new Stack<Visual>();
      stack.Push(original);

      while (stack.Any())
      {
        var item = stack.Pop();
        var child = item as Control;
        // Control groups are never reported; the walk passes through them so their items appear as
        // direct children. A control with a peer ends its branch, because that peer exposes its
        // own subtree.
        if ((child != null) && !(child is RibbonControlGroup) && !(child is RibbonMultiRowControlGroup))
        {
          var peer = CreatePeerForElement(child);
          if (peer != null)
          {
            yield return peer;
            continue;
          }
        }

        // Children are pushed in reverse so they pop, and are reported, in visual order.
        foreach (var visualChild in item.GetVisualChildren().Reverse())
        {
          if (visualChild != null)
            stack.Push(visualChild);
        }
      }
    }
    
		/// <summary>
		/// Raises the children changed event so that the children are retrieved again.
		/// </summary>
    internal void ResetChildrenCache()
    {
      base.RaiseChildrenChangedEvent();
    }
    
		/// <inheritdoc/>
		protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
		{
		  var ownerControl = base.Owner as Primitives.RibbonGroupCollapsedButton;
		  // Children are reported only while the popup is open; otherwise the result is null.
		  if ((ownerControl?.IsPopupOpen == true) && (ownerControl?.Flyout != null))
		    return GetLogicalDescendents(ownerControl.Flyout).ToList();
		  return null;
		}

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
		  return "ribbon group collapsed button";
		}
	}
}
