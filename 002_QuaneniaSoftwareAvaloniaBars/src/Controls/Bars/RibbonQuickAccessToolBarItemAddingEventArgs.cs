using System;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
	/// Represents the event arguments for the <see cref="Ribbon.QuickAccessToolBarItemAddingEvent"/> event.
	/// </summary>
	public class RibbonQuickAccessToolBarItemAddingEventArgs : CancelRoutedEventArgs {
		
		private readonly String mKey;
		/// <summary>
		/// Unlike the key, the item stays writable so handlers can replace what gets added.
		/// </summary>
		private Object mItem;

		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonQuickAccessToolBarItemAddingEventArgs"/> class.
		/// </summary>
		/// <param name="key">The key used to identify the quick access item.</param>
		/// <param name="item">The item that will be added.</param>
		public RibbonQuickAccessToolBarItemAddingEventArgs(String key, Object item) : base() {
			// The event is fixed here so callers can pass these args straight to RaiseEvent
			// without naming it again.
			this.RoutedEvent = Ribbon.QuickAccessToolBarItemAddingEvent;
			mKey = key;
			Item = item;
		}

		/// <summary>
		/// Gets the key used to identify the quick access item.
		/// </summary>
		public String Key { get { return mKey; } }
		
		/// <summary>
		/// Gets/sets the item that will be added to the quick access toolbar.
		/// </summary>
		public Object Item { get { return mItem; } set { mItem = value; } }
	}
}
