/*
 * Builds a ribbon quick-access toolbar and data templates for ribbon tab content, each from an
 * IServiceProvider wrapped by CreateContext. Build_32 and Build_34 follow one pattern: create the
 * control, begin initialization, push it as the current parent, and bind its properties to
 * data-context properties. They then pop the parent and end initialization. Build_33 and Build_35
 * create DataTemplate objects keyed by a view-model type. Their content is handed to Build_34 and
 * Build_36 through a deferred factory, so those controls are built when the template produces
 * content rather than when the template object is made. The shared context carries the parent
 * stack and the current target property through every step.
 */
using System.CodeDom.Compiler;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Rendering.Composition;
using Avalonia.Media.Immutable;
using Avalonia.Metadata;
using Avalonia.Styling;
using Avalonia.Platform;
using Avalonia.Controls.Templates;
using Avalonia.Media.Imaging;
using Avalonia.Data;
using QuaneniaSoftware.UI.Avalonia;
namespace QuaneniaSoftware.UI.Avalonia.Themes.Bars.Mvvm
{
    public partial class BarsMvvmResources: global::Avalonia.Styling.Styles
    {
        private partial class XamlClosure_1
        {
            /// <summary>
            /// Returns a RibbonQuickAccessToolBar with CommonItems, IsCustomizeButtonVisible,
            /// ItemsSource and Tag each bound to a property of the data context.
            /// </summary>
            public static object Build_32(IServiceProvider P_0)
            {
                CompiledAvaloniaXaml.XamlIlContext.Context<BarsMvvmResources> cxt = CreateContext(P_0);
                // The toolbar is stored as the context's intermediate root before any binding is
                // provided, so anything resolved through cxt below can reach the object being
                // built.
                cxt.IntermediateRoot = new global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonQuickAccessToolBar();
                var instance = cxt.IntermediateRoot;
                ((global::System.ComponentModel.ISupportInitialize)instance).BeginInit();
                // Pushing the toolbar makes it the nearest parent for markup extensions evaluated
                // below; it must be matched by the PopParent near the end or later lookups would
                // see a stale parent.
                var ptop1 = (global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonQuickAccessToolBar)instance;
                cxt.PushParent(ptop1);
                // ptop0 and ptop1 refer to the same toolbar instance, cast to its concrete type
                // for the binding steps.
                var ptop0 = (global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonQuickAccessToolBar)instance;
                // CommonItems binding
                global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonQuickAccessToolBar other25 = ptop0;
                // Each binding block has the same shape: pick the target property, build a
                // one-step compiled path, provide the value with the target property set, clear
                // it, then bind.
                global::Avalonia.StyledProperty<global::System.Collections.IList> setter39 = global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonQuickAccessToolBar.CommonItemsProperty;
                // The source property is read through an INotifyPropertyChanged accessor, so the
                // target follows the data context whenever it raises PropertyChanged for that
                // property.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension exten65 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                      .Property(CompiledAvaloniaXaml.XamlIlHelpers.CreateInfo1(), (o, _) => global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor(o, _)).Build());
                CompiledAvaloniaXaml.XamlIlContext.Context<BarsMvvmResources> cxt0 = cxt;
                // ProvideValue reads the target property from the context, so it is set just
                // before the call and describes which property the binding is for.
                cxt.ProvideTargetProperty = global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonQuickAccessToolBar.CommonItemsProperty;
                object val66 = exten65.ProvideValue(cxt0);
                // Clearing the target property right after ProvideValue keeps the next extension
                // from seeing this block's property as its own target.
                cxt.ProvideTargetProperty = null;
                ((global::Avalonia.AvaloniaObject)other25).Bind((global::Avalonia.AvaloniaProperty)setter39, (global::Avalonia.Data.IBinding)val66, null);

