using System;
using System.Collections;
using System.Collections.Generic;

namespace QuaneniaSoftware.UI.Avalonia.Data;

/// <summary>
/// Represents a filtered, sorted and optionally grouped view over a collection.
/// </summary>
public interface ICollectionView : IEnumerable
{
	/// <summary>Gets or sets the predicate that an item must pass to be in the view.</summary>
	Predicate<object>? Filter { get; set; }

	/// <summary>Gets the groups of the view.</summary>
	IEnumerable<CollectionViewGroup> Groups { get; }

	/// <summary>Gets whether the view groups its items.</summary>
	bool HasGroups { get; }

	/// <summary>Gets whether the view has a filter.</summary>
	bool HasFilter { get; }

	/// <summary>
	/// Returns the names of the groups, in view order.
	/// </summary>
	/// <param name="includeFilteredItems">Whether items that the filter rejects are included.</param>
	IEnumerable<string?> GetGroupNames(bool includeFilteredItems);

	/// <summary>Rebuilds the view from the source.</summary>
	void Refresh();

	/// <summary>Returns the name of the group an item belongs to.</summary>
	string? ResolveGroupName(object item);
}
