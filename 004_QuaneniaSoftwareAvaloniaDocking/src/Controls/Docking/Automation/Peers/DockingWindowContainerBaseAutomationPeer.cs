using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 1591 // Ignore missing XML comments

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers
{
	/// <summary>
	/// Exposes <see cref="DockingWindowContainerBase"/> types to UI Automation.
	/// </summary>
	public abstract class DockingWindowContainerBaseAutomationPeer : ControlAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DockingWindowContainerBaseAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The owner <see cref="DockingWindowContainerBase"/>.</param>
		protected DockingWindowContainerBaseAutomationPeer(DockingWindowContainerBase owner)
			: base(owner)
		{
		}
	
		/// <summary>
		/// Gets the control type for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The control type.</returns>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			// Docking window containers are reported as tab controls, since their children are
			// tabs or windows.
			return AutomationControlType.Tab;
		}
	
		/// <summary>
		/// Gets the identifier for the current <see cref="DockingWindowContainerBase"/>.
		/// </summary>
		/// <returns>The identifier.</returns>
		protected override string? GetAutomationIdCore()
		{
			// An explicit automation ID always wins; the generated ID below is only a fallback.
			var result = base.GetAutomationIdCore();
			if (!string.IsNullOrEmpty(result))
				return result;
			
			// Make unique with class name and prefix
			result = GetClassNameCore();

			// Make unique with prefixes from parents
			AutomationPeer level = this;
			// Walks up through split containers, workspaces, dock hosts and dock sites, prefixing
			// each one's ID. It stops at the first other ancestor.
			var parentPeer = level.GetParent();
			while (parentPeer != null)
			{
				var isParentSplitContainer = parentPeer is SplitContainerAutomationPeer;
				var isParentDockSite = parentPeer is DockSiteAutomationPeer;
				if (!isParentSplitContainer && parentPeer is not WorkspaceAutomationPeer && parentPeer is not DockHostAutomationPeer && !isParentDockSite)
					break;

				var parentAutomationId = parentPeer.GetAutomationId();
				var hasParentAutomationId = !string.IsNullOrEmpty(parentAutomationId);
				// A parent without its own ID contributes its class name, and the walk continues
				// above it.
				if (!hasParentAutomationId)
					parentAutomationId = parentPeer.GetClassName();

				// Within a split container, append the ordinal position
				if (isParentSplitContainer)
				{
					// The index is the position of the child peer on the current level. It is left
					// out when that peer is not found among the parent's children.
					var index = parentPeer.GetChildren().ToList().IndexOf(level);
					if (index != -1)
						parentAutomationId += $"[{index}]";
				}
				
				// Example: a ToolWindowContainer at index 1 of a SplitContainer without an ID
				// gives "SplitContainer[1]__ToolWindowContainer".
				result = parentAutomationId + "__" + result;
				// A parent with its own ID already locates the whole chain, and a dock site is the
				// outermost level.
				if (hasParentAutomationId || isParentDockSite)
					break;

				level = parentPeer;
				parentPeer = level.GetParent();
			}

			return result;
		}
	
		/// <summary>
		/// Gets the collection of child peers associated with this peer.
		/// </summary>
		/// <returns>A list of child peers.</returns>
		protected override IReadOnlyList<AutomationPeer>? GetChildrenCore()
		{
			// Get only TitleBar's panel peers
			var result = base.GetChildrenCore()?.OfType<TitleBarPanelAutomationPeer>().Cast<AutomationPeer>().ToList();

			if (this.Owner is DockingWindowContainerBase dockingWindowContainerBase)
			{
				// Add the tab control's panel when any of its children is visible
				var panel = dockingWindowContainerBase.TabControl?.ButtonsPanel;
				if (panel != null && panel.Children.OfType<Visual>().Any(x => x.IsVisible))
				{
					var itemPeer = ControlAutomationPeer.CreatePeerForElement(panel);
					if (itemPeer != null)
					{
						// The list is created only on first add, so a container with nothing to
						// expose returns null.
						result ??= [];
						result.Add(itemPeer);
					}
				}
				// Get tabs only if any exist
				var tabs = dockingWindowContainerBase.GetTabs().ToArray();
				// Tabs are exposed when present; otherwise the windows themselves are exposed.
				if (tabs.Length > 0)
				{
					foreach (var item in tabs)
					{
						if (item != null)
						{
							var peer = ControlAutomationPeer.CreatePeerForElement(item);
							if (peer != null)
							{
								result ??= [];
								result.Add(peer);
							}
						}
					}
				}
				else
				{
					foreach (var item in dockingWindowContainerBase.WindowsCore)
					{
						if (item != null)
						{
							var peer = ControlAutomationPeer.CreatePeerForElement(item);
							if (peer != null)
							{
								result ??= [];
								result.Add(peer);
							}
						}
					}
				}
			}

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
	}
}
