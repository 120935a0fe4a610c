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
	private double GetItemSpacing()
	{
		return LayoutSettings.Instance.ScaleDouble(0.75, null);
	}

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
					num += GetItemSpacing();
				}
				Rect rect = new Rect(0.0, num, finalSize.Width, control.DesiredSize.Height);
				control.Arrange(rect);
				num += control.DesiredSize.Height;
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
		double val = 0.0;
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
				control.Measure(new Size(availableSize.Width, double.PositiveInfinity));
				if (num > 0.0)
				{
					num += GetItemSpacing();
				}
				num += control.DesiredSize.Height;
				val = Math.Max(val, control.DesiredSize.Width);
			}
			return new Size(val, num);
		}
		finally
		{
			enumerator.Dispose();
		}
	}
}
