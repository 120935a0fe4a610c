using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.VisualTree;
using System;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Implements helpful reusable bar code.
/// </summary>
internal static class BarsHelper
{
	/// <summary>
	/// Properties every child bar element takes from its parent unless the caller adds more.
	/// </summary>
	private static readonly AvaloniaProperty[] commonParentElementProperties = {
		BarControlService.ItemContainerTemplateSelectorProperty,
		BarControlService.RootBarControlProperty,
		ThemeProperties.IsAnimationEnabledProperty,
	};

	/// <summary>
	/// Binds the specified properties to their parent element's properties.
	/// </summary>
	/// <param name="childObj">The <see cref="AvaloniaObject"/> child that will have its properties bound.</param>
	/// <param name="parentElement">The parent <see cref="Visual"/>.</param>
	/// <param name="additionalProperties">An optional array of additional <see cref="AvaloniaProperty"/> objects that are considered common properties to bind.</param>
	public static void BindToCommonPropertiesFromParentElement(
		this AvaloniaObject childObj,
		Visual parentElement,
		params AvaloniaProperty[]? additionalProperties) {
		// A null parent or child makes this a no-op.
		if (parentElement != null && childObj != null) {
			// Union drops duplicates, so passing an already-common property binds it only once.
			var commonParentElementPropertiesEnumerable = additionalProperties == null
				? commonParentElementProperties
				: commonParentElementProperties.Union(additionalProperties);
			BindToPropertiesFromParentElement(childObj, parentElement, commonParentElementPropertiesEnumerable.ToArray());
		}
	}

	/// <summary>
	/// Binds the specified properties to their parent element's properties.
	/// </summary>
	/// <param name="childObj">The <see cref="AvaloniaObject"/> child that will have its properties bound.</param>
	/// <param name="parentElement">The parent <see cref="Visual"/>.</param>
	/// <param name="properties">An array of <see cref="AvaloniaProperty"/> objects to bind.</param>
	public static void BindToPropertiesFromParentElement(
		this AvaloniaObject childObj,
		Visual parentElement,
		params AvaloniaProperty[]? properties) {
		if (parentElement != null && childObj != null && properties != null) {
			foreach (AvaloniaProperty oneProperty in properties) {
				if (oneProperty != null) {
					// Visuals get a live one-way binding. Any other object gets a one-time copy at
					// LocalValue priority, which does not follow later parent changes.
					if (childObj is Visual childVisual) {
						// Bind visuals to the parent element's property
						childVisual.BindToProperty(oneProperty, parentElement, oneProperty, BindingMode.OneWay);
					}
					else {
						// Copy the current value for other objects
						childObj.SetValue(
							oneProperty,
							parentElement.GetValue(oneProperty),
							BindingPriority.LocalValue);
					}
				}
			}
		}
	}

	/// <summary>
	/// Removes previously bound common bar element properties from the specified <see cref="AvaloniaObject"/>.
	/// </summary>
	/// <param name="childObj">The <see cref="AvaloniaObject"/> child that will have its properties unbound.</param>
	/// <param name="additionalProperties">An optional array of additional <see cref="AvaloniaProperty"/> objects that are considered common properties to remove.</param>
	public static void ClearCommonParentElementPropertyBindings(
		this AvaloniaObject childObj,
		params AvaloniaProperty[]? additionalProperties) {
		if (childObj != null) {
			var commonParentElementPropertiesEnumerable = additionalProperties == null
				? commonParentElementProperties
				: commonParentElementProperties.Union(additionalProperties);
			ClearParentElementPropertyBindings(childObj, commonParentElementPropertiesEnumerable.ToArray());
		}
	}

	/// <summary>
	/// Removes previously bound common bar element properties from the specified <see cref="AvaloniaObject"/>.
	/// </summary>
	/// <param name="childObj">The <see cref="AvaloniaObject"/> child that will have its properties unbound.</param>
	/// <param name="properties">An array of <see cref="AvaloniaProperty"/> objects to unbind.</param>
	public static void ClearParentElementPropertyBindings(
		this AvaloniaObject childObj,
		params AvaloniaProperty[]? properties) {
		// Must be given the same property list used for binding, or some bound or copied values
		// stay in place.
		if (childObj != null && properties != null) {
			foreach (AvaloniaProperty oneProperty in properties) {
				if (oneProperty != null) {
					childObj.ClearValue(oneProperty);
				}
			}
		}
	}