                // IsCustomizeButtonVisible binding
                global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonQuickAccessToolBar other26 = ptop0;
                // Same steps as the CommonItems block, targeting the Boolean
                // IsCustomizeButtonVisible property.
                global::Avalonia.StyledProperty<System.Boolean> setter40 = global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonQuickAccessToolBar.IsCustomizeButtonVisibleProperty;
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension exten67 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                      .Property(CompiledAvaloniaXaml.XamlIlHelpers.CreateInfo2(), (o, _) => global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor(o, _)).Build());
                CompiledAvaloniaXaml.XamlIlContext.Context<BarsMvvmResources> cxt1 = cxt;
                cxt.ProvideTargetProperty = global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonQuickAccessToolBar.IsCustomizeButtonVisibleProperty;
                object val68 = exten67.ProvideValue(cxt1);
                cxt.ProvideTargetProperty = null;
                ((global::Avalonia.AvaloniaObject)other26).Bind((global::Avalonia.AvaloniaProperty)setter40, (global::Avalonia.Data.IBinding)val68, null);

                // ItemsSource binding
                global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonQuickAccessToolBar other27 = ptop0;
                // ItemsSource is the ItemsControl property, so the toolbar's item list comes from
                // the data context rather than being filled directly.
                global::Avalonia.StyledProperty<global::System.Collections.IEnumerable> setter41 = global::Avalonia.Controls.ItemsControl.ItemsSourceProperty;
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension exten69 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                      .Property(CompiledAvaloniaXaml.XamlIlHelpers.CreateInfo3(), (o, _) => global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor(o, _)).Build());
                CompiledAvaloniaXaml.XamlIlContext.Context<BarsMvvmResources> cxt2 = cxt;
                cxt.ProvideTargetProperty = global::Avalonia.Controls.ItemsControl.ItemsSourceProperty;
                object val70 = exten69.ProvideValue(cxt2);
                cxt.ProvideTargetProperty = null;
                ((global::Avalonia.AvaloniaObject)other27).Bind((global::Avalonia.AvaloniaProperty)setter41, (global::Avalonia.Data.IBinding)val70, null);

