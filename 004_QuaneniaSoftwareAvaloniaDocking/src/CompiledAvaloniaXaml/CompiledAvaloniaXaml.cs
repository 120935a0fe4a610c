// Compiled avalonia XAML preloader file.

#pragma warning disable CS1584,CS1573,CS0105,CS0104,CS0134,CS8597
#pragma warning disable 8981

namespace CompiledAvaloniaXaml
{
    using global::System;

    public partial class ConverterBuilders
    {
        partial class StyleClosure
        {
            /// <summary>
            /// Builds the control theme for SplitterBase and returns it. The theme sets default
            /// Background and HighlightBrush, removes the splitter from tab navigation, and
            /// supplies a template that BuildSplitterTemplate creates on demand. It also adds one
            /// nested style that repaints the template's rectangle with HighlightBrush while
            /// IsHighlighted is true.
            /// </summary>
            public static unsafe object BuildSplitterTheme(global::System.IServiceProvider prov)
            {
                XamlIlContext.Context<global::Avalonia.Styling.Styles> context = CreateContext(prov);
                global::Avalonia.Styling.ControlTheme controlTheme = new global::Avalonia.Styling.ControlTheme();
                // The theme stays on the context's parent stack while its nested style and setter
                // are built. It is popped last, just before returning, so the stack ends balanced.
                context.PushParent(controlTheme);
                controlTheme.TargetType = typeof(global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.SplitterBase);
                // The template's rectangle binds its Fill to Background, so this brush is what the
                // splitter shows when the highlight style does not apply.
                controlTheme.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty,
                    Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(16777215u)
                });
                // This is only a default value. The nested style below reads it from the splitter
                // through a binding, so a local HighlightBrush set on a splitter instance takes
                // its place.
                controlTheme.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.SplitterBase.HighlightBrushProperty,
                    Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(2155905152u)
                });
                controlTheme.Add(new global::Avalonia.Styling.Setter
                {
                    // With IsTabStop false, keyboard Tab navigation passes over every splitter
                    // that uses this theme.
                    Property = global::Avalonia.Input.InputElement.IsTabStopProperty,
                    Value = false
                });
                controlTheme.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty,
                    Value = new global::Avalonia.Markup.Xaml.Templates.ControlTemplate
                    {
                        // BuildSplitterTemplate does not run here. Its address is passed as a
                        // function pointer, which is why this method is unsafe. The factory calls
                        // it each time the template is applied, so every splitter gets its own
                        // rectangle.
                        TargetType = typeof(global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.SplitterBase),
                        Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((global::System.IntPtr)(delegate*<global::System.IServiceProvider, object>)(&BuildSplitterTemplate), context)
                    }
                });
                global::Avalonia.Styling.Style style = new global::Avalonia.Styling.Style();
                context.PushParent(style);
                // The selector nests from the inside out: the themed control itself, then only
                // when its IsHighlighted equals true, then into its template, then Rectangle
                // children named "rectangle". The name must match the one BuildSplitterTemplate
                // registers, or the style matches nothing.
                style.Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.PropertyEquals(global::Avalonia.Styling.Selectors.Nesting(null), global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.SplitterBase.IsHighlightedProperty, true)), typeof(global::Avalonia.Controls.Shapes.Rectangle)), "rectangle");
                global::Avalonia.Styling.Setter setter = new global::Avalonia.Styling.Setter();
                // The setter is pushed so the binding's ProvideValue below sees it as its
                // enclosing object.
                context.PushParent(setter);
                setter.Property = global::Avalonia.Controls.Shapes.Shape.FillProperty;
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension compiledBindingExtension = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension();
                // The path first steps to the rectangle's templated parent, the splitter, and then
                // reads that splitter's HighlightBrush. The brush therefore follows any later
                // change to the property.
                compiledBindingExtension.Path = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1).TemplatedParent().Property(global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.SplitterBase.HighlightBrushProperty, new global::System.Func<global::System.WeakReference<object>, global::Avalonia.Data.Core.IPropertyInfo, global::Avalonia.Data.Core.Plugins.IPropertyAccessor>(global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)).Build();
                // The target is set only for the ProvideValue call so the extension knows it is
                // producing a setter value. It is cleared right afterwards so later values never
                // see a stale target.
                context.ProvideTargetProperty = XamlIlHelpers.GetSetterValueInfo();
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension compiledBindingExtension2 = compiledBindingExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                setter.Value = compiledBindingExtension2;
                // The pops run in reverse order of the pushes: setter, then style, then theme.
                context.PopParent();
                style.Add(setter);
                context.PopParent();
                controlTheme.Add(style);
                context.PopParent();
                return controlTheme;
            }

            /// <summary>
            /// Creates the splitter's visual tree, a single Rectangle. Its Fill is template-bound
            /// to the splitter's Background, and the theme's highlight style targets it by name.
            /// </summary>
            public static object BuildSplitterTemplate(global::System.IServiceProvider prov)
            {
                XamlIlContext.Context<global::Avalonia.Styling.Styles> context = CreateContext(prov);
                // The rectangle is stored as the context's intermediate root before it is
                // configured, and that same object is returned.
                context.IntermediateRoot = new global::Avalonia.Controls.Shapes.Rectangle();
                object intermediateRoot = context.IntermediateRoot;
                global::Avalonia.Controls.Shapes.Rectangle rectangle = (global::Avalonia.Controls.Shapes.Rectangle)intermediateRoot;
                ((global::System.ComponentModel.ISupportInitialize)rectangle).BeginInit();
                rectangle.Name = "rectangle";
                // Registering the name in the template's name scope makes the rectangle reachable
                // by name lookups. The theme's style selector also looks for this name.
                context.AvaloniaNameScope.Register("rectangle", rectangle);
                global::Avalonia.AvaloniaObjectExtensions.Bind(rectangle, global::Avalonia.Controls.Shapes.Shape.FillProperty, new global::Avalonia.Data.TemplateBinding(global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty).ProvideValue(), null);
                ((global::System.ComponentModel.ISupportInitialize)rectangle).EndInit();
                return intermediateRoot;
            }

            /// <summary>
            /// Builds the theme for StandardMdiItemsControl. It lays items out in a
            /// StandardMdiPanel inside a ScrollViewer whose scroll bars are both disabled. No
            /// nested style is added, so nothing is pushed on the context, which is only handed to
            /// the two deferred template factories.
            /// </summary>
            public static unsafe object BuildMdiItemsControlTheme(global::System.IServiceProvider prov)
            {
                XamlIlContext.Context<global::Avalonia.Styling.Styles> context = CreateContext(prov);
                global::Avalonia.Styling.ControlTheme controlTheme = new global::Avalonia.Styling.ControlTheme
                {
                    TargetType = typeof(global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.StandardMdiItemsControl)
                };
                controlTheme.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Controls.ItemsControl.ItemsPanelProperty,
                    Value = new global::Avalonia.Markup.Xaml.Templates.ItemsPanelTemplate
                    {
                        // BuildMdiItemsPanelTemplate runs once per application of the panel
                        // template, so each items control gets a fresh StandardMdiPanel.
                        Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((global::System.IntPtr)(delegate*<global::System.IServiceProvider, object>)(&BuildMdiItemsPanelTemplate), context)
                    }
                });
                controlTheme.Add(new global::Avalonia.Styling.Setter
                {
                    // These two ScrollViewer properties are set on the items control itself. The
                    // template's ScrollViewer copies them through template bindings, so both
                    // scrolling directions stay disabled unless a control overrides them.
                    Property = global::Avalonia.Controls.ScrollViewer.HorizontalScrollBarVisibilityProperty,
                    Value = global::Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled
                });
                controlTheme.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Controls.ScrollViewer.VerticalScrollBarVisibilityProperty,
                    Value = global::Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled
                });
                controlTheme.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty,
                    Value = new global::Avalonia.Markup.Xaml.Templates.ControlTemplate
                    {
                        TargetType = typeof(global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.StandardMdiItemsControl),
                        Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((global::System.IntPtr)(delegate*<global::System.IServiceProvider, object>)(&BuildMdiItemsControlTemplate), context)
                    }
                });
                return controlTheme;
            }

            /// <summary>
            /// Returns a new StandardMdiPanel with no properties set. BeginInit and EndInit are
            /// still paired around it.
            /// </summary>
            public static object BuildMdiItemsPanelTemplate(global::System.IServiceProvider prov)
            {
                XamlIlContext.Context<global::Avalonia.Styling.Styles> context = CreateContext(prov);
                context.IntermediateRoot = new global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.StandardMdiPanel();
                object intermediateRoot = context.IntermediateRoot;
                ((global::System.ComponentModel.ISupportInitialize)intermediateRoot).BeginInit();
                ((global::System.ComponentModel.ISupportInitialize)intermediateRoot).EndInit();
                return intermediateRoot;
            }

            /// <summary>
            /// Builds the items control's visual tree: a ScrollViewer holding an ItemsPresenter.
            /// Three template bindings carry the two scroll bar visibilities and the ItemsPanel
            /// from the items control down into this tree.
            /// </summary>
            public static object BuildMdiItemsControlTemplate(global::System.IServiceProvider prov)
            {
                XamlIlContext.Context<global::Avalonia.Styling.Styles> context = CreateContext(prov);
                context.IntermediateRoot = new global::Avalonia.Controls.ScrollViewer();
                object intermediateRoot = context.IntermediateRoot;
                global::Avalonia.Controls.ScrollViewer scrollViewer = (global::Avalonia.Controls.ScrollViewer)intermediateRoot;
                ((global::System.ComponentModel.ISupportInitialize)scrollViewer).BeginInit();
                // Each TemplateBinding reads the named property from the templated items control,
                // here the Disabled values set by the theme.
                global::Avalonia.AvaloniaObjectExtensions.Bind(scrollViewer, global::Avalonia.Controls.ScrollViewer.HorizontalScrollBarVisibilityProperty, new global::Avalonia.Data.TemplateBinding(global::Avalonia.Controls.ScrollViewer.HorizontalScrollBarVisibilityProperty).ProvideValue(), null);
                global::Avalonia.AvaloniaObjectExtensions.Bind(scrollViewer, global::Avalonia.Controls.ScrollViewer.VerticalScrollBarVisibilityProperty, new global::Avalonia.Data.TemplateBinding(global::Avalonia.Controls.ScrollViewer.VerticalScrollBarVisibilityProperty).ProvideValue(), null);
                global::Avalonia.Controls.Presenters.ItemsPresenter itemsPresenter = new global::Avalonia.Controls.Presenters.ItemsPresenter();
                ((global::System.ComponentModel.ISupportInitialize)itemsPresenter).BeginInit();
                // The presenter becomes the ScrollViewer's content while both objects are still
                // inside BeginInit. The child's EndInit is then called before the parent's.
                scrollViewer.Content = itemsPresenter;
                // The presenter's ItemsPanel follows the items control's ItemsPanel, so the
                // StandardMdiPanel template from the theme is what lays out the items.
                global::Avalonia.AvaloniaObjectExtensions.Bind(itemsPresenter, global::Avalonia.Controls.Presenters.ItemsPresenter.ItemsPanelProperty, new global::Avalonia.Data.TemplateBinding(global::Avalonia.Controls.ItemsControl.ItemsPanelProperty).ProvideValue(), null);
                ((global::System.ComponentModel.ISupportInitialize)itemsPresenter).EndInit();
                ((global::System.ComponentModel.ISupportInitialize)scrollViewer).EndInit();
                return intermediateRoot;
            }
        }
    }
}
