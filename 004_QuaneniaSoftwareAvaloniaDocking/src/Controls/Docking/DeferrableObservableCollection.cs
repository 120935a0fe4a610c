using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>An observable collection that can add a range of items with one (reset) notification.</summary>
public class DeferrableObservableCollection<T> : ObservableCollection<T>
{
	/// <summary>Initializes an empty collection.</summary>
	public DeferrableObservableCollection() { }

	/// <summary>Initializes the collection with the items (if any).</summary>
	public DeferrableObservableCollection(IEnumerable<T> items, bool notify) : base(items ?? []) { }

	/// <summary>Adds the items, raising one reset notification.</summary>
	public void AddRange(IEnumerable<T> items)
	{
		var added = false;
		foreach (var item in items)
		{
			this.Items.Add(item);
			added = true;
		}

		if (added)
			this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
	}
}
