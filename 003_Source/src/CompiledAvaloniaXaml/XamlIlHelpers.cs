/*
 * Builds the property descriptions that compiled bindings use to read, and in one case write,
 * properties of the bar view models. Each CreateInfo method passes a name, a typed getter and,
 * optionally, a setter to the shared Info helper. Info wraps them in a ClrPropertyInfo that works
 * on untyped objects. Only CreateInfo91, for IsChecked, passes a setter, so it is the only
 * description here that a binding can write back through.
 */
using System;
using System.Collections;
using Avalonia.Data.Core;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Mvvm;

namespace CompiledAvaloniaXaml;

/// <summary>The property infos of the view-model properties that this assembly's compiled bindings read.</summary>
internal static class XamlIlHelpers
{
	/// <summary>
	/// Adapts typed delegates to the object-based signatures that ClrPropertyInfo expects: the
	/// getter casts the target to TOwner before calling get, and the setter casts both the target
	/// and the value. A cast throws InvalidCastException if a binding hands in an object of another
	/// type. Leaving set null gives a read-only description. typeof(TValue) is the declared
	/// property type, so CreateInfo3 reports IEnumerable, not the concrete type of the collection
	/// it returns.
	/// </summary>
	private static IPropertyInfo Info<TOwner, TValue>(string name, Func<TOwner, TValue> get, Action<TOwner, TValue>? set = null)
		=> new ClrPropertyInfo(name, o => get((TOwner)o), set is null ? null : (o, v) => set((TOwner)o, (TValue)v!), typeof(TValue));

	/// <summary><see cref="RibbonQuickAccessToolBarViewModel.CommonItems"/>.</summary>
	public static IPropertyInfo CreateInfo1() => Info<RibbonQuickAccessToolBarViewModel, IList>(nameof(RibbonQuickAccessToolBarViewModel.CommonItems), vm => vm.CommonItems);

	/// <summary><see cref="RibbonQuickAccessToolBarViewModel.IsCustomizeButtonVisible"/>.</summary>
	public static IPropertyInfo CreateInfo2() => Info<RibbonQuickAccessToolBarViewModel, bool>(nameof(RibbonQuickAccessToolBarViewModel.IsCustomizeButtonVisible), vm => vm.IsCustomizeButtonVisible);

	/// <summary><see cref="RibbonQuickAccessToolBarViewModel.Items"/>.</summary>
	public static IPropertyInfo CreateInfo3() => Info<RibbonQuickAccessToolBarViewModel, IEnumerable>(nameof(RibbonQuickAccessToolBarViewModel.Items), vm => vm.Items);

	/// <summary><see cref="RibbonQuickAccessToolBarViewModel.Tag"/>.</summary>
	public static IPropertyInfo CreateInfo4() => Info<RibbonQuickAccessToolBarViewModel, object?>(nameof(RibbonQuickAccessToolBarViewModel.Tag), vm => vm.Tag);

	/// <summary><see cref="RibbonTabRowToolBarViewModel.IsVisible"/>.</summary>
	public static IPropertyInfo CreateInfo30() => Info<RibbonTabRowToolBarViewModel, bool>(nameof(RibbonTabRowToolBarViewModel.IsVisible), vm => vm.IsVisible);

	/// <summary><see cref="RibbonTabRowToolBarViewModel.Items"/>.</summary>
	public static IPropertyInfo CreateInfo31() => Info<RibbonTabRowToolBarViewModel, IEnumerable>(nameof(RibbonTabRowToolBarViewModel.Items), vm => vm.Items);

	/// <summary><see cref="RibbonTabRowToolBarViewModel.Tag"/>.</summary>
	public static IPropertyInfo CreateInfo32() => Info<RibbonTabRowToolBarViewModel, object?>(nameof(RibbonTabRowToolBarViewModel.Tag), vm => vm.Tag);

	/// <summary><see cref="RibbonTabViewModel.Label"/>.</summary>
	public static IPropertyInfo CreateInfo33() => Info<RibbonTabViewModel, string?>(nameof(RibbonTabViewModel.Label), vm => vm.Label);

	/// <summary><see cref="RibbonTabViewModel.Items"/>.</summary>
	public static IPropertyInfo CreateInfo34() => Info<RibbonTabViewModel, IEnumerable>(nameof(RibbonTabViewModel.Items), vm => vm.Items);

	/// <summary><see cref="BarSplitToggleButtonViewModel.Label"/>.</summary>
	public static IPropertyInfo CreateInfo90() => Info<BarSplitToggleButtonViewModel, string?>(nameof(BarSplitToggleButtonViewModel.Label), vm => vm.Label);

	/// <summary><see cref="BarSplitToggleButtonViewModel.IsChecked"/> (read and written).</summary>
	public static IPropertyInfo CreateInfo91() => Info<BarSplitToggleButtonViewModel, bool>(nameof(BarSplitToggleButtonViewModel.IsChecked), vm => vm.IsChecked, (vm, v) => vm.IsChecked = v);

	/// <summary><see cref="BarSplitToggleButtonViewModel.Items"/>.</summary>
	public static IPropertyInfo CreateInfo92() => Info<BarSplitToggleButtonViewModel, IEnumerable>(nameof(BarSplitToggleButtonViewModel.Items), vm => vm.Items);
}
