using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Internal;

/// <summary>A breadcrumb: the place a window had in a container before it left.</summary>
internal class OrderedDockWindow : IDockNode
{
	/// <summary>
	/// Shared by all breadcrumbs. Each new breadcrumb gets a higher stamp, so a larger stamp means
	/// it was created later.
	/// </summary>
	private static int stamp;

	/// <summary>Initializes a breadcrumb for the window id.</summary>
	public OrderedDockWindow(Guid uniqueId)
	{
		this.UniqueId = uniqueId;
		this.OrderStamp = ++stamp;
	}

	/// <summary>Initializes a copy of a breadcrumb.</summary>
	public OrderedDockWindow(OrderedDockWindow source)
	{
		this.UniqueId = source.UniqueId;
		// A copy keeps the source stamp, so it keeps its place in the order instead of becoming
		// the newest.
		this.OrderStamp = source.OrderStamp;
	}

	/// <summary>The unique id of the window.</summary>
	public Guid UniqueId { get; }

	/// <summary>The order stamp (newest highest).</summary>
	public int OrderStamp { get; }

	/// <inheritdoc />
	public IEnumerable<IDockNode> ChildNodes => [];
}
