namespace QuaneniaSoftware.Internal
{
	using System;

	/// <summary>
	/// Encapsulates a node at a depth.
	/// </summary>
	/// <typeparam name="T">
	/// The type of node wrapped by the entry instance.
	/// </typeparam>
	internal class NodeEntry<T> where T : class, IDockNode
	{
		/// <summary>
		/// Every field is readonly, so an entry cannot change after construction.
		/// </summary>
		private readonly int depth;
		private readonly T node;
		private readonly IDockNode parentNode;

		/// <summary>
		/// Initializes a new instance of the <see cref="NodeEntry{T}"/> class.
		/// </summary>
		/// <param name="depth">
		/// The depth.
		/// </param>
		/// <param name="parentNode">
		/// The parent node.
		/// </param>
		/// <param name="node">
		/// The node.
		/// </param>
		public NodeEntry(int depth, IDockNode parentNode, T? node)
		{
			this.depth = depth;
			// The parent and the node are both required. A null throws here, so neither getter
			// ever returns null, even though the node parameter is declared nullable.
			this.parentNode = parentNode ?? throw new ArgumentNullException("parentNode");
			this.node = node ?? throw new ArgumentNullException("node");
		}

		/// <summary>
		/// Returns the depth of the node.
		/// </summary>
		/// <returns>
		/// The depth of the node.
		/// </returns>
		public int GetDepth()
		{
			return depth;
		}

		/// <summary>
		/// Returns the node.
		/// </summary>
		/// <returns>
		/// The node.
		/// </returns>
		public T GetNode()
		{
			return node;
		}

		/// <summary>
		/// Returns the parent node.
		/// </summary>
		/// <returns>
		/// The parent node.
		/// </returns>
		public IDockNode GetParentNode()
		{
			return parentNode;
		}
	}
}
