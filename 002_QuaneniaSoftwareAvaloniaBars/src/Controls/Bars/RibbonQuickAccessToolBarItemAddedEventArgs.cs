using System;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
	/// Represents the event arguments for the <see cref="Ribbon.QuickAccessToolBarItemAddedEvent"/> event.
	/// </summary>
	public class RibbonQuickAccessToolBarItemAddedEventArgs : RoutedEventArgs {

		private readonly String mKey;
		private readonly Object mItem;

		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonQuickAccessToolBarItemAddedEventArgs"/> class.
		/// </summary>
		/// <param name="key">The key used to identify the quick access item.</param>
		/// <param name="item">The item that was added.</param>
		public RibbonQuickAccessToolBarItemAddedEventArgs(String key, Object item) : base() {
			// The args carry their own RoutedEvent, so they can be passed straight to RaiseEvent.
			// Avalonia refuses to route args whose RoutedEvent is unset.
			this.RoutedEvent = Ribbon.QuickAccessToolBarItemAddedEvent;

			mKey = key;
			mItem = item;
		}

		/// <summary>
		/// Gets the key used to identify the quick access item.
		/// </summary>
		public String Key { get { return mKey; } }

		/// <summary>
		/// Gets the Item that was added.
		/// </summary>
		public Object Item { get { return mItem; } }

	}
}
