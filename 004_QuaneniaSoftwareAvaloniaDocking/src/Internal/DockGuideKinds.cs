using System;

namespace QuaneniaSoftware.Internal;

/// <summary>The dock guides shown over a target.</summary>
[Flags]
internal enum DockGuideKinds
{
	/// <summary>None.</summary>
	None = 0,
	/// <summary>The outer left guide.</summary>
	OuterLeft = 1,
	/// <summary>The outer top guide.</summary>
	OuterTop = 2,
	/// <summary>The outer right guide.</summary>
	OuterRight = 4,
	/// <summary>The outer bottom guide.</summary>
	OuterBottom = 8,
	/// <summary>All outer guides.</summary>
	Outer = OuterLeft | OuterTop | OuterRight | OuterBottom,
	/// <summary>The inner side guides.</summary>
	Inner = 16,
	/// <summary>The center (attach) guide.</summary>
	Center = 32,
}
