using Avalonia;
using Avalonia.Controls;

namespace QuaneniaSoftware.Internal;

/// <summary>A dock guide with a tab strip that dragged windows can be attached to.</summary>
internal interface IDockTabStripTarget : DockGuide
{
	/// <summary>Whether the location is over the tab strip.</summary>
	bool IsOverTabStrip(Point location);

	/// <summary>Whether the location is over the title bar.</summary>
	bool IsOverTitleBar(Point location);

	/// <summary>The size of the tab panel.</summary>
	Size TabPanelSize { get; }

	/// <summary>The tab strip placement.</summary>
	Dock TabStripPlacement { get; }
}
