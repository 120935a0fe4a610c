using System;
using System.Collections;
using System.Collections.Generic;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// A read-only list that holds exactly one item, without the cost of an array or a <see cref="List{T}"/>.
/// </summary>
/// <typeparam name="T">The type of the item.</typeparam>
internal sealed class SingleItemList<T> : IList<T>, IReadOnlyList<T>
{
	private readonly T item;

	/// <summary>
	/// Initializes a new instance of the <see cref="SingleItemList{T}"/> class.
	/// </summary>
	/// <param name="item">The only item.</param>
	public SingleItemList(T item) => this.item = item;

	/// <inheritdoc/>
	public T this[int index]
	{
		get => index == 0 ? item : throw new ArgumentOutOfRangeException(nameof(index));
		set => throw new NotSupportedException();
	}

	/// <inheritdoc/>
	public int Count => 1;

	/// <inheritdoc/>
	public bool IsReadOnly => true;

	/// <inheritdoc/>
	public bool Contains(T value) => EqualityComparer<T>.Default.Equals(item, value);

	/// <inheritdoc/>
	public void CopyTo(T[] array, int arrayIndex) => array[arrayIndex] = item;

	/// <inheritdoc/>
	public IEnumerator<T> GetEnumerator()
	{
		yield return item;
	}

	/// <inheritdoc/>
	public int IndexOf(T value) => Contains(value) ? 0 : -1;

	void ICollection<T>.Add(T value) => throw new NotSupportedException();

	void ICollection<T>.Clear() => throw new NotSupportedException();

	void IList<T>.Insert(int index, T value) => throw new NotSupportedException();

	bool ICollection<T>.Remove(T value) => throw new NotSupportedException();

	void IList<T>.RemoveAt(int index) => throw new NotSupportedException();

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
