using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Serves as the visual presenter that displays content from arranged bar-related overlay elements.
	/// </summary>
	public class BarMenuFlyoutPresenter : MenuFlyoutPresenter
	{
		/// <summary>Identifies the <see cref="ItemContainerTemplateSelector"/> avalonia property.</summary>
		public static readonly StyledProperty<IItemContainerTemplateSelector?> ItemContainerTemplateSelectorProperty = BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<BarMenuFlyoutPresenter>();

		/// <summary>Provides custom static constructor processing.</summary>
		static BarMenuFlyoutPresenter()
		{
			BarControlService.IsMenuItemHostProperty.OverrideDefaultValue<BarMenuFlyoutPresenter>(true);
			BarControlService.AllowContextMenuProperty.OverrideDefaultValue<BarMenuFlyoutPresenter>(false);
			// Render draws the gallery separator lines through this panel.
			ItemsControl.ItemsPanelProperty.OverrideDefaultValue(typeof(BarMenuFlyoutPresenter), new FuncTemplate<Panel>(() => new BarMenuPanel()));
		}

		/// <summary>Clears the specified container of any item-related properties set in <see cref="PrepareContainerForItemOverride(Control, object, int)"/>.</summary>
		/// <param name="container">The element that was used as a container.</param>
		protected override void ClearContainerForItemOverride(Control container)
		{
			base.ClearContainerForItemOverride(container);
			// Drops the bindings to this presenter that were added during preparation, so a
			// recycled container does not keep them.
			BarsHelper.ClearCommonParentElementPropertyBindings(container);
		}

		/// <summary>Creates or identifies the element that is used to display the given item.</summary>
		/// <param name="item">The item.</param>
		/// <param name="index">The index of the item.</param>
		/// <param name="recycleKey">The new recycle key for the container to be created.</param>
		/// <returns>The element that is used to display the given item.</returns>
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
		{
			// If the item is a control that is not a menu control, wrap it
			Control? container = BarMenuControlWrapper.WrapItem(item!);
			if (container is not null)
				return container;

			// Create an item from the item container template selector
			var itemContainerTemplateSelector = BarControlService.GetItemContainerTemplateSelector(this);
			// A null selector passes null, which WrapContainer returns as-is, so creation falls
			// through to BarMenuItem; a selector result that is already a menu control is used
			// unwrapped.
			container = BarMenuControlWrapper.WrapContainer(itemContainerTemplateSelector is null ? null! : BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, item));
			if (container is not null)
				return container;

			// Use the default container type
			return new BarMenuItem();
		}

		/// <summary>
		/// Gets or sets the template selector used to select item containers for a specified item.
		/// </summary>
		public IItemContainerTemplateSelector? ItemContainerTemplateSelector
		{
			get => GetValue<IItemContainerTemplateSelector?>(ItemContainerTemplateSelectorProperty);
			set => SetValue<IItemContainerTemplateSelector?>(ItemContainerTemplateSelectorProperty, value);
		}

		/// <summary>Returns a value indicating whether the given item is (or is eligible to be) its own container.</summary>
		/// <param name="item">The item to check.</param>
		/// <param name="index">The index of the item.</param>
		/// <param name="recycleKey">The recycle key to use.</param>
		/// <returns>true if the item is (or is eligible to be) its own container; otherwise, false.</returns>
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
		{
			// Items already marked as menu controls act as their own containers; everything else
			// gets a container under the default recycle key.
			if (!base.NeedsContainerOverride(item, index, out _) ||
				(item is AvaloniaObject avObject && BarControlService.GetIsMenuControl(avObject)))
			{
				recycleKey = null;
				return false;
			}
			recycleKey = ItemsControl.DefaultRecycleKey;
			return true;
		}

		/// <summary>Prepares the specified element to display the specified item. This method is called by the <see cref="ItemsControl"/> just before the element is displayed for the first time.</summary>
		/// <param name="container">Element used to display the specified item.</param>
		/// <param name="item">The item to display.</param>
		/// <param name="index">The index of the item in the item's collection.</param>
		protected override void PrepareContainerForItemOverride(Control container, object item, int index)
		{
			// The container is validated before any bindings to this presenter are attached.
			BarsHelper.ValidateContainerForMenuContext(container);
			BarsHelper.BindToCommonPropertiesFromParentElement(container, this);
			base.PrepareContainerForItemOverride(container, item, index);
		}

		/// <summary>Gets the type used to identify the style.</summary>
		protected override Type StyleKeyOverride => typeof(MenuFlyoutPresenter);

		/// <summary>Renders the control and the extra content of its <see cref="BarMenuPanel"/> (gallery separator lines).</summary>
		public override void Render(global::Avalonia.Media.DrawingContext context)
		{
			// Base content is drawn first so the panel's extras appear on top of it.
			base.Render(context);
			// TransformToVisual yields null when the panel and this presenter share no common
			// ancestor, and then nothing extra is drawn; otherwise the transform maps panel
			// coordinates into this presenter's space so the separator lines align with the items.
			if (this.ItemsPanelRoot is QuaneniaSoftware.UI.Avalonia.Controls.Primitives.IRenderingControl renderingControl
				&& this.ItemsPanelRoot.TransformToVisual(this) is { } transform)
			{
				using (context.PushTransform(transform))
					renderingControl.Render(context);
			}
		}
	}
}
