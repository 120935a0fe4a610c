using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;

namespace Example;

/// <summary>
/// Picks the data template that <c>BarsMvvmResources</c> holds for an item's view-model type (none for other items);
/// it looks from the items control up, then in the application (a control not yet shown has no parents).
/// </summary>
public class ViewModelTemplateSelector : IItemContainerTemplateSelector
{
	public IDataTemplate? SelectTemplate(object? item, ItemsControl parentItemsControl)
		=> item is not null && (parentItemsControl.TryFindResource(item.GetType(), out var template) || Application.Current!.TryFindResource(item.GetType(), out template))
			? template as IDataTemplate : null;
}
