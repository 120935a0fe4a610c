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
		double num = 0.0;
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
				if (num > 0.0)
				{
					num += 7.0;
				}
				Rect rect = new Rect(num, 0.0, control.DesiredSize.Width, finalSize.Height);
				control.Arrange(rect);
				num += control.DesiredSize.Width;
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
		double num = 0.0;
		double num2 = 0.0;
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
				control.Measure(new Size(double.PositiveInfinity, availableSize.Height));
				if (num > 0.0)
				{
					num += 7.0;
				}
				num += control.DesiredSize.Width;
				num2 = Math.Max(num2, control.DesiredSize.Height);
			}
			return new Size(num, num2);
		}
		finally
		{
			enumerator.Dispose();
		}
	}
}
