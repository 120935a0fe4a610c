namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents a collection of <see cref="ToolWindowContainer"/> objects.
/// </summary>
public class ToolWindowContainerCollection : DeferrableObservableCollection<ToolWindowContainer> {

	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	public ToolWindowContainerCollection() : base(null, false) {
	}

	/// <summary>
	/// Replaces the items of this collection with the items of the specified collection, which is then emptied.
	/// </summary>
	/// <param name="collection">The collection whose elements should be moved into this collection.</param>
	internal void MoveItemsFrom(ToolWindowContainerCollection? collection) {
		// A null source leaves this collection unchanged.
		if (collection != null) {
			for (var index = Count - 1; index >= 0; index--)
				RemoveAt(index);

			// Items are copied before the source is emptied, because emptying it first would leave
			// nothing to add.
			base.AddRange(collection);

			for (var index = collection.Count - 1; index >= 0; index--)
				collection.RemoveAt(index);
		}
	}

}
