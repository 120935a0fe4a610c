using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>The guide on the bottom edge of a dock host.</summary>
public class DockGuideOuterBottom : DockGuideBase
{
	/// <summary>Initializes the guide.</summary>
	public DockGuideOuterBottom() : base(Dock.Bottom, false) { }
}
