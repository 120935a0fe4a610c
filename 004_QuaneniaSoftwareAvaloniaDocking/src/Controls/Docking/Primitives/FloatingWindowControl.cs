using System.Linq;
using Avalonia;
using Avalonia.VisualTree;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>A hosted floating window inside the dock site (a <see cref="WindowControl"/>).</summary>
public class FloatingWindowControl : WindowControl, ISnapTarget
{
	/// <summary>Initializes the window for its host.</summary>
	internal FloatingWindowControl(IFloatingWindowHost host)
	{
		this.Host = host;
	}

	/// <summary>The owner.</summary>
	internal IFloatingWindowHost Host { get; }

	/// <inheritdoc />
	Rect ISnapTarget.Bounds => this.LayoutBounds;

	/// <inheritdoc />
	protected override System.Type StyleKeyOverride => typeof(WindowControl);

	/// <summary>A moved window snaps to the site's other floating windows and to the site's edges (magnetism).</summary>
	public override Rect GetAdjustedBounds(Rect bounds, ResizeOperation resizeOperation)
	{
		bounds = base.GetAdjustedBounds(bounds, resizeOperation);
		if (resizeOperation != ResizeOperation.Move || this.FindAncestorOfType<DockSite>() is not { } dockSite || !(dockSite.MagnetismSnapDistance > 0))
			return bounds;

		var targets = dockSite.FloatingDockHosts.Select(x => x.FindAncestorOfType<FloatingWindowControl>()).Where(x => x is not null && x != this && x.IsVisible)
			.Cast<ISnapTarget>().Append(new SiteEdges(new Rect(dockSite.Bounds.Size))).ToList();
		return SnapCalculator.DefaultBoundsCalculator(dockSite.MagnetismGapDistance, dockSite.MagnetismSnapDistance, targets, this, bounds);
	}

	/// <summary>The site's edges as a snap target (its inner edges align with the window's).</summary>
	private sealed class SiteEdges(Rect bounds) : ISnapTarget
	{
		public Rect Bounds { get; } = bounds;
	}
}
