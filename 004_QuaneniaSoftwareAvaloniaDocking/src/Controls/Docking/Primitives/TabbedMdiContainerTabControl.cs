/*
 * Hosts DockingWindow items as tabs in a tabbed MDI area, giving each item a new
 * DockingWindowContainerTabItem as its container. When a container is prepared, its tab properties
 * are bound to the matching DockingWindow properties. Layout kind is the one binding that flows
 * both ways. When a container is cleared, the tab's current layout kind is read first, then the
 * tab properties are reset, and the layout kind is written back to the window so it outlives the
 * container.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives {
	public class TabbedMdiContainerTabControl : AdvancedTabControl {
	
		// Methods
		protected override void ClearContainerForItemOverride(global::Avalonia.Controls.Control element) {
			// Elements that are not AdvancedTabItem skip the reset and go straight to the base
			// cleanup.
			AdvancedTabItem item = element as AdvancedTabItem;
			if (item != null) {
				// Read before the ClearValue on LayoutKindProperty below, otherwise the value
				// saved to the window would already be the reset default.
				TabLayoutKind layoutKind = item.LayoutKind;
				item.ClearValue(AdvancedTabItem.CanCloseProperty);
				item.ClearValue(AdvancedTabItem.ContextContentTemplateProperty);
				item.ClearValue(AdvancedTabItem.FlashColorProperty);
				item.ClearValue(AdvancedTabItem.FlashModeProperty);
				item.ClearValue(AdvancedTabItem.IconProperty);
				item.ClearValue(AdvancedTabItem.IconTemplateProperty);
				item.ClearValue(AdvancedTabItem.IsReadOnlyProperty);
				item.ClearValue(AdvancedTabItem.LayoutKindProperty);
				item.ClearValue(AdvancedTabItem.TintColorProperty);
				item.ClearValue(AdvancedTabItem.HeaderProperty);
				item.ClearValue(global::Avalonia.Controls.ToolTip.TipProperty);

				// The window is found through DataContext rather than the item argument, and the
				// saved layout kind lets a later container start from the same kind.
				DockingWindow dataContext = item.DataContext as DockingWindow;
				if (dataContext != null) {
					dataContext.TabbedMdiLayoutKind = layoutKind;
				}
			}

			base.ClearContainerForItemOverride(element);
		}
		
		protected override global::Avalonia.Controls.Control CreateContainerForItemOverride(object item, int index, object recycleKey) {
			// Item, index and recycleKey are ignored, so every item gets the same container type.
			return new DockingWindowContainerTabItem();
		}
		
		protected override void PrepareContainerForItemOverride(global::Avalonia.Controls.Control element, object item, int index) {
			// Base preparation runs before the bindings are set on the container.
			base.PrepareContainerForItemOverride(element, item, index);

			AdvancedTabItem container = element as AdvancedTabItem;
			if (container != null) {
				DockingWindow dockingWindow = item as DockingWindow;
				if (dockingWindow != null) {
					// When the item is its own container and GetSuppressHighlight returns true, no
					// bindings are made.
					if ((object)container == item && container.GetSuppressHighlight())
						return;

					container.BindToProperty(AdvancedTabItem.CanCloseProperty, dockingWindow, DockingWindow.CanCloseResolvedProperty, BindingMode.OneWay);
					container.BindToProperty(AdvancedTabItem.ContextContentTemplateProperty, dockingWindow, DockingWindow.TabbedMdiTabContextContentTemplateProperty, BindingMode.OneWay);
					container.BindToProperty(AdvancedTabItem.FlashColorProperty, dockingWindow, DockingWindow.TabFlashColorProperty, BindingMode.OneWay);
					container.BindToProperty(AdvancedTabItem.FlashModeProperty, dockingWindow, DockingWindow.TabFlashModeProperty, BindingMode.OneWay);
					container.BindToProperty(AdvancedTabItem.IconProperty, dockingWindow, DockingWindow.IconProperty, BindingMode.OneWay);
					container.BindToProperty(AdvancedTabItem.IconTemplateProperty, dockingWindow, DockingWindow.IconTemplateProperty, BindingMode.OneWay);
					// Two-way, so a layout kind changed on the tab reaches the window even before
					// the container is cleared.
					container.BindToProperty(AdvancedTabItem.LayoutKindProperty, dockingWindow, DockingWindow.TabbedMdiLayoutKindProperty, BindingMode.TwoWay);
					container.BindToProperty(AdvancedTabItem.TintColorProperty, dockingWindow, DockingWindow.TabTintColorProperty, BindingMode.OneWay);
					container.BindToProperty(AdvancedTabItem.HeaderProperty, dockingWindow, DockingWindow.TitleProperty, BindingMode.OneWay);
					container.BindToProperty(global::Avalonia.Controls.ToolTip.TipProperty, dockingWindow, DockingWindow.TabToolTipProperty, BindingMode.OneWay);
					// Only document windows get IsReadOnly bound; other windows leave the tab at
					// its default value.
					if (dockingWindow is DocumentWindow) {
						container.BindToProperty(AdvancedTabItem.IsReadOnlyProperty, dockingWindow, DocumentWindow.IsReadOnlyProperty, BindingMode.OneWay);
					}
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TabbedMdiContainerTabControl"/> class.
		/// </summary>
		public TabbedMdiContainerTabControl() {
		}
	}
}
