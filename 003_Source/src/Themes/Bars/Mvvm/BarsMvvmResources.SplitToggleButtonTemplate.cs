/*
 * Builds a data template for split toggle button view models whose visual content is created later
 * by a separate builder rather than here.
 */
using System;
using global::Avalonia.Controls;
using global::Avalonia.Markup.Xaml.Templates;
using global::Avalonia.Markup.Xaml.XamlIl.Runtime;

namespace QuaneniaSoftware.UI.Avalonia.Themes.Bars.Mvvm {
    public partial class BarsMvvmResources : global::Avalonia.Styling.Styles
    {
        private partial class XamlClosure_1
        {
            public static unsafe object Build_92(IServiceProvider provider)
            {
                var context = CreateContext(provider);
                var instance = new global::Avalonia.Markup.Xaml.Templates.DataTemplate();
                // The template stays the current parent while the deferred content captures the
                // context, and must be popped before returning.
                context.PushParent(instance);
                instance.DataType = typeof(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.Mvvm.BarSplitToggleButtonViewModel);
                // Build_93 runs only when the template is applied, not during this call.
                instance.Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<IServiceProvider, object>)&Build_93, context);
                context.PopParent();
                return instance;
            }
        }
    }
}
