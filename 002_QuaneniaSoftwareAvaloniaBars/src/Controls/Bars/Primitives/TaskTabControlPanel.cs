/*
 * Stacks visible children from top to bottom at the panel's full width, separated by a scaled gap.
 * Measuring sums the child heights plus the gaps and takes the widest child. For example, children
 * 20 and 30 high with gap g measure to 50 + g.
 */
using System;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
///   Stacks visible children vertically, separated by a scaled gap.
/// </summary>
public class TaskTabControlPanel : Panel
{
	/// <summary>
	/// Recomputed at each use, so a change in LayoutSettings takes effect on the next layout pass.
	/// </summary>
	private double GetItemSpacing()
	{
		return LayoutSettings.Instance.ScaleDouble(0.75, null);
	}

	protected override Size ArrangeOverride(Size finalSize)
	{
		double y = 0.0;
		AvaloniaList<Control>.Enumerator enumerator = base.Children.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				Control control = enumerator.Current;
				if (!control.IsVisible)
				{
					continue;
				}
				// The gap goes only between items, not before the first; a leading child with zero
				// height gets no gap after it.
				if (y > 0.0)
				{
					y += GetItemSpacing();
				}
				Rect rect = new Rect(0.0, y, finalSize.Width, control.DesiredSize.Height);
				control.Arrange(rect);
				y += control.DesiredSize.Height;
			}
			return finalSize;
		}
		finally
		{
			enumerator.Dispose();
		}
	}

	protected override Size MeasureOverride(Size availableSize)
	{
		double width = 0.0;
		double height = 0.0;
		AvaloniaList<Control>.Enumerator enumerator = base.Children.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				Control control = enumerator.Current;
				if (!control.IsVisible)
				{
					continue;
				}
				// Infinite height lets each child report its natural height, because the stack
				// does not constrain it vertically.
				control.Measure(new Size(availableSize.Width, double.PositiveInfinity));
				if (height > 0.0)
				{
					height += GetItemSpacing();
				}
				height += control.DesiredSize.Height;
				width = Math.Max(width, control.DesiredSize.Width);
			}
			return new Size(width, height);
		}
		finally
		{
			enumerator.Dispose();
		}
	}
}
