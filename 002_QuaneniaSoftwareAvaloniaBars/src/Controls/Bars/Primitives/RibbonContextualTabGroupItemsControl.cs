/*
 * Hosts contextual tab groups for the ribbon that is the root bar control. Items that are already
 * visuals are shown as they are, and other items get a container from the item container template
 * selector or a new RibbonContextualTabGroup. Prepared containers are bound to this control's
 * ribbon layout mode, and those bindings are cleared when the container is released.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents an <see cref="ItemsControl"/> for hosting <see cref="RibbonContextualTabGroup"/> items.
/// </summary>
public class RibbonContextualTabGroupItemsControl : ItemsControl
{
	/// <inheritdoc />
	protected override void ClearContainerForItemOverride(Control container)
	{
		BarsHelper.ClearCommonParentElementPropertyBindings(container, Ribbon.LayoutModeProperty);
		base.ClearContainerForItemOverride(container);
	}

	/// <inheritdoc />
	protected override Control CreateContainerForItemOverride(Object item, Int32 index, Object? recycleKey)
	{
		IItemContainerTemplateSelector? selector = BarControlService.GetItemContainerTemplateSelector(this);
		// When a selector exists but yields no container, the default group is still created.
		return (selector is not null ? BarsHelper.CreateItemsControlContainer(selector, this, item) : null) ?? new RibbonContextualTabGroup();
	}

	/// <inheritdoc />
	protected override Boolean NeedsContainerOverride(Object item, Int32 index, out Object? recycleKey)
	{
		if (item is Visual)
		{
			recycleKey = null;
			return false;
		}

		recycleKey = DefaultRecycleKey;
		return true;
	}

	/// <inheritdoc />
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnAttachedToVisualTree(e);
		// Attaching asks the ribbon to refresh its contextual tab groups. Nothing happens when the
		// root is not a ribbon.
		this.Ribbon?.RequestUpdateContextualTabGroups();
	}

	/// <inheritdoc />
	protected override void PrepareContainerForItemOverride(Control container, Object? item, Int32 index)
	{
		BarsHelper.BindToCommonPropertiesFromParentElement(container, this, Ribbon.LayoutModeProperty);
		base.PrepareContainerForItemOverride(container, item, index);
	}

	private Ribbon? Ribbon => BarControlService.GetRootBarControl(this) as Ribbon;
}
