using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents a tab control that is used in a <see cref="ToolWindowContainer"/>.
/// </summary>
public class ToolWindowContainerTabControl : AdvancedTabControl
{
	/// <summary>
	/// Clears every value that PrepareContainerForItemOverride binds, so a recycled container does
	/// not keep the previous window's title, tooltip, icon, close or flash state. A binding added
	/// there needs a matching clear here.
	/// </summary>
	protected override void ClearContainerForItemOverride(Control element)
	{
		if (element is AdvancedTabItem tabItem)
		{
			// Item
			tabItem.ClearValue(HeaderedContentControl.HeaderProperty);
			tabItem.ClearValue(ToolTip.TipProperty);

			// Container
			tabItem.ClearValue(AdvancedTabItem.IconProperty);
			tabItem.ClearValue(AdvancedTabItem.IconTemplateProperty);
			tabItem.ClearValue(AdvancedTabItem.CanCloseProperty);
			tabItem.ClearValue(AdvancedTabItem.FlashModeProperty);
			tabItem.ClearValue(AdvancedTabItem.FlashColorProperty);
			tabItem.ClearValue(AdvancedTabItem.TintColorProperty);
			tabItem.ClearValue(AdvancedTabItem.ContextContentTemplateProperty);
		}

		// The base call comes after the local values are cleared.
		base.ClearContainerForItemOverride(element);
	}

	/// <summary>
	/// Creates or identifies the element that is used to display the given item.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <param name="index">The Index.</param>
	/// <param name="recycleKey">The RecycleKey.</param>
	/// <returns>The element that is used to display the given item.</returns>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
		=> new DockingWindowContainerTabItem();

	/// <summary>
	/// Prepares the specified element to display the specified item.
	/// </summary>
	/// <param name="element">The item container element.</param>
	/// <param name="item">The item to display.</param>
	/// <param name="index">The index.</param>
	protected override void PrepareContainerForItemOverride(Control element, object? item, int index)
	{
		// The base call runs first, so the bindings below replace whatever header the base
		// preparation set.
		base.PrepareContainerForItemOverride(element, item, index);

		if (element is AdvancedTabItem tabItem)
		{
			if (item is DockingWindow window)
			{
				// When the window is its own container and GetSuppressHighlight returns true, no
				// bindings are made, though ClearContainerForItemOverride still clears these
				// properties.
				if (tabItem == item && tabItem.GetSuppressHighlight())
					return;

				tabItem.BindToProperty(HeaderedContentControl.HeaderProperty, window, DockingWindow.TitleProperty);
				tabItem.BindToProperty(ToolTip.TipProperty, window, DockingWindow.TabToolTipProperty);

				tabItem.BindToProperty(AdvancedTabItem.IconProperty, window, DockingWindow.IconProperty);
				tabItem.BindToProperty(AdvancedTabItem.IconTemplateProperty, window, DockingWindow.IconTemplateProperty);

				tabItem.BindToProperty(AdvancedTabItem.CanCloseProperty, window, DockingWindow.CanCloseResolvedProperty);
				tabItem.BindToProperty(AdvancedTabItem.FlashModeProperty, window, DockingWindow.TabFlashModeProperty);
				tabItem.BindToProperty(AdvancedTabItem.FlashColorProperty, window, DockingWindow.TabFlashColorProperty);
				tabItem.BindToProperty(AdvancedTabItem.TintColorProperty, window, DockingWindow.TabTintColorProperty);
				// The context template binds to a property owned by ToolWindow, even though the
				// item is only checked as a DockingWindow.
				tabItem.BindToProperty(AdvancedTabItem.ContextContentTemplateProperty, window, ToolWindow.ToolWindowContainerTabContextContentTemplateProperty);
			}
		}
	}
}
