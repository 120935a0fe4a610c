using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>The guide on the right edge of a dock host.</summary>
public class DockGuideOuterRight : DockGuideBase
{
	/// <summary>Initializes the guide.</summary>
	public DockGuideOuterRight() : base(Dock.Right, false) { }
}
