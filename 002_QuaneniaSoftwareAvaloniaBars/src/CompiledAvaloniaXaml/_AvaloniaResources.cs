/*
 * Supplies two factory methods, each building a fresh value converter and returning it as object
 * given a service provider.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Markup.Xaml;

namespace CompiledAvaloniaXaml
{
    public partial class dr
    {
        private partial class XamlClosure_1
        {
            /// <summary>
            /// Constructs a new converter on each call, so separate callers never share one
            /// instance.
            /// </summary>
            public static object Build_62(global::System.IServiceProvider prov)
            {
                return new Avalonia.Controls.Converters.PlatformKeyGestureConverter();
            }
            /// <summary>
            /// Like Build_62, creates the math converter anew per call and returns it typed only as
            /// object.
            /// </summary>
            public static object Build_63(global::System.IServiceProvider prov)
            {
                return new QuaneniaSoftware.UI.Avalonia.Controls.Converters.MathConverter();
            }
        }

    }
}