	/// <summary>
	/// Creates an <see cref="ItemsControl"/> container using the specified <see cref="IItemContainerTemplateSelector"/> or returns <c>null</c> if one was not found.
	/// </summary>
	/// <param name="templateSelector">The <see cref="IItemContainerTemplateSelector"/> used to select a container template.</param>
	/// <param name="parentItemsControl">The parent <see cref="ItemsControl"/>.</param>
	/// <param name="item">The item for which to create a container.</param>
	/// <returns>The container that was created, or <c>null</c> if none could be created.</returns>
	public static Control? CreateItemsControlContainer(
		this IItemContainerTemplateSelector? templateSelector,
		ItemsControl parentItemsControl,
		object? item) {
		// A null selector or a null template leaves a Control item as its own container. A
		// non-Control item then yields null.
		var template = templateSelector == null
			? null
			: templateSelector.SelectTemplate(item, parentItemsControl);

		// The container will be explicit, so return it
		if (template == null && item is Control control)
			return control;

		// Get an implicit container
		return template == null
			? null
			: template.Build(item);
	}

	/// <summary>
	/// Executes the specified action on each of the <see cref="ItemsControl.Items"/> and/or <see cref="ItemsControl.ContainerFromIndex"/>.
	/// </summary>
	/// <typeparam name="T">The type of the <see cref="ItemsControl.Items"/> and/or <see cref="ItemsControl.ContainerFromIndex"/> elements.</typeparam>
	/// <param name="itemsControl">The parent <see cref="ItemsControl"/> whose <see cref="ItemsControl.Items"/> and/or <see cref="ItemsControl.ContainerFromIndex"/> to execute the action for.</param>
	/// <param name="action">A delegate to the <see cref="Action{T}"/> method to execute that accepts the child <see cref="T"/> element as a parameter.</param>
	public static void ExecuteOnItemsControlChildren<T>(
		this ItemsControl? itemsControl,
		Action<T>? action)
		where T : Control {
		if (action != null && itemsControl != null) {
			// The item itself is preferred over its container. An index whose item doesn't match
			// and has no realized container of type T is skipped.
			for (int index = 0; index < itemsControl.Items.Count; index++) {
				if (itemsControl.Items[index] is T item)
					action(item);
				else if (itemsControl.ContainerFromIndex(index) is T itemContainer)
					action(itemContainer);
			}
		}
	}

