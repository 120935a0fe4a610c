using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
///   A panel used internally for the items of a standalone tool bar.
/// </summary>
public class StandaloneToolBarPanel : OverflowingItemsControlPanel
{
	/// <summary>
	/// Uses Medium when the item supports it in this container, otherwise Small; other children and
	/// containers are left unchanged.
	/// </summary>
	protected override void ApplyVariantSize(Control childElement)
	{
		if (base.ItemsControl is IVariantSizeItemContainer variantSizeItemContainer)
		{
			if (childElement is IVariantSizeItem variantSizeItem)
			{
				if (variantSizeItem.IsVariantSizeSupported(variantSizeItemContainer, VariantSize.Medium))
				{
					variantSizeItem.VariantSize = VariantSize.Medium;
					return;
				}
				variantSizeItem.VariantSize = VariantSize.Small;
			}
		}
	}
}