                // Tag binding
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension exten71 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                      .Property(CompiledAvaloniaXaml.XamlIlHelpers.CreateInfo4(), (o, _) => global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor(o, _)).Build());
                CompiledAvaloniaXaml.XamlIlContext.Context<BarsMvvmResources> cxt3 = cxt;
                // TagProperty is cast to StyledProperty of object so its type matches what
                // ProvideTargetProperty is given in the other blocks.
                cxt.ProvideTargetProperty = (global::Avalonia.StyledProperty<System.Object>)global::Avalonia.Controls.Control.TagProperty;
                object val72 = exten71.ProvideValue(cxt3);
                cxt.ProvideTargetProperty = null;
                // Unlike the blocks above, the Tag value is passed to a shared setter helper
                // together with ptop1 instead of an explicit Bind call; the target property has
                // already been cleared by then.
                CompiledAvaloniaXaml.XamlDynamicSetters.Instance_TargetProperty_StyledProperty<System.Object>(ptop1, val72);
                // Popping the parent before EndInit restores the parent stack to its state on
                // entry, matching the PushParent above.
                cxt.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)instance).EndInit();
                // The instance is returned only after EndInit, so callers receive a toolbar whose
                // initialization phase is closed.
                return instance;
            }
            /// <summary>
            /// Returns a DataTemplate for RibbonTabRowToolBarViewModel whose content comes from
            /// Build_34; unsafe is needed for the function pointer to that method.
            /// </summary>
            public static unsafe object Build_33(IServiceProvider P_0)
            {
                var cxt = CreateContext(P_0);
                var @this = new global::Avalonia.Markup.Xaml.Templates.DataTemplate();
                var ptop0 = @this;
                cxt.PushParent(ptop0);
                // DataType restricts the template to data objects of this view-model type when
                // templates are matched against content.
                ptop0.DataType = typeof(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.Mvvm.RibbonTabRowToolBarViewModel);

                {
                    // QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonTabRowToolBar
                    ptop0.Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<IServiceProvider, object>)&Build_34, cxt);
                }
                // The template object is complete once its content factory is set, so the parent
                // pushed above is popped here.
                cxt.PopParent();
                return @this;
            }
            /// <summary>
            /// Returns a RibbonTabRowToolBar with IsVisible, ItemsSource and Tag bound to
            /// data-context properties, using the same push, provide, clear and bind order as
            /// Build_32.
            /// </summary>
            public static object Build_34(IServiceProvider P_0)
            {
                CompiledAvaloniaXaml.XamlIlContext.Context<BarsMvvmResources> cxt = CreateContext(P_0);
                cxt.IntermediateRoot = new global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonTabRowToolBar();
                var instance = cxt.IntermediateRoot;
                ((global::System.ComponentModel.ISupportInitialize)instance).BeginInit();
                var ptop1 = (global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonTabRowToolBar)instance;
                cxt.PushParent(ptop1);
                var ptop0 = (global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonTabRowToolBar)instance;
                // IsVisible binding
                global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonTabRowToolBar other44 = ptop0;
                // Binding IsVisible lets the data context show or hide the whole row toolbar.
                global::Avalonia.StyledProperty<System.Boolean> setter71 = global::Avalonia.Visual.IsVisibleProperty;
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension exten73 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                      .Property(CompiledAvaloniaXaml.XamlIlHelpers.CreateInfo30(), (o, _) => global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor(o, _)).Build());
                CompiledAvaloniaXaml.XamlIlContext.Context<BarsMvvmResources> cxt4 = cxt;
                // As in Build_32, the target is set only around ProvideValue and cleared right
                // after.
                cxt.ProvideTargetProperty = global::Avalonia.Visual.IsVisibleProperty;
                object val74 = exten73.ProvideValue(cxt4);
                cxt.ProvideTargetProperty = null;
                ((global::Avalonia.AvaloniaObject)other44).Bind((global::Avalonia.AvaloniaProperty)setter71, (global::Avalonia.Data.IBinding)val74, null);

                // ItemsSource binding
                global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonTabRowToolBar other45 = ptop0;
                // The row toolbar's items are taken from a data-context collection through
                // ItemsSource.
                global::Avalonia.StyledProperty<global::System.Collections.IEnumerable> setter72 = global::Avalonia.Controls.ItemsControl.ItemsSourceProperty;
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension exten75 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                      .Property(CompiledAvaloniaXaml.XamlIlHelpers.CreateInfo31(), (o, _) => global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor(o, _)).Build());
                CompiledAvaloniaXaml.XamlIlContext.Context<BarsMvvmResources> cxt5 = cxt;
                cxt.ProvideTargetProperty = global::Avalonia.Controls.ItemsControl.ItemsSourceProperty;
                object val76 = exten75.ProvideValue(cxt5);
                cxt.ProvideTargetProperty = null;
                ((global::Avalonia.AvaloniaObject)other45).Bind((global::Avalonia.AvaloniaProperty)setter72, (global::Avalonia.Data.IBinding)val76, null);

                // Tag binding
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension exten77 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                      .Property(CompiledAvaloniaXaml.XamlIlHelpers.CreateInfo32(), (o, _) => global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor(o, _)).Build());
                CompiledAvaloniaXaml.XamlIlContext.Context<BarsMvvmResources> cxt6 = cxt;
                // Tag takes the same cast and setter-helper route as in Build_32.
                cxt.ProvideTargetProperty = (global::Avalonia.StyledProperty<System.Object>)global::Avalonia.Controls.Control.TagProperty;
                object val78 = exten77.ProvideValue(cxt6);
                cxt.ProvideTargetProperty = null;
                CompiledAvaloniaXaml.XamlDynamicSetters.Instance_TargetProperty_StyledProperty<System.Object>(ptop1, val78);
                // Restores the parent stack before EndInit and the return.
                cxt.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)instance).EndInit();
                return instance;
            }
            /// <summary>
            /// Returns a DataTemplate for RibbonTabViewModel; its content is produced by Build_36
            /// through the same deferred factory as in Build_33.
            /// </summary>
            public static unsafe object Build_35(IServiceProvider P_0)
            {
                var cxt = CreateContext(P_0);
                var @this = new global::Avalonia.Markup.Xaml.Templates.DataTemplate();
                var ptop0 = @this;
                cxt.PushParent(ptop0);
                // Templates for RibbonTabViewModel and RibbonTabRowToolBarViewModel are told apart
                // by this DataType.
                ptop0.DataType = typeof(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.Mvvm.RibbonTabViewModel);

                {
                    // Passing Build_36 as a function pointer with cxt means its control is built
                    // each time the template produces content, not now.
                    ptop0.Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<IServiceProvider, object>)&Build_36, cxt);
                }
                cxt.PopParent();
                // The returned template holds no built control yet, only the deferred factory set
                // above.
                return @this;
            }
        }
    }
}
