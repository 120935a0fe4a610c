namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	/// <summary>
  /// Represents an automation peer that provides UI automation for a <see cref="Primitives.RibbonGalleryCollapsedButton"/>.
  /// </summary>
  public class RibbonGalleryCollapsedButtonAutomationPeer : BarPopupButtonAutomationPeer
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonGalleryCollapsedButtonAutomationPeer"/> class.
    /// </summary>
    public RibbonGalleryCollapsedButtonAutomationPeer(Primitives.RibbonGalleryCollapsedButton owner)
      : base(owner)
    { }

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
		  // Popup button behaviour comes from BarPopupButtonAutomationPeer. Only the type text is
		  // set here.
		  return "ribbon gallery collapsed button";
		}
	}
}