	/// <summary>
	/// Gets the specified <see cref="Visual"/> element's first ancestor that is an <see cref="IRootBarControl"/>.
	/// </summary>
	/// <param name="element">The <see cref="Visual"/> whose ancestors to search.</param>
	/// <returns>The first <see cref="IRootBarControl"/> ancestor of the specified <see cref="Visual"/> element.</returns>
	public static IRootBarControl? GetRootBarControlVisualAncestor(this Visual? element) {
		// A null element, or no matching ancestor, returns null.
		var ancestors = element?.GetVisualAncestors();
		if (ancestors != null) {
			// Ancestors are checked nearest first, and the first matching rule wins. At a
			// PopupRoot the search restarts from the popup owner's templated parent, since popup
			// content sits in a separate visual tree.
			foreach (var visualAncestor in ancestors) {
				// If the ancestor is IRootBarControl, return it
				if (visualAncestor is IRootBarControl rootVisualAncestor)
					return rootVisualAncestor;

				// If the ancestor is a direct ItemsPresenter child of a ribbon, return its parent ribbon
				if (visualAncestor is ItemsPresenter itemsPresenter && itemsPresenter.TemplatedParent is Ribbon parentRibbon)
					return parentRibbon;

				// If the ancestor is the overflow panel for a ribbon quick access toolbar, return its parent toolbar's ribbon
				if (visualAncestor is RibbonQuickAccessToolBarOverflowPanel toolBarOverflowPanel && toolBarOverflowPanel.TemplatedParent is RibbonQuickAccessToolBar parentToolBar)
					return parentToolBar.Ribbon;

				// If the ancestor is the overflow panel for a standalone toolbar, return its parent toolbar
				if (visualAncestor is StandaloneToolBarOverflowPanel standaloneToolBarOverflowPanel && standaloneToolBarOverflowPanel.TemplatedParent is StandaloneToolBar parentStandaloneToolBar)
					return parentStandaloneToolBar;

				// If the ancestor is a popup root, return the root bar control of its parent's templated parent
				if (visualAncestor is PopupRoot popupRoot)
					return (popupRoot.Parent?.TemplatedParent as Visual).GetRootBarControlVisualAncestor();
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the specified <see cref="Control"/>'s item if the <see cref="Control"/> is an item container, or returns the <paramref name="itemOrControl"/>.
	/// </summary>
	/// <param name="itemOrControl">An item or the <see cref="Control"/> container.</param>
	/// <returns>If <paramref name="itemOrControl"/> was a <see cref="Control"/>, its item if the <see cref="Control"/> is an item container, or <c>null</c> if the item could not be located.  Otherwise, the <paramref name="itemOrControl"/> is returned.</returns>
	public static object? GetViewModel(object? itemOrControl) {
		// Non-control values are returned unchanged.
		if (itemOrControl is Control control) {
			// A control outside any ItemsControl returns null.
			var itemsControl = ItemsControl.ItemsControlFromItemContainer(control);
			if (itemsControl is not null) {
				var result = itemsControl.ItemFromContainer(control);
				// A container that is its own item, or one with no item found, returns null rather
				// than the control.
				return result != itemOrControl && result != AvaloniaProperty.UnsetValue
					? result
					: null;
			}

			return null;
		}

		return itemOrControl;
	}

	/// <summary>
	/// Gets the amount of spacing that should exist before and after the child element.
	/// </summary>
	/// <param name="childElement">The child element to query.</param>
	/// <param name="beforeSpacerExtent">Populates the amount of spacing that should exist before the child element.</param>
	/// <param name="afterSpacerExtent">Populates the amount of spacing that should exist after the child element.</param>
	public static void GetSpacerExtentAroundChild(
		Control? childElement,
		out double beforeSpacerExtent,
		out double afterSpacerExtent) {
		// Default to 0
		beforeSpacerExtent = 0;
		afterSpacerExtent = 0;

		// Return immediately if the element doesn't exist
		if (childElement == null)
			return;

		// Calculate the spacing for the element
		if (LayoutSettings.Instance.UserInterfaceDensity == UserInterfaceDensity.Spacious) {
			// Spacing applies only at Spacious density, 8 on each side its flags request. For
			// example, Both gives 8 before and 8 after. Any other density gives 0 and 0.
			var panelSpacingSuggestion = BarControlService.GetPanelSpacingSuggestion(childElement);
			if ((panelSpacingSuggestion & PanelSpacingSuggestion.Before) == PanelSpacingSuggestion.Before)
				beforeSpacerExtent = 8;
			if ((panelSpacingSuggestion & PanelSpacingSuggestion.After) == PanelSpacingSuggestion.After)
				afterSpacerExtent = 8;
		}
	}

	/// <summary>
	/// Sets the value of a child's property to a new element instance with matching element type.
	/// </summary>
	/// <typeparam name="T">The type of child element.</typeparam>
	/// <param name="childObj">The <see cref="Control"/> child to transfer the property value to.</param>
	/// <param name="property">An <see cref="AvaloniaProperty"/> objects to transfer.</param>
	/// <param name="value">The property value.</param>
	public static void TransferPropertyValueToControlChild<T>(
		Control childObj,
		AvaloniaProperty? property,
		object? value)
		where T : Control {
		// A child not of type T, or a null property, is silently left unchanged.
		if (childObj is T && property != null)
			childObj.SetValue(property, value);
	}

	/// <summary>
	/// Iterates each logical child in the <see cref="ItemsControl.Items"/> collection and transfers a property value to the nested
	/// control that has a matching element type as the specified item.
	/// </summary>
	/// <typeparam name="T">The type of child element.</typeparam>
	/// <param name="itemsControl">The parent <see cref="ItemsControl"/> to transfer the property value to nested containers of.</param>
	/// <param name="property">An <see cref="AvaloniaProperty"/> objects to transfer.</param>
	/// <param name="elementValueFunc">The delegate callback function that retrieves a property value based on the specified child element.</param>
	public static void TransferPropertyValueToItemsControlChildren<T>(
		this ItemsControl? itemsControl,
		AvaloniaProperty? property,
		Func<T, object?> elementValueFunc)
		where T : Control {
		if (itemsControl != null) {
			// Only realized containers of type T receive the value. The function is called once
			// per container.
			for (int index = itemsControl.Items.Count - 1; index >= 0; index--) {
				if (itemsControl.ContainerFromIndex(index) is T itemContainer)
					itemContainer.SetValue(property!, elementValueFunc(itemContainer));
			}
		}
	}

	/// <summary>
	/// Validates that the specified <see cref="Control"/> can be used in the default context.
	/// </summary>
	/// <param name="container">The container to validate.</param>
	/// <remarks>Throws an exception if the specified <see cref="Control"/> cannot be used in the default context.</remarks>
	public static void ValidateContainerForDefaultContext(Control container) {
		// Determine if the container can't be used in the default context
		Type? prohibitedInDefaultContext = default;
		// Each prohibited menu-only type maps to the bar control named in the exception message.
		// Wrappers and headings pass.
		if (container is BarMenuControlWrapper) {
			// Menu control wrappers are allowed
		}
		else if (container is BarMenuGallery) {
			prohibitedInDefaultContext = container is RibbonGroup
				? typeof(RibbonGallery)
				: typeof(BarComboBox);
		}
		else if (container is BarMenuHeading) {
			// Menu headings are allowed
		}
		else if (container is BarMenuItem menuItem) {
			// The suggested replacement depends first on HasSubMenu, then on IsCheckable.
			prohibitedInDefaultContext = menuItem.HasSubMenu
				? typeof(BarPopupButton)
				: (menuItem.IsCheckable ? typeof(BarToggleButton) : typeof(BarButton));
		}
		else if (container is BarSplitMenuItem splitMenuItem) {
			prohibitedInDefaultContext = splitMenuItem.IsCheckable ? typeof(BarSplitToggleButton) : typeof(BarSplitButton);
		}

		// Throw an exception if prohibited in default context
		if (prohibitedInDefaultContext != null)
			throw new ArgumentException($"The control '{container}' (type '{container.GetType().Name}') cannot be used within a bar or ribbon context.  Please use the '{prohibitedInDefaultContext.Name}' control instead.");
	}

	/// <summary>
	/// Validates that the specified <see cref="Control"/> can be used in the menu context.
	/// </summary>
	/// <param name="container">The container to validate.</param>
	/// <remarks>Throws an exception if the specified <see cref="Control"/> cannot be used in the menu context.</remarks>
	public static void ValidateContainerForMenuContext(this Control container) {
		// Determine if the container can't be used in the menu context
		Type? prohibitedInMenuContext = default;

		// Validate the control that a menu item wraps
		if (container is MenuItem menuItem && menuItem.Header is Control dataContextControl)
			container = dataContextControl;

		// A MenuItem wrapping a control as its header is judged by that header control. Bar-only
		// controls map to the menu counterpart named in the exception.
		if (container is BarButton ||
			container is BarCheckBox ||
			container is BarPopupButton ||
			container is BarToggleButton
		) {
			prohibitedInMenuContext = typeof(BarMenuItem);
		}
		else if (container is BarSplitButton || container is BarSplitToggleButton) {
			prohibitedInMenuContext = typeof(BarSplitMenuItem);
		}
		else if (container is BarComboBox || container is RibbonGallery) {
			prohibitedInMenuContext = typeof(BarMenuGallery);
		}

		// Throw an exception if prohibited in menu context
		if (prohibitedInMenuContext != null)
			throw new ArgumentException($"The control '{container}' (type '{container.GetType().Name}') cannot be used within a menu context.  Please use the '{prohibitedInMenuContext.Name}' control instead.");
	}

	/// <summary>
	/// Validates that the specified <see cref="Control"/> can be used in the toolbar context.
	/// </summary>
	/// <param name="container">The container to validate.</param>
	/// <remarks>Throws an exception if the specified <see cref="Control"/> cannot be used in the toolbar context.</remarks>
	public static void ValidateContainerForToolBarContext(Control container) {
		// Ribbon structure containers are rejected outright. All other controls must also pass the
		// default-context rules.
		if (container is RibbonTabItem || container is RibbonGroup || container is RibbonControlGroup || container is RibbonMultiRowControlGroup) {
			throw new ArgumentException($"The control '{container}' (type '{container.GetType().Name}') cannot be used within a toolbar context.  Please place its contained controls directly within the toolbar instead.");
		}

		ValidateContainerForDefaultContext(container);
	}
}
