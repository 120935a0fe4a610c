/*
 * Builds two Avalonia objects from a service provider: a CornerRadiusFilterConverter limited to
 * the top corners, and an AdvancedTabPanel that is stored as the context's intermediate root and
 * then taken through ISupportInitialize's BeginInit and EndInit before being returned.
 */
namespace CompiledAvaloniaXaml
{
    public partial class ConverterBuilders
    {
        private partial class XamlClosure_1
        {
            public static object BuildCornerRadiusFilterConverter(System.IServiceProvider e)
            {
                XamlIlContext.Context<Avalonia.Styling.Styles> l = CreateContext(e);
                // TopRight and TopLeft are combined as flags, so only the top two corners pass the
                // filter.
                return new Avalonia.Controls.Converters.CornerRadiusFilterConverter {Filter = Avalonia.Controls.Converters.Corners.TopRight | Avalonia.Controls.Converters.Corners.TopLeft};
            }

            public static object BuildAdvancedTabPanel(System.IServiceProvider e)
            {
                XamlIlContext.Context<Avalonia.Styling.Styles> l = CreateContext(e);
                // The panel must be stored on the context first, because both local functions read
                // it back from IntermediateRoot instead of taking it as a parameter.
                l.IntermediateRoot = new QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.AdvancedTabPanel();
                return StartInitialize(l);
                object StartInitialize(XamlIlContext.Context<Avalonia.Styling.Styles> context)
                {
                    object r = context.IntermediateRoot;
                    ((System.ComponentModel.ISupportInitialize)(r)).BeginInit();
                    return EndInitialize(context);
                    object EndInitialize(XamlIlContext.Context<Avalonia.Styling.Styles> innerContext)
                    {
                        object result = innerContext.IntermediateRoot;
                        ((System.ComponentModel.ISupportInitialize)(result)).EndInit();
                        return result;
                    }
                }
            }
        }
    }
}
