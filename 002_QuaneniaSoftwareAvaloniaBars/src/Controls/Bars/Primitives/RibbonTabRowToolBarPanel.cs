/*
 * Lays out visible children in one row from left to right, with a fixed 7.0 gap between
 * neighbours. Each child takes its desired width and the panel's full height. For example,
 * children 40 and 60 wide measure to 107.
 */
using System;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
///   Arranges visible children horizontally, separated by a fixed gap.
/// </summary>
public class RibbonTabRowToolBarPanel : Panel
{

	protected override Size ArrangeOverride(Size finalSize)
	{
		double x = 0.0;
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
				// A gap is added only once x is positive. A leading child with zero width
				// therefore gets no gap after it, which keeps this in step with MeasureOverride.
				if (x > 0.0)
				{
					x += 7.0;
				}
				Rect rect = new Rect(x, 0.0, control.DesiredSize.Width, finalSize.Height);
				control.Arrange(rect);
				x += control.DesiredSize.Width;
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
				// Infinite width lets each child report its natural width, since the row does not
				// wrap or shrink.
				control.Measure(new Size(double.PositiveInfinity, availableSize.Height));
				if (width > 0.0)
				{
					width += 7.0;
				}
				width += control.DesiredSize.Width;
				height = Math.Max(height, control.DesiredSize.Height);
			}
			return new Size(width, height);
		}
		finally
		{
			enumerator.Dispose();
		}
	}
}
