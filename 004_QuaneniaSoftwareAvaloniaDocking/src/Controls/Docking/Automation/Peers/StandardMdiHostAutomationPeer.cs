using System.Collections.Generic;
using Avalonia.Automation.Peers;
using Avalonia.Controls;

#pragma warning disable 1591 // Ignore missing XML comments

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers
{
	/// <summary>
	/// Exposes <see cref="StandardMdiHost"/> types to UI Automation.
	/// </summary>
	public class StandardMdiHostAutomationPeer : ControlAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StandardMdiHostAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The owner <see cref="StandardMdiHost"/>.</param>
		public StandardMdiHostAutomationPeer(StandardMdiHost owner)
			: base(owner)
		{
		}
	
		/// <summary>
		/// Gets the control type for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The control type.</returns>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.Group;
		}
	
		/// <summary>
		/// Gets the collection of child peers associated with this peer.
		/// </summary>
		/// <returns>A list of child peers.</returns>
		protected override IReadOnlyList<AutomationPeer>? GetChildrenCore()
		{
			List<AutomationPeer>? result = null;

			if (this.Owner is StandardMdiHost mdiHost)
			{
				// Children follow the order of the Windows collection, and null entries or windows
				// without a peer are skipped. The base children are not used, so only the windows
				// are reported.
				foreach (var document in mdiHost.Windows)
				{
					if (document != null)
					{
						var peer = ControlAutomationPeer.CreatePeerForElement(document);
						if (peer != null)
						{
							result ??= [];
							result.Add(peer);
						}
					}
				}
			}

			// Returns null when no window produced a peer.
			return result?.AsReadOnly();
		}
	
		/// <summary>
		/// Gets the class name for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The class name.</returns>
		protected override string GetClassNameCore()
		{
			return Owner.GetType().Name;
		}
	
		/// <summary>
		/// Gets the string that describes the localized control type for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The localized control type.</returns>
		protected override string GetLocalizedControlTypeCore()
		{
			return "standard mdi host";
		}
	}
}
