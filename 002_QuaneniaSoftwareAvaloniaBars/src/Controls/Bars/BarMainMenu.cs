/*
 * A root menu bar control that hosts menu items. Its static constructor turns off context menus by
 * default and marks it as a root key tip scope and a menu item host. A container is made by trying
 * the template selector, then wrapping the item, then the base Menu. Prepare binds shared parent
 * properties to the container, and Clear removes them. Attach and detach both update focus
 * tracking and the active key tip scope.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using global::Avalonia;
using global::Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;

/// <summary>
/// Represents a top-level main menu in a <see cref="BarControl"/>.
/// </summary>
public class BarMainMenu : Menu
{
    static BarMainMenu()
    {
        BarControlService.AllowContextMenuProperty.OverrideDefaultValue<BarMainMenu>(false);
        KeyTipService.IsRootKeyTipScopeProperty.OverrideDefaultValue<BarMainMenu>(true);
        // AddOwner shares the service's property, so GetItemContainerTemplateSelector(this) and
        // the ItemContainerTemplateSelector property read and write the same value.
        ItemContainerTemplateSelectorProperty = BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<BarMainMenu>();
        BarControlService.IsMenuItemHostProperty.OverrideDefaultValue<BarMainMenu>(true);
    }

    /// <summary>
    /// Identifies the <see cref="ItemContainerTemplateSelector"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<IItemContainerTemplateSelector?> ItemContainerTemplateSelectorProperty;

    /// <summary>
    /// Initializes a new instance of the <see cref="BarMainMenu"/> class.
    /// </summary>
    public BarMainMenu()
    {
        QuaneniaSoftware.Properties.Bars.AssemblyInfo.Instance.ValidateLicense(this);
    }

    /// <inheritdoc/>
    protected override void ClearContainerForItemOverride(Control element)
    {
        base.ClearContainerForItemOverride(element);
        // Removes the bindings made in PrepareContainerForItemOverride, so a recycled container
        // does not keep its links to this menu.
        BarsHelper.ClearCommonParentElementPropertyBindings(element);
    }

    /// <inheritdoc/>
    protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
    {
        var itemContainerTemplateSelector = BarControlService.GetItemContainerTemplateSelector(this);
        // Without a selector the element is null, so WrapContainer receives null.
        var element = itemContainerTemplateSelector == null ? null : BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, item);
        element = BarMenuControlWrapper.WrapContainer(element);
        if (element != null)
            return element;

        // This is reached only when wrapping the selector's container returns null; the item
        // itself is then wrapped.
        element = BarMenuControlWrapper.WrapItem(item);
        if (element != null)
            return element;

        // This is the last fallback, used when neither wrapping gives an element.
        return base.CreateContainerForItemOverride(item, index, recycleKey);
    }

    /// <summary>
    /// Gets or sets the template selector that allows an application writer to provide custom per-item container style templates selection in a <see cref="BarContainerControl"/>.
    /// </summary>
    public IItemContainerTemplateSelector? ItemContainerTemplateSelector
    {
        get => this.GetValue<IItemContainerTemplateSelector?>(ItemContainerTemplateSelectorProperty);
        set => this.SetValue<IItemContainerTemplateSelector?>(ItemContainerTemplateSelectorProperty, value);
    }

    /// <inheritdoc/>
    protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
    {
        // If the base treats the item as its own container, no recycle key is needed.
        if (!base.NeedsContainerOverride(item, index, out _))
        {
            recycleKey = null;
            return false;
        }

        // An AvaloniaObject flagged as a menu control is used directly. Any other item, for
        // example a string, gets a container under the default recycle key.
        var needsContainer = item is not AvaloniaObject itemAvaloniaObject || !BarControlService.GetIsMenuControl(itemAvaloniaObject);
        recycleKey = needsContainer ? ItemsControl.DefaultRecycleKey : null;

        return needsContainer;
    }

    /// <inheritdoc/>
    protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);

        // Attach and detach both notify, so root tracking follows the current visual parent.
        BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);
        KeyTipService.UpdateIsActiveRootKeyTipScope(this);
    }

    /// <inheritdoc/>
    protected override global::Avalonia.Automation.Peers.AutomationPeer OnCreateAutomationPeer() => new BarMainMenuAutomationPeer(this);

    /// <inheritdoc/>
    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);

        BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);
        KeyTipService.UpdateIsActiveRootKeyTipScope(this);
    }

    /// <inheritdoc/>
    protected override void PrepareContainerForItemOverride(Control element, object? item, int index)
    {
        // The container is checked for the menu context before the base prepares it and parent
        // bindings are added.
        BarsHelper.ValidateContainerForMenuContext(element);

        base.PrepareContainerForItemOverride(element, item, index);

        BarsHelper.BindToCommonPropertiesFromParentElement(element, this);
    }
}
