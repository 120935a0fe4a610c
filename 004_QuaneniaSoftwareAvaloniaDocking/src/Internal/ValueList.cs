using System.Collections.Generic;

namespace QuaneniaSoftware.Internal;

/// <summary>A list that copies a sequence.</summary>
internal class ValueList<T> : List<T>
{
	/// <summary>Initializes the list with the items.</summary>
	public ValueList(IEnumerable<T> items) : base(items) { }
}
