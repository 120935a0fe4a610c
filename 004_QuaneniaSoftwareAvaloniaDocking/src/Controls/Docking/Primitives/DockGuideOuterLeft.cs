using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>The guide on the left edge of a dock host.</summary>
public class DockGuideOuterLeft : DockGuideBase
{
	/// <summary>Initializes the guide.</summary>
	public DockGuideOuterLeft() : base(Dock.Left, false) { }
}
