using System.Collections.Generic;
using System.Linq;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

#pragma warning disable 1591 // Ignore missing XML comments

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers
{
	/// <summary>
	/// Exposes <see cref="DockHost"/> types to UI Automation.
	/// </summary>
	public class DockHostAutomationPeer : ControlAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DockHostAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The owner <see cref="DockHost"/>.</param>
		public DockHostAutomationPeer(DockHost owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Adds the <see cref="AutomationPeer"/> of each <see cref="AutoHideTabGroup"/> in the <see cref="AutoHideTabStrip"/> to the specified peers.
		/// </summary>
		/// <param name="peers">Target peer collection to add the peers to.</param>
		/// <param name="tabStrip">The <see cref="AutoHideTabStrip"/> to add the peers from.</param>
		private static void AddTabGroupPeers(ref List<AutomationPeer>? peers, AutoHideTabStrip? tabStrip)
		{
			// Add header peers for attached tool windows
			if (tabStrip != null)
				foreach (var containerFromItem in tabStrip.Items.OfType<ToolWindowContainer>().Select(tabStrip.ContainerFromItem).OfType<AutoHideTabGroup>())
				{
					// Only ToolWindowContainer items whose realized container is an
					// AutoHideTabGroup produce a peer. Items with no such container are dropped by
					// the second OfType.
					var itemPeer = ControlAutomationPeer.CreatePeerForElement(containerFromItem);
					if (itemPeer != null)
					{
						// The list is created lazily and passed by ref, so the caller sees a list
						// allocated here. If no strip adds anything, the caller still holds null.
						peers ??= [];
						peers.Add(itemPeer);
					}
				}
		}
		
		/// <summary>
		/// Lets code in this assembly raise the protected children-changed event on this peer.
		/// </summary>
		internal void RaiseChildrenChanged() => RaiseChildrenChangedEvent();
	
		/// <summary>
		/// Gets the control type for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The control type.</returns>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.Group;
		}
	
		/// <summary>
		/// Gets the identifier for the current <see cref="DockHost"/>.
		/// </summary>
		/// <returns>The identifier.</returns>
		protected override string? GetAutomationIdCore()
		{
			var result = base.GetAutomationIdCore();
			// The prefix is applied only when the parent peer is a DockSiteAutomationPeer.
			// Otherwise the base id is returned unchanged.
			if (this.GetParent() is DockSiteAutomationPeer dockSitePeer)
			{
				// Append prefix from dock site if we are a child
				var autoParentAutomationId = dockSitePeer.GetAutomationId();
				if (string.IsNullOrEmpty(autoParentAutomationId))
					autoParentAutomationId = dockSitePeer.GetClassName();
				// For example, site id "MainSite" and host id "Host1" give "MainSite.Host1". If
				// the site has no id, its class name is used instead, e.g. "DockSite.Host1".
				result = autoParentAutomationId + "." + result;
			}
			
			return result;
		}
	
		/// <summary>
		/// Gets the collection of child peers associated with this peer.
		/// </summary>
		/// <returns>A list of child peers.</returns>
		protected override IReadOnlyList<AutomationPeer>? GetChildrenCore()
		{
			List<AutomationPeer>? result = null;
			
			if (this.Owner is DockHost dockHost)
			{
				// This call order is the child order clients see: left, top, right and bottom
				// strips, then the main child, then the auto-hide popup.
				AddTabGroupPeers(ref result, dockHost.GetAutoHideTabStripLeft());
				AddTabGroupPeers(ref result, dockHost.GetAutoHideTabStripTop());
				AddTabGroupPeers(ref result, dockHost.GetAutoHideTabStripRight());
				AddTabGroupPeers(ref result, dockHost.GetAutoHideTabStripBottom());
			
				if (dockHost.Child != null)
				{
					var peer = ControlAutomationPeer.CreatePeerForElement(dockHost.Child);
					if (peer != null)
					{
						result ??= [];
						result.Add(peer);
					}
				}

				// The popup is listed only while it is open and the dock site allows showing it. A
				// null DockSite counts as not allowed.
				if (dockHost.IsAutoHidePopupOpen && (dockHost.DockSite?.CanShowAutoHidePopup() ?? false))
				{
					var popup = dockHost.AutoHidePopup;
					if (popup != null)
					{
						var peer = ControlAutomationPeer.CreatePeerForElement(popup);
						if (peer != null)
						{
							result ??= [];
							result.Add(peer);
						}
					}
				}
			}

			// Returns null rather than an empty list when no child produced a peer.
			return result?.AsReadOnly();
		}
	
		/// <summary>
		/// Gets the class name for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The class name.</returns>
		protected override string? GetClassNameCore()
		{
			return Owner.GetType().Name;
		}
	
		/// <summary>
		/// Gets the string that describes the localized control type for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The localized control type.</returns>
		protected override string? GetLocalizedControlTypeCore()
		{
			return "dock host";
		}
	}
}
