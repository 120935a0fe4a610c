using System.Collections.Generic;

namespace QuaneniaSoftware.Internal;

/// <summary>A node of the docking tree (site, hosts, containers, windows, breadcrumbs).</summary>
internal interface IDockNode
{
	/// <summary>Returns the child nodes.</summary>
	IEnumerable<IDockNode> ChildNodes { get; }
}
