/*
 * Four static factory methods each take a service provider, build a new ThicknessConverter and
 * return it typed as object, so callers must cast the result. Every converter gets a zero base
 * thickness and a Filter made of Sides values. The methods form two complementary pairs: one names
 * a single edge, and its partner names the other three edges.
 */
using Avalonia.Controls;
using Avalonia.Styling;
using System;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Converters;

namespace CompiledAvaloniaXaml
{
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public partial class cf
    {
        private partial class XamlClosure_1
        {
            /// <summary>
            /// Since a new converter is built on each call, callers never share one instance, and
            /// changing one result's properties leaves the others as they were.
            /// </summary>
            public static object Build_47(global::System.IServiceProvider c)
            {
                XamlIlContext.Context<global::Avalonia.Styling.Styles> context = CreateContext(c);
                {
                    global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter __object = new global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter
                    {
                        Filter = global::QuaneniaSoftware.UI.Avalonia.Sides.Top,
                        BaseThickness = new global::Avalonia.Thickness(0, 0, 0, 0),
                    }
                    ;
                    return __object;
                }
            }
            public static object Build_48(global::System.IServiceProvider c)
            {
                XamlIlContext.Context<global::Avalonia.Styling.Styles> context = CreateContext(c);
                {
                    global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter __object = new global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter
                    {
                        // Sides values are joined with bitwise OR, so Sides works as a flags enum;
                        // this set is every edge except Top, the exact complement of Build_47's
                        // filter.
                        Filter = global::QuaneniaSoftware.UI.Avalonia.Sides.Left | global::QuaneniaSoftware.UI.Avalonia.Sides.Right | global::QuaneniaSoftware.UI.Avalonia.Sides.Bottom,
                        BaseThickness = new global::Avalonia.Thickness(0, 0, 0, 0),
                    }
                    ;
                    return __object;
                }
            }
            public static object Build_49(global::System.IServiceProvider c)
            {
                XamlIlContext.Context<global::Avalonia.Styling.Styles> context = CreateContext(c);
                {
                    global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter __object = new global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter
                    {
                        // This is the single-edge half of the pair with Build_50, which names the
                        // three edges other than Bottom.
                        Filter = global::QuaneniaSoftware.UI.Avalonia.Sides.Bottom,
                        BaseThickness = new global::Avalonia.Thickness(0, 0, 0, 0),
                    }
                    ;
                    return __object;
                }
            }
            public static object Build_50(global::System.IServiceProvider c)
            {
                XamlIlContext.Context<global::Avalonia.Styling.Styles> context = CreateContext(c);
                {
                    global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter __object = new global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter
                    {
                        // Left, Top and Right together leave out only Bottom, which mirrors
                        // Build_49 in the same way Build_48 mirrors Build_47.
                        Filter = global::QuaneniaSoftware.UI.Avalonia.Sides.Left | global::QuaneniaSoftware.UI.Avalonia.Sides.Top | global::QuaneniaSoftware.UI.Avalonia.Sides.Right,
                        BaseThickness = new global::Avalonia.Thickness(0, 0, 0, 0),
                    }
                    ;
                    return __object;
                }
            }
        }
    }
}
