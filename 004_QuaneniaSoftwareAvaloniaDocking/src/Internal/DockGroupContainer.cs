using System.Collections.Generic;

namespace QuaneniaSoftware.Internal;

/// <summary>A document container that belongs to an MDI host.</summary>
internal interface DockGroupContainer : IDockNode
{
	/// <summary>The MDI host of the container.</summary>
	DockTabGroup MdiHost { get; }
}
