using System.Collections.Generic;
using System.Linq;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

#pragma warning disable 1591 // Ignore missing XML comments

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers
{
	/// <summary>
	/// Exposes <see cref="StandardSwitcher"/> types to UI Automation.
	/// </summary>
	public class StandardSwitcherAutomationPeer : ControlAutomationPeer, ISelectionProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StandardSwitcherAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The owner <see cref="StandardSwitcher"/>.</param>
		public StandardSwitcherAutomationPeer(StandardSwitcher owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Selection is single, and clients are told one is always required. GetSelection can still
		/// return an empty list when no item is selected or there is no grid.
		/// </summary>
		bool ISelectionProvider.CanSelectMultiple => false;
		bool ISelectionProvider.IsSelectionRequired => true;

		IReadOnlyList<AutomationPeer> ISelectionProvider.GetSelection()
		{
			// Unlike the children list, this list is never null; an empty list means nothing is
			// selected.
			List<AutomationPeer> result = [];
			
			// Get all selected items
			if (this.Owner is StandardSwitcher standardSwitcher)
			{
				var grid = standardSwitcher.GetGrid();
				if (grid != null)
					foreach (var standardSwitcherItem in grid.Children.OfType<StandardSwitcherItem>())
					{
						// Comparing with true skips both a null item and a false IsSelected.
						if (standardSwitcherItem?.IsSelected == true)
						{
							var peer = ControlAutomationPeer.CreatePeerForElement(standardSwitcherItem);
							if (peer != null)
								result.Add(peer);
						}
					}
			}

			return result.AsReadOnly();
		}
	
		/// <summary>
		/// Old and new values are passed as null, so clients must call GetSelection again to learn
		/// the new selection.
		/// </summary>
		internal void RaiseSelectionChanged()
			=> RaisePropertyChangedEvent(SelectionPatternIdentifiers.SelectionProperty, null, null);
		
		/// <summary>
		/// Gets the control type for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The control type.</returns>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			// Reported as a List whose items are the StandardSwitcherItem children of the grid.
			return AutomationControlType.List;
		}
	
		/// <summary>
		/// Gets the collection of child peers associated with this peer.
		/// </summary>
		/// <returns>A list of child peers.</returns>
		protected override IReadOnlyList<AutomationPeer>? GetChildrenCore()
		{
			List<AutomationPeer>? result = null;

			// Get all children
			if (this.Owner is StandardSwitcher standardSwitcher)
			{
				// Only StandardSwitcherItem children of the grid are listed and other grid
				// children are left out. A missing grid gives null.
				var grid = standardSwitcher.GetGrid();
				if (grid != null)
					foreach (var item in grid.Children.OfType<StandardSwitcherItem>())
					{
						if (item != null)
						{
							var itemPeer = ControlAutomationPeer.CreatePeerForElement(item);
							if (itemPeer != null)
							{
								result ??= [];
								result.Add(itemPeer);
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
	
		/// <summary>
		/// Gets the string that describes the localized control type for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The localized control type.</returns>
		protected override string GetLocalizedControlTypeCore()
		{
			return "standard switcher";
		}
	
		/// <summary>
		/// Gets the text label of the <see cref="StandardSwitcher"/> that is associated with this peer.
		/// </summary>
		/// <returns>The text label.</returns>
		protected override string GetNameCore()
		{
			// The name is fixed and not localized, whatever the switcher shows.
			return "Switcher";
		}
	}
}
