using Avalonia;
using Avalonia.Controls;

namespace QuaneniaSoftware.Internal;

/// <summary>A dock guide with a tab strip that dragged windows can be attached to.</summary>
internal interface IDockTabStripTarget : DockGuide, QuaneniaSoftware.UI.Avalonia.Controls.Primitives.IOrientedElement
{
	/// <summary>Whether the location is over the tab strip.</summary>
	bool IsOverTabStrip(Point location);

	/// <summary>Whether the location is over the title bar.</summary>
	bool IsOverTitleBar(Point location);

	/// <summary>The size of the tab panel.</summary>
	Size TabPanelSize { get; }

	/// <summary>The tab strip placement.</summary>
	Dock TabStripPlacement { get; }

	/// <summary>The orientation of the tab strip (horizontal at the top or bottom).</summary>
	global::Avalonia.Layout.Orientation QuaneniaSoftware.UI.Avalonia.Controls.Primitives.IOrientedElement.Orientation
		=> this.TabStripPlacement is Dock.Left or Dock.Right ? global::Avalonia.Layout.Orientation.Vertical : global::Avalonia.Layout.Orientation.Horizontal;
}
