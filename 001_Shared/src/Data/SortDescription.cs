using System;
using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Data;

/// <summary>
/// Describes a sort key of a <see cref="CollectionView{T}"/>.
/// </summary>
/// <param name="KeySelector">Returns the sort key of an item.</param>
/// <param name="Direction">The sort direction.</param>
public record SortDescription<T>(Func<T, object?> KeySelector, ListSortDirection Direction);
