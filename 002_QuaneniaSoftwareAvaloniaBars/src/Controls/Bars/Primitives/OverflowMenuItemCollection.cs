using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Provides a collection for overflow menu items.
/// </summary>
public class OverflowMenuItemCollection : AvaloniaObject, IEnumerable<Object>, IList, INotifyCollectionChanged
{
	/// <summary>
	/// Identifies the <see cref="AboveMenuItems"/> avalonia property.
	/// </summary>
	public static readonly DirectProperty<OverflowMenuItemCollection, IEnumerable<Object>?> AboveMenuItemsProperty =
		AvaloniaProperty.RegisterDirect<OverflowMenuItemCollection, IEnumerable<Object>?>(nameof(AboveMenuItems), o => o.AboveMenuItems,
			(o,v) => o.AboveMenuItems = v);

	/// <summary>
	/// Identifies the <see cref="BelowMenuItems"/> avalonia property.
	/// </summary>
	public static readonly DirectProperty<OverflowMenuItemCollection, IEnumerable<Object>?> BelowMenuItemsProperty =
		AvaloniaProperty.RegisterDirect<OverflowMenuItemCollection, IEnumerable<Object>?>(nameof(BelowMenuItems), o => o.BelowMenuItems,
			(o,v) => o.BelowMenuItems = v);

	/// <summary>
	/// Identifies the <see cref="PrimaryMenuItem"/> avalonia property.
	/// </summary>
	public static readonly DirectProperty<OverflowMenuItemCollection, Object?> PrimaryMenuItemProperty =
		AvaloniaProperty.RegisterDirect<OverflowMenuItemCollection, Object?>(nameof(PrimaryMenuItem), o => o.PrimaryMenuItem,
			(o,v) => o.PrimaryMenuItem = v);

	/// <summary>
	/// The three sources below are exposed as one flat read-only list, built on demand by Items.
	/// </summary>
	private IEnumerable<Object>? _aboveMenuItems;
	private IEnumerable<Object>? _belowMenuItems;
	/// <summary>
	/// Cached flattened list. Null means stale; Items rebuilds it on the next read.
	/// </summary>
	private List<Object>? _items;
	private Object? _primaryMenuItem;

	private event NotifyCollectionChangedEventHandler? _collectionChanged;

	/// <inheritdoc />
	public event NotifyCollectionChangedEventHandler? CollectionChanged
	{
		add => _collectionChanged += value;
		remove => _collectionChanged -= value;
	}

	/// <summary>
	/// Gets an enumerator that iterates through the collection.
	/// </summary>
	IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

	/// <summary>
	/// Invalidates the items list.
	/// </summary>
	private void InvalidateItems()
	{
		// The cache is cleared before Reset is raised, so handlers that read Count or the indexer
		// see the rebuilt list.
		_items = null;
		_collectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
	}

	/// <summary>
	/// Gets an <see cref="IList{T}"/> representation of the items.
	/// </summary>
	private IList<Object> Items
	{
		get
		{
			if (_items is null)
			{
				// Order is above items, then the primary item, then below items. Example: two
				// above, a primary and one below give Count 4 with the primary at index 2. Null
				// sources add nothing.
				_items = new List<Object>();

				// The sequences are copied at rebuild time. Later changes inside them show up only
				// after one of the three properties is set again.
				if (_aboveMenuItems is not null)
					_items.AddRange(_aboveMenuItems);

				if (_primaryMenuItem is not null)
					_items.Add(_primaryMenuItem);

				if (_belowMenuItems is not null)
					_items.AddRange(_belowMenuItems);
			}

			return _items;
		}
	}

	/// <summary>
	/// Gets or sets a collection of menu items to display before the <see cref="PrimaryMenuItem"/>.
	/// </summary>
	public IEnumerable<Object>? AboveMenuItems
	{
		get => _aboveMenuItems;
		set => SetAndRaise(AboveMenuItemsProperty, ref _aboveMenuItems, value);
	}

	/// <summary>
	/// Gets or sets a collection of menu items to display after the <see cref="PrimaryMenuItem"/>.
	/// </summary>
	public IEnumerable<Object>? BelowMenuItems
	{
		get => _belowMenuItems;
		set => SetAndRaise(BelowMenuItemsProperty, ref _belowMenuItems, value);
	}

	/// <inheritdoc />
	public IEnumerator<Object> GetEnumerator() => this.Items.GetEnumerator();

	/// <summary>
	/// Any change to the three source properties invalidates the cached list and raises a Reset
	/// notification.
	/// </summary>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		// Matching is by property name, so a renamed property must stay listed here or the list
		// goes stale.
		switch (change.Property.Name)
		{
			case nameof(AboveMenuItems):
			case nameof(BelowMenuItems):
			case nameof(PrimaryMenuItem):
				InvalidateItems();
				break;
		}
	}

	/// <inheritdoc />
	public Int32 Add(Object? value) => throw new NotImplementedException();

	/// <inheritdoc />
	public void Clear() => throw new NotImplementedException();

	/// <inheritdoc />
	public Boolean Contains(Object? value) => this.Items.Contains(value);

	/// <inheritdoc />
	public void CopyTo(Array array, Int32 index) => ((IList)this.Items).CopyTo(array, index);

	/// <inheritdoc />
	public Int32 Count => this.Items.Count;

	/// <inheritdoc />
	public Int32 IndexOf(Object? value) => this.Items.IndexOf(value);

	/// <inheritdoc />
	public void Insert(Int32 index, Object? value) => throw new NotImplementedException();

	/// <inheritdoc />
	public Boolean IsFixedSize => false;

	/// <inheritdoc />
	public Boolean IsReadOnly => true;

	/// <inheritdoc />
	public Boolean IsSynchronized => false;

	/// <summary>
	/// Gets or sets the primary menu item.
	/// </summary>
	public Object? PrimaryMenuItem
	{
		get => _primaryMenuItem;
		set => SetAndRaise(PrimaryMenuItemProperty, ref _primaryMenuItem, value);
	}

	/// <inheritdoc />
	public void Remove(Object? value) => throw new NotImplementedException();

	/// <inheritdoc />
	public void RemoveAt(Int32 index) => throw new NotImplementedException();

	/// <inheritdoc />
	public Object SyncRoot => this;

	/// <inheritdoc />
	public Object? this[Int32 index]
	{
		get => this.Items[index];
		set => throw new NotImplementedException();
	}
}
