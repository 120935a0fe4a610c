using System.Collections.Generic;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

#pragma warning disable 1591 // Ignore missing XML comments

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers
{
	/// <summary>
	/// Exposes <see cref="DockingWindowContainerTabItem"/> types to UI Automation.
	/// </summary>
	public class DockingWindowContainerTabItemAutomationPeer : ContentControlAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DockingWindowContainerTabItemAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The owner <see cref="DockingWindowContainerTabItem"/>.</param>
		public DockingWindowContainerTabItemAutomationPeer(DockingWindowContainerTabItem owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Returns null when Content is missing or is not a DockingWindow.
		/// </summary>
		private AutomationPeer? GetCurrentWindowPeer()
		{
			if (Owner.Content is not DockingWindow currentWindow)
				return null;
			return ControlAutomationPeer.CreatePeerForElement(currentWindow);
		}
	
		/// <summary>
		/// Gets the control type for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The control type.</returns>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.TabItem;
		}
	
		/// <summary>
		/// Gets the identifier for the current <see cref="DockingWindowContainerTabItem"/>.
		/// </summary>
		/// <returns>The identifier.</returns>
		protected override string? GetAutomationIdCore()
		{
			// Identify like the currently wrapped window
			var wrappedPanelPeer = this.GetCurrentWindowPeer();
			// For example, a wrapped window with id "Solution" makes this tab "SolutionTab". With
			// no window, or an empty window id, the base id is used.
			var result = wrappedPanelPeer?.GetAutomationId();
			if (string.IsNullOrEmpty(result))
				return base.GetAutomationIdCore();
			return result + "Tab";
		}
	
		/// <summary>
		/// Gets the collection of child peers associated with this peer.
		/// </summary>
		/// <returns>A list of child peers.</returns>
		protected override IReadOnlyList<AutomationPeer>? GetChildrenCore()
		{
			List<AutomationPeer>? result = null;

			// Get all children which are buttons first
			var children = base.GetChildrenCore();
			if (children != null)
			{
				foreach (var peer in children)
				{
					// Only Button peers from the base children are kept, and they come first. All
					// other base children are dropped and replaced by the single window peer added
					// below.
					if (peer != null && peer.GetAutomationControlType() == AutomationControlType.Button)
					{
						result ??= [];
						result.Add(peer);
					}
				}
			}
			
			// Add wrapped window
			var wrappedPanelPeer = this.GetCurrentWindowPeer();
			if (wrappedPanelPeer != null)
			{
				result ??= [];
				result.Add(wrappedPanelPeer);
			}

			// Returns null when there are neither buttons nor a wrapped window.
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
		/// Gets the text label of the <see cref="DockingWindowContainerTabItem"/> that is associated with this peer.
		/// </summary>
		/// <returns>The text label.</returns>
		protected override string? GetNameCore()
		{
			// If the header of the tab item is a string, then use it as Name
			if (this.Owner is DockingWindowContainerTabItem tabItem)
				if (tabItem.Header is string str && !string.IsNullOrEmpty(str))
					return str;
			// Only a non-empty string header is used as the name. A header that is a control or
			// any other object falls back to the base name.
			return base.GetNameCore();
		}
	
		/// <summary>
		/// Gets the string that describes the localized control type for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The localized control type.</returns>
		protected override string GetLocalizedControlTypeCore()
		{
			return "docking window container tab";
		}
	}
}
