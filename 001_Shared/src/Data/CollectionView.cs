using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Data;

/// <summary>
/// Represents a filtered, sorted, limited and grouped view over a collection of <typeparamref name="T"/>; a read-only list of
/// the passing items, so that an items control can show it.
/// </summary>
public class CollectionView<T> : ReadOnlyCollection<T>, ICollectionView, INotifyCollectionChanged
{
	private readonly IEnumerable<T> source;
	private readonly ObservableCollection<CollectionViewGroup> groups = [];
	private Predicate<object>? filter;
	private int maxItemCount = int.MaxValue;

	/// <summary>
	/// Initializes a new instance of the class over a source, which the view follows when it notifies changes.
	/// </summary>
	public CollectionView(IEnumerable<T> source) : base(new List<T>())
	{
		this.source = source;
		if (source is INotifyCollectionChanged notifying)
			notifying.CollectionChanged += (_, _) => this.Refresh();
		var sorts = new ObservableCollection<SortDescription<T>>();
		sorts.CollectionChanged += (_, _) => this.Refresh();
		this.SortDescriptions = sorts;
		var groupings = new ObservableCollection<GroupDescription<T>>();
		groupings.CollectionChanged += (_, _) => this.Refresh();
		this.GroupDescriptions = groupings;
		this.Refresh();
	}

	/// <inheritdoc/>
	public event NotifyCollectionChangedEventHandler? CollectionChanged;

	/// <inheritdoc/>
	public Predicate<object>? Filter
	{
		get => this.filter;
		set { this.filter = value; this.Refresh(); }
	}

	/// <summary>Gets the group descriptions; the first one groups the view.</summary>
	public IList<GroupDescription<T>> GroupDescriptions { get; }

	/// <inheritdoc/>
	public IEnumerable<CollectionViewGroup> Groups => this.groups;

	/// <inheritdoc/>
	public bool HasFilter => this.filter is not null;

	/// <inheritdoc/>
	public bool HasGroups => this.GroupDescriptions.Count > 0;

	/// <summary>Gets or sets the maximum number of items in the view (after sorting).</summary>
	public int MaxItemCount
	{
		get => this.maxItemCount;
		set { this.maxItemCount = value; this.Refresh(); }
	}

	/// <summary>Gets the sort descriptions, applied in order.</summary>
	public IList<SortDescription<T>> SortDescriptions { get; }

	/// <inheritdoc/>
	public IEnumerable<string?> GetGroupNames(bool includeFilteredItems)
		=> this.HasGroups
			? this.Sort(includeFilteredItems ? this.source : this.source.Where(this.Passes)).Select(x => this.GroupDescriptions[0].GroupNameSelector(x)).Distinct()
			: [];

	/// <inheritdoc/>
	public void Refresh()
	{
		var items = (List<T>)this.Items;
		items.Clear();
		items.AddRange(this.Sort(this.source.Where(this.Passes)).Take(Math.Max(0, this.maxItemCount)));
		this.groups.Clear();
		if (this.HasGroups)
		{
			foreach (var group in items.GroupBy(x => this.GroupDescriptions[0].GroupNameSelector(x)))
				this.groups.Add(new CollectionViewGroup(group.Key, group.Cast<object?>().ToList()));
		}
		this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
	}

	/// <inheritdoc/>
	public string? ResolveGroupName(object item)
		=> this.HasGroups && item is T value ? this.GroupDescriptions[0].GroupNameSelector(value) : null;

	private bool Passes(T item) => this.filter is null || this.filter(item!);

	private IEnumerable<T> Sort(IEnumerable<T> values)
	{
		IOrderedEnumerable<T>? ordered = null;
		foreach (var sort in this.SortDescriptions)
		{
			var descending = sort.Direction == ListSortDirection.Descending;
			ordered = ordered is null
				? (descending ? values.OrderByDescending(sort.KeySelector) : values.OrderBy(sort.KeySelector))
				: (descending ? ordered.ThenByDescending(sort.KeySelector) : ordered.ThenBy(sort.KeySelector));
		}
		return ordered ?? values;
	}
}
