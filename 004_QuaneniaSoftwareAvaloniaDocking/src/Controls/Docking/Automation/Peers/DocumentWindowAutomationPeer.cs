using Avalonia.Automation.Peers;
using Avalonia.Controls;

#pragma warning disable 1591 // Ignore missing XML comments

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers
{
	/// <summary>
	/// Exposes <see cref="DocumentWindow"/> types to UI Automation.
	/// </summary>
	public class DocumentWindowAutomationPeer : DockingWindowAutomationPeerBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DocumentWindowAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The owner <see cref="DocumentWindow"/>.</param>
		public DocumentWindowAutomationPeer(DocumentWindow owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Gets the string that describes the localized control type for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The localized control type.</returns>
		protected override string GetLocalizedControlTypeCore()
		{
			// Only the localized type differs from the base class. Invoke, name, class name and
			// control type all come from DockingWindowAutomationPeerBase.
			return "document window";
		}
	}
}
