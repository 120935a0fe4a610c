/*
 * Adapts any Layoutable to IVariantSizeItem so it can join variant sizing with one fixed state:
 * only Small is supported, with one step at index 0 and a null key. The stored size is kept, but
 * step-index writes are ignored.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Layout;

internal class ControlWrapperVariantSizeItem : IVariantSizeItem {
	public ControlWrapperVariantSizeItem(Layoutable wrappedElement) {
		this.WrappedElement = wrappedElement ?? throw new ArgumentNullException(nameof(wrappedElement));
	}

	string IVariantSizeItem.Key => null!;

	VariantSize IVariantSizeItem.VariantSize {
		get => this.variantSize;
		set => this.variantSize = value;
	}
	VariantSize variantSize = VariantSize.Small;

	int IVariantSizeItem.VariantStepIndex {
		get => 0;
		set { }
	}

	int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) => 1;

	bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize) => variantSize == VariantSize.Small;

	global::Avalonia.Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, global::Avalonia.Size availableSize) {
		if (container == null)
			throw new ArgumentNullException(nameof(container));

		// The first dimension is unbounded so the element reports its natural extent; only the
		// container's ascent of availableSize limits it.
		this.WrappedElement.Measure(container.CreateSize(double.PositiveInfinity, container.GetSizeAscent(availableSize)));
		return this.WrappedElement.DesiredSize;
	}

	/// <summary>
	/// Null, Separator, RibbonControlGroup and RibbonMultiRowControlGroup return false; every other
	/// Layoutable can be wrapped.
	/// </summary>
	public static bool IsSupported(Layoutable element) {
		if (element == null || element is Separator || element is RibbonControlGroup)
			return false;

		return element is not RibbonMultiRowControlGroup;
	}

	public Layoutable WrappedElement { get; private set; }
}
