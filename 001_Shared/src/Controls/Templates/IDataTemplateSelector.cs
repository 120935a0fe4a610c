using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Templates;

/// <summary>
/// Represents a selector of the data template of an item.
/// </summary>
public interface IDataTemplateSelector
{
	/// <summary>
	/// Returns the data template for the item in the container, or <c>null</c>.
	/// </summary>
	IDataTemplate? SelectTemplate(object? item, Control container);
}
