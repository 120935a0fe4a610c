/*
 * Builds three value converters from a service provider: two keep only the top or the bottom
 * corners of a corner radius, and one selects the left, top and right sides of a thickness over a
 * zero base. Each builder first creates a context from the provider and then returns a new
 * converter, so every call yields a separate object.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace CompiledAvaloniaXaml
{
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]

    public partial class ConverterBuilders
    {
        class ConverterFactory
        {
            public static object BuildTopCornerRadiusConverter(global::System.IServiceProvider prov)
            {var context = CreateContext(prov);return new global::Avalonia.Controls.Converters.CornerRadiusFilterConverter
{
                // The corner flags combine with bitwise OR, so a radius of 4 on every corner
                // becomes 4,4,0,0 and the bottom corners come out square.
                Filter = global::Avalonia.Controls.Converters.Corners.TopLeft | global::Avalonia.Controls.Converters.Corners.TopRight,
};
            }
            public static object BuildBottomCornerRadiusConverter(global::System.IServiceProvider prov)
            {var context = CreateContext(prov);return new global::Avalonia.Controls.Converters.CornerRadiusFilterConverter
{
                // With the bottom pair selected, a radius of 4 on every corner becomes 0,0,4,4.
                Filter = global::Avalonia.Controls.Converters.Corners.BottomLeft | global::Avalonia.Controls.Converters.Corners.BottomRight,
};
            }
            public static object BuildSidesThicknessConverter(global::System.IServiceProvider prov)
            {var context = CreateContext(prov);return new global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter
{
                // The base is zero on every side, and the filter leaves Bottom out of the selected
                // sides.
                BaseThickness = (new Thickness(0, 0, 0, 0)),
                Filter = global::QuaneniaSoftware.UI.Avalonia.Sides.Left | global::QuaneniaSoftware.UI.Avalonia.Sides.Top | global::QuaneniaSoftware.UI.Avalonia.Sides.Right,
};
            }
        }
    }
}
