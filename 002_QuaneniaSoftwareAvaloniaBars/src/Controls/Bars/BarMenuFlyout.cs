namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Data;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Represents a temporary popup window that shows a drop-down menu.
/// </summary>
public class BarMenuFlyout : MenuFlyout
{
    static BarMenuFlyout()
    {
        // Using the shared attached property lets CreatePresenter bind the presenter's selector to
        // this flyout's value.
        ItemContainerTemplateSelectorProperty = BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<BarMenuFlyout>();
    }

    /// <summary>
    /// Identifies the <see cref="ItemContainerTemplateSelector"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<IItemContainerTemplateSelector?> ItemContainerTemplateSelectorProperty;

    /// <summary>
    /// Initializes a new instance of the <see cref="BarMenuFlyout"/> class.
    /// </summary>
    public BarMenuFlyout()
    {
        // Applied only when the application exists and the theme resource holds a bool. Style
        // priority lets a locally set value override it; otherwise the property default stays.
        if (Application.Current?.TryFindResource(ThemeResourceKind.BarMenuFlyoutOverlayDismissEventPassThrough.ToResourceKey(), out var value) == true && value is bool passThrough)
            this.SetValue<bool>(OverlayDismissEventPassThroughProperty, passThrough, BindingPriority.Style);
    }

    /// <inheritdoc/>
    protected override Control CreatePresenter() => new BarMenuFlyoutPresenter()
    {
        [!BarMenuFlyoutPresenter.ItemContainerTemplateSelectorProperty] = this[!ItemContainerTemplateSelectorProperty],
        [!ItemsControl.ItemContainerThemeProperty] = this[!MenuFlyout.ItemContainerThemeProperty],
        [!ItemsControl.ItemTemplateProperty] = this[!MenuFlyout.ItemTemplateProperty],
        [!BarControlService.RootBarControlProperty] = this[!BarControlService.RootBarControlProperty],
        ItemsSource = this.Items,
    };

    /// <summary>
    /// Gets or sets the template selector that allows an application writer to provide custom per-item container style templates selection in a <see cref="BarContainerControl"/>.
    /// </summary>
    public IItemContainerTemplateSelector? ItemContainerTemplateSelector
    {
        get => this.GetValue<IItemContainerTemplateSelector?>(ItemContainerTemplateSelectorProperty);
        set => this.SetValue<IItemContainerTemplateSelector?>(ItemContainerTemplateSelectorProperty, value);
    }
}
