/*
 * Builds part of the bar view model resources. Build_31 returns a data template for
 * RibbonQuickAccessToolBarViewModel whose content comes from Build_32 on demand, while Build_36
 * and Build_93 create the controls shown for tab and split toggle button view models. Each builder
 * gets its own context on top of the caller's services. Control builders register the new control
 * as intermediate root and push it as parent. They bind each property by setting the context's
 * target property, providing the value, then clearing it.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Mvvm;

namespace QuaneniaSoftware.UI.Avalonia.Themes.Bars.Mvvm;

public partial class BarsMvvmResources
{
	private partial class XamlClosure_1
	{
		/// <summary>The data template of a <see cref="RibbonQuickAccessToolBarViewModel"/> (content: Build_32).</summary>
		public static unsafe object Build_31(IServiceProvider P_0)
		{
			// Pushing the template makes it the target object reported through the context while
			// its content factory is created.
			var cxt = CreateContext(P_0);
			var @this = new DataTemplate();
			cxt.PushParent(@this);
			@this.DataType = typeof(RibbonQuickAccessToolBarViewModel);
			// The content is not built here: the factory keeps the context and runs Build_32
			// whenever the template needs a control.
			@this.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)&Build_32, cxt);
			cxt.PopParent();
			return @this;
		}

		/// <summary>The content of the <see cref="RibbonTabViewModel"/> template: a tab item bound to its label and groups.</summary>
		public static object Build_36(IServiceProvider P_0)
		{
			var cxt = CreateContext(P_0);
			// With no parent pushed, the context reports this intermediate root as its target
			// object.
			cxt.IntermediateRoot = new RibbonTabItem();
			var instance = (RibbonTabItem)cxt.IntermediateRoot;
			((System.ComponentModel.ISupportInitialize)instance).BeginInit();
			// Everything between BeginInit and EndInit, the bindings included, happens while the
			// control is in its initializing state.
			cxt.PushParent(instance);
			// Label binding
			var exten0 = new CompiledBindingExtension(new CompiledBindingPathBuilder(1)
				.Property(CompiledAvaloniaXaml.XamlIlHelpers.CreateInfo33(), (o, _) => PropertyInfoAccessorFactory.CreateInpcPropertyAccessor(o, _)).Build());
			// The extension reads the target property through the context's IProvideValueTarget,
			// so it must be set before ProvideValue; clearing it afterwards keeps it from reaching
			// the next binding.
			cxt.ProvideTargetProperty = RibbonTabItem.LabelProperty;
			var val0 = exten0.ProvideValue(cxt);
			cxt.ProvideTargetProperty = null;
			((AvaloniaObject)instance).Bind((AvaloniaProperty)RibbonTabItem.LabelProperty, (IBinding)val0, null);
			// ItemsSource binding
			var exten1 = new CompiledBindingExtension(new CompiledBindingPathBuilder(1)
				.Property(CompiledAvaloniaXaml.XamlIlHelpers.CreateInfo34(), (o, _) => PropertyInfoAccessorFactory.CreateInpcPropertyAccessor(o, _)).Build());
			cxt.ProvideTargetProperty = ItemsControl.ItemsSourceProperty;
			var val1 = exten1.ProvideValue(cxt);
			cxt.ProvideTargetProperty = null;
			((AvaloniaObject)instance).Bind((AvaloniaProperty)ItemsControl.ItemsSourceProperty, (IBinding)val1, null);
			// Popping before EndInit leaves the parent stack balanced with the push above.
			cxt.PopParent();
			((System.ComponentModel.ISupportInitialize)instance).EndInit();
			return instance;
		}

		/// <summary>The content of the <see cref="BarSplitToggleButtonViewModel"/> template: a split toggle button bound to its label, check state and items.</summary>
		public static object Build_93(IServiceProvider P_0)
		{
			var cxt = CreateContext(P_0);
			cxt.IntermediateRoot = new BarSplitToggleButton();
			var instance = (BarSplitToggleButton)cxt.IntermediateRoot;
			((System.ComponentModel.ISupportInitialize)instance).BeginInit();
			cxt.PushParent(instance);
			// Label binding
			var exten0 = new CompiledBindingExtension(new CompiledBindingPathBuilder(1)
				.Property(CompiledAvaloniaXaml.XamlIlHelpers.CreateInfo90(), (o, _) => PropertyInfoAccessorFactory.CreateInpcPropertyAccessor(o, _)).Build());
			cxt.ProvideTargetProperty = BarSplitToggleButton.LabelProperty;
			var val0 = exten0.ProvideValue(cxt);
			cxt.ProvideTargetProperty = null;
			((AvaloniaObject)instance).Bind((AvaloniaProperty)BarSplitToggleButton.LabelProperty, (IBinding)val0, null);
			// IsChecked binding (two-way)
			var exten1 = new CompiledBindingExtension(new CompiledBindingPathBuilder(1)
				.Property(CompiledAvaloniaXaml.XamlIlHelpers.CreateInfo91(), (o, _) => PropertyInfoAccessorFactory.CreateInpcPropertyAccessor(o, _)).Build()) { Mode = BindingMode.TwoWay };
			// This binding is two-way, so toggling the button writes the checked state back to the
			// bound view model property.
			cxt.ProvideTargetProperty = BarSplitToggleButton.IsCheckedProperty;
			var val1 = exten1.ProvideValue(cxt);
			cxt.ProvideTargetProperty = null;
			((AvaloniaObject)instance).Bind((AvaloniaProperty)BarSplitToggleButton.IsCheckedProperty, (IBinding)val1, null);
			// ItemsSource binding
			var exten2 = new CompiledBindingExtension(new CompiledBindingPathBuilder(1)
				.Property(CompiledAvaloniaXaml.XamlIlHelpers.CreateInfo92(), (o, _) => PropertyInfoAccessorFactory.CreateInpcPropertyAccessor(o, _)).Build());
			// The items are bound through ItemsControl.ItemsSourceProperty, the same property the
			// tab item uses above.
			cxt.ProvideTargetProperty = ItemsControl.ItemsSourceProperty;
			var val2 = exten2.ProvideValue(cxt);
			cxt.ProvideTargetProperty = null;
			((AvaloniaObject)instance).Bind((AvaloniaProperty)ItemsControl.ItemsSourceProperty, (IBinding)val2, null);
			cxt.PopParent();
			((System.ComponentModel.ISupportInitialize)instance).EndInit();
			return instance;
		}
	}
}
