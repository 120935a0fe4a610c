using System.Linq;
using Avalonia.Media;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Provides extension methods for brushes.
/// </summary>
internal static class BrushExtensions
{
	/// <summary>
	/// Returns a mutable copy of a solid or gradient brush (other brushes are returned as they are).
	/// </summary>
	/// <param name="brush">The brush.</param>
	/// <param name="deep"><see langword="true"/> to copy the gradient stops too; otherwise mutable stops are shared.</param>
	/// <returns>The copy.</returns>
	public static IBrush Clone(this IBrush brush, bool deep)
	{
		switch (brush)
		{
			case ISolidColorBrush solid:
				return new SolidColorBrush(solid.Color, solid.Opacity) { Transform = solid.Transform, TransformOrigin = solid.TransformOrigin };
			case IGradientBrush gradient:
				GradientBrush copy = gradient switch
				{
					ILinearGradientBrush linear => new LinearGradientBrush { StartPoint = linear.StartPoint, EndPoint = linear.EndPoint },
					IRadialGradientBrush radial => new RadialGradientBrush { Center = radial.Center, GradientOrigin = radial.GradientOrigin, RadiusX = radial.RadiusX, RadiusY = radial.RadiusY },
					_ => null!,
				};
				if (copy is null)
					return brush;
				copy.Opacity = gradient.Opacity;
				copy.SpreadMethod = gradient.SpreadMethod;
				copy.Transform = gradient.Transform;
				copy.TransformOrigin = gradient.TransformOrigin;
				copy.GradientStops.AddRange(gradient.GradientStops.Select(s => !deep && s is GradientStop stop ? stop : new GradientStop(s.Color, s.Offset)));
				return copy;
			default:
				return brush;
		}
	}
}
