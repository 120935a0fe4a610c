using System.Collections.Generic;

namespace QuaneniaSoftware.UI.Avalonia.Data;

/// <summary>
/// Represents a group of items in a collection view (e.g. a category of a gallery).
/// </summary>
public class CollectionViewGroup
{
	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	public CollectionViewGroup(object? name, IList<object?> items)
	{
		this.Name = name;
		this.Items = items;
	}

	/// <summary>
	/// Gets the name of the group.
	/// </summary>
	public object? Name { get; }

	/// <summary>
	/// Gets the items in the group.
	/// </summary>
	public IList<object?> Items { get; }
}
