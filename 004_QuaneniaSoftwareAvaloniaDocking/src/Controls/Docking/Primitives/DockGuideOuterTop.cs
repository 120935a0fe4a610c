using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>The guide on the top edge of a dock host.</summary>
public class DockGuideOuterTop : DockGuideBase
{
	/// <summary>Initializes the guide.</summary>
	public DockGuideOuterTop() : base(Dock.Top, false) { }
}
