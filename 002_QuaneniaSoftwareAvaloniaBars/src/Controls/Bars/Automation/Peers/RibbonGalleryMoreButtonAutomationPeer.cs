namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	/// <summary>
  /// Represents an automation peer that provides UI automation for a <see cref="Primitives.RibbonGalleryMoreButton"/>.
  /// </summary>
  public class RibbonGalleryMoreButtonAutomationPeer : BarPopupButtonBaseAutomationPeer
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonGalleryMoreButtonAutomationPeer"/> class.
    /// </summary>
    public RibbonGalleryMoreButtonAutomationPeer(Primitives.RibbonGalleryMoreButton owner)
      : base(owner)
    { }

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
		  // Behaviour comes from BarPopupButtonBaseAutomationPeer. Only the type text is set here.
		  return "ribbon gallery more button";
		}
	}
}
