using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Templates;

/// <summary>
/// Represents a selector of the template that builds the container of an item (e.g. a bar button for a view model).
/// </summary>
public interface IItemContainerTemplateSelector
{
	/// <summary>
	/// Returns the template whose <c>Build(item)</c> gives the item's container, or <c>null</c> for the default container.
	/// </summary>
	IDataTemplate? SelectTemplate(object? item, ItemsControl parentItemsControl);
}
