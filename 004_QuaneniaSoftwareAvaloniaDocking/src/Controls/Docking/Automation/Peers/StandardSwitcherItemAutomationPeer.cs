/*
 * Exposes a switcher item to UI automation as a list item named after the window it represents.
 * Clients can select the item within its parent selector, or invoke it to activate that window.
 * Selection is read from the owner's IsSelected property and changed through the parent's
 * SelectedIndex, so the peer keeps no state of its own.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers
{
	
	public class StandardSwitcherItemAutomationPeer : global::Avalonia.Automation.Peers.ControlAutomationPeer, global::Avalonia.Automation.Provider.IInvokeProvider, global::Avalonia.Automation.Provider.ISelectionItemProvider
	{
		
		public StandardSwitcherItemAutomationPeer(global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.StandardSwitcherItem owner) : 
				base(owner)
		{
		}
		
		protected override global::Avalonia.Automation.Peers.AutomationControlType GetAutomationControlTypeCore()
		{
			return global::Avalonia.Automation.Peers.AutomationControlType.ListItem;
		}
		
		protected override global::System.Collections.Generic.IReadOnlyList<global::Avalonia.Automation.Peers.AutomationPeer> GetChildrenCore()
		{
			return null;
		}
		
		protected override string GetClassNameCore()
		{
			global::Avalonia.Controls.Control owner = this.Owner;
			return owner.GetType().Name;
		}
		
		protected override string GetHelpTextCore()
		{
			if (this.Owner is global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.StandardSwitcherItem standardSwitcherItem)
			{
				global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.DocumentWindow documentWindow = standardSwitcherItem.RepresentedWindow as global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.DocumentWindow;
				// File name is help text only when the represented window is a DocumentWindow
				// whose FileName is non-empty and differs from its Title; otherwise the base help
				// text is used.
				if (((documentWindow != null) && !string.IsNullOrEmpty(documentWindow.FileName)) && (documentWindow.Title != documentWindow.FileName))
				{
					return documentWindow.FileName;
				}
			}
			return base.GetHelpTextCore();
		}
		
		protected override string GetLocalizedControlTypeCore()
		{
			return "standard switcher item";
		}
		
		protected override string GetNameCore()
		{
			if (this.Owner is global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.StandardSwitcherItem standardSwitcherItem)
			{
				// A missing window or null title falls back to the base name; an empty title is
				// still returned as is.
				string title = standardSwitcherItem.RepresentedWindow?.Title;
				if (title != null)
				{
					return title;
				}
			}
			return base.GetNameCore();
		}

		public bool IsSelected => this.Owner.GetValue<bool>(global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.StandardSwitcherItem.IsSelectedProperty);
		
		global::Avalonia.Automation.Provider.ISelectionProvider global::Avalonia.Automation.Provider.ISelectionItemProvider.SelectionContainer
		{
			get
			{
				// Container is the peer of the owner's parent control, found or created on demand;
				// no parent, or a non-Control parent, yields null.
				global::Avalonia.Controls.Control parent = this.Owner.Parent as global::Avalonia.Controls.Control;
				if (parent == null)
				{
					return null;
				}
				return this.GetOrCreate(parent).GetProvider<global::Avalonia.Automation.Provider.ISelectionProvider>();
			}
		}
		
		void global::Avalonia.Automation.Provider.ISelectionItemProvider.AddToSelection()
		{
			// Adding is a no-op on an already selected item; any other call throws
			// InvalidOperationException.
			if (!this.IsSelected)
			{
				throw new global::System.InvalidOperationException();
			}
		}
		
		void global::Avalonia.Automation.Provider.ISelectionItemProvider.RemoveFromSelection()
		{
			// Mirror of AddToSelection: a no-op when unselected, throws when selected.
			if (this.IsSelected)
			{
				throw new global::System.InvalidOperationException();
			}
		}
		
		void global::Avalonia.Automation.Provider.ISelectionItemProvider.Select()
		{
			this.EnsureEnabled();
			if (this.Owner.Parent is global::Avalonia.Controls.Primitives.SelectingItemsControl selector)
			{
				int index = selector.IndexFromContainer(this.Owner);
				// IndexFromContainer gives -1 when the owner is not one of the selector's
				// containers, leaving selection unchanged.
				if (index != -1)
				{
					selector.SelectedIndex = index;
				}
			}
		}
		
		public void Invoke()
		{
			if (this.Owner is global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.StandardSwitcherItem standardSwitcherItem)
			{
				standardSwitcherItem.RepresentedWindow?.Activate(true);
			}
		}

	}
	
}
