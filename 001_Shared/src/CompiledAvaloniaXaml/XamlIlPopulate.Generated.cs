/*
 * Builds value converters as static factory methods, and each call constructs and returns a new
 * converter instance. The thickness converters differ only in which Sides flags they combine into
 * Filter, and each one starts from an all-zero BaseThickness. The corner converters use the
 * platform's CornerRadiusFilterConverter with a pair of Corners flags.
 */
#pragma warning disable 169
#pragma warning disable 414
#pragma warning disable 649
using System;
using Avalonia;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Controls;
using Avalonia.Platform;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Controls.Templates;
namespace CompiledAvaloniaXaml
{
    public partial class SideFilterConverters
    {
        partial class ResourceBuilders
        {
            /// <summary>
            /// Filter is a flags value, so OR-ing Left, Right and Bottom selects three sides and
            /// leaves Top out of the set.
            /// </summary>
            public static object BuildThreeSidesConverter(IServiceProvider sp)
            {
                    return new global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter { Filter = global::QuaneniaSoftware.UI.Avalonia.Sides.Left | global::QuaneniaSoftware.UI.Avalonia.Sides.Right | global::QuaneniaSoftware.UI.Avalonia.Sides.Bottom, BaseThickness = new Avalonia.Thickness(0.0,0.0,0.0,0.0) };
            }
            /// <summary>
            /// The single-side variants follow the same pattern with exactly one Sides flag each,
            /// and BaseThickness is again set explicitly to all zeros.
            /// </summary>
            public static object BuildLeftSideConverter(IServiceProvider sp)
            {
                    return new global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter { Filter = global::QuaneniaSoftware.UI.Avalonia.Sides.Left, BaseThickness = new Avalonia.Thickness(0.0,0.0,0.0,0.0) };
            }
            public static object BuildTopSideConverter(IServiceProvider sp)
            {
                    return new global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter { Filter = global::QuaneniaSoftware.UI.Avalonia.Sides.Top, BaseThickness = new Avalonia.Thickness(0.0,0.0,0.0,0.0) };
            }
            public static object BuildRightSideConverter(IServiceProvider sp)
            {
                    return new global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter { Filter = global::QuaneniaSoftware.UI.Avalonia.Sides.Right, BaseThickness = new Avalonia.Thickness(0.0,0.0,0.0,0.0) };
            }
            public static object BuildBottomSideConverter(IServiceProvider sp)
            {
                    return new global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter { Filter = global::QuaneniaSoftware.UI.Avalonia.Sides.Bottom, BaseThickness = new Avalonia.Thickness(0.0,0.0,0.0,0.0) };
            }
            /// <summary>
            /// CornerRadiusFilterConverter keeps the radii of the flagged corners and zeroes the
            /// rest. With a radius of 4 on every corner, this yields 4,4,0,0 in top-left,
            /// top-right, bottom-right, bottom-left order.
            /// </summary>
            public static object BuildTopCornersConverter(IServiceProvider sp)
            {
                    return new global::Avalonia.Controls.Converters.CornerRadiusFilterConverter { Filter = global::Avalonia.Controls.Converters.Corners.TopLeft | global::Avalonia.Controls.Converters.Corners.TopRight };
            }
            /// <summary>
            /// This mirrors the top variant, so a radius of 4 on every corner gives 0,0,4,4.
            /// </summary>
            public static object BuildBottomCornersConverter(IServiceProvider sp)
            {
                    return new global::Avalonia.Controls.Converters.CornerRadiusFilterConverter { Filter = global::Avalonia.Controls.Converters.Corners.BottomLeft | global::Avalonia.Controls.Converters.Corners.BottomRight };
            }
        }
    }
}
