using System;

namespace QuaneniaSoftware.UI.Avalonia.Data;

/// <summary>
/// Describes how a <see cref="CollectionView{T}"/> groups its items.
/// </summary>
/// <param name="GroupNameSelector">Returns the name of the group of an item.</param>
public record GroupDescription<T>(Func<T, string?> GroupNameSelector);
