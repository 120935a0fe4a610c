using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal;

/// <summary>A dock target that shows dock guides while a host is dragged over it.</summary>
internal interface DockGuide : IDockTarget
{
	/// <summary>Whether the target shows dock guides.</summary>
	bool HasDockGuides { get; }

	/// <summary>Whether inserted nodes go in reverse order.</summary>
	bool RequiresReverseOrderInsertion { get; }

	/// <summary>Whether the dragged host can be attached as tabs.</summary>
	bool SupportsAttach(DockHost draggedDockHost);

	/// <summary>Whether the dragged host can be docked to the inner sides.</summary>
	bool SupportsInnerSideDock(DockHost draggedDockHost);

	/// <summary>Whether the dragged host can be docked to the outer sides.</summary>
	bool SupportsOuterSideDock(DockHost draggedDockHost);
}
