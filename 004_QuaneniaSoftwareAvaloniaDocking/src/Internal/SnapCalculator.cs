using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;

namespace QuaneniaSoftware.Internal;

/// <summary>Window magnetism: snaps a moving or resizing window's edges to the other windows' edges.</summary>
internal static class SnapCalculator
{
	/// <summary>Returns the candidate bounds of a moving window, moved so its edges snap to the targets' edges.</summary>
	public static Rect DefaultBoundsCalculator(double gap, double snapDistance, IList<ISnapTarget> targets, ISnapTarget self, Rect candidate)
	{
		var left = GetDockDirectionBounds(gap, snapDistance, targets, self, candidate, candidate.Left, Dock.Left);
		var top = GetDockDirectionBounds(gap, snapDistance, targets, self, candidate, candidate.Top, Dock.Top);
		if (left == candidate.Left)
			left = GetDockDirectionBounds(gap, snapDistance, targets, self, candidate, candidate.Right, Dock.Right) - candidate.Width;
		if (top == candidate.Top)
			top = GetDockDirectionBounds(gap, snapDistance, targets, self, candidate, candidate.Bottom, Dock.Bottom) - candidate.Height;
		return new Rect(left, top, candidate.Width, candidate.Height);
	}

	/// <summary>Returns the edge value snapped to the nearest facing target edge within the snap distance (keeping the gap).</summary>
	public static double GetDockDirectionBounds(double gap, double snapDistance, IList<ISnapTarget> targets, ISnapTarget self, Rect candidate, double edgeValue, Dock direction)
	{
		var result = edgeValue;
		var best = snapDistance;
		foreach (var target in targets)
		{
			if (target is null || ReferenceEquals(target, self))
				continue;

			// Only targets beside the candidate on the other axis (within reach) attract it
			var bounds = target.Bounds;
			var reach = snapDistance + gap;
			var overlaps = direction is Dock.Left or Dock.Right
				? bounds.Top - reach < candidate.Bottom && bounds.Bottom + reach > candidate.Top
				: bounds.Left - reach < candidate.Right && bounds.Right + reach > candidate.Left;
			if (!overlaps)
				continue;

			double[] edges = direction switch
			{
				Dock.Left => [bounds.Right + gap, bounds.Left],
				Dock.Right => [bounds.Left - gap, bounds.Right],
				Dock.Top => [bounds.Bottom + gap, bounds.Top],
				_ => [bounds.Top - gap, bounds.Bottom],
			};
			foreach (var edge in edges)
			{
				var distance = Math.Abs(edge - edgeValue);
				if (distance <= best)
				{
					best = distance;
					result = edge;
				}
			}
		}

		return result;
	}
}
