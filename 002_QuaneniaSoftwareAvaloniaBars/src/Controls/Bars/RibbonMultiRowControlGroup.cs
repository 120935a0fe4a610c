using System.Collections.Generic;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a group of <see cref="RibbonControlGroup"/> items in a <see cref="RibbonGroup"/>, arranged in two or three rows.
/// </summary>
public class RibbonMultiRowControlGroup : ItemsControl
{
	/// <summary>Identifies the <see cref="LayoutMode"/> property.</summary>
	public static readonly StyledProperty<RibbonLayoutMode> LayoutModeProperty = Ribbon.LayoutModeProperty.AddOwner<RibbonMultiRowControlGroup>();

	/// <summary>Identifies the <see cref="PanelLayoutMode"/> property.</summary>
	public static readonly StyledProperty<RibbonGroupPanelLayoutMode> PanelLayoutModeProperty =
		AvaloniaProperty.Register<RibbonMultiRowControlGroup, RibbonGroupPanelLayoutMode>(nameof(PanelLayoutMode), RibbonGroupPanelLayoutMode.TwoRow);

	/// <summary>Identifies the <see cref="SeparatorBrush"/> property.</summary>
	public static readonly StyledProperty<IBrush?> SeparatorBrushProperty =
		AvaloniaProperty.Register<RibbonMultiRowControlGroup, IBrush?>(nameof(SeparatorBrush));

	/// <summary>Identifies the <see cref="ThreeRowItemSortOrder"/> property.</summary>
	public static readonly StyledProperty<IList<int>?> ThreeRowItemSortOrderProperty =
		AvaloniaProperty.Register<RibbonMultiRowControlGroup, IList<int>?>(nameof(ThreeRowItemSortOrder));

	static RibbonMultiRowControlGroup()
	{
		ItemsPanelProperty.OverrideDefaultValue<RibbonMultiRowControlGroup>(new FuncTemplate<Panel?>(() => new RibbonMultiRowControlGroupPanel()));
		AffectsMeasure<RibbonMultiRowControlGroup>(PanelLayoutModeProperty, ThreeRowItemSortOrderProperty);
		AffectsRender<RibbonMultiRowControlGroup>(SeparatorBrushProperty);
	}

	/// <summary>Gets or sets the layout mode of the ribbon (inherited).</summary>
	public RibbonLayoutMode LayoutMode { get => GetValue(LayoutModeProperty); set => SetValue(LayoutModeProperty, value); }

	/// <summary>Gets or sets whether the control groups are stacked or arranged in two or three rows.</summary>
	public RibbonGroupPanelLayoutMode PanelLayoutMode { get => GetValue(PanelLayoutModeProperty); set => SetValue(PanelLayoutModeProperty, value); }

	/// <summary>Gets or sets the brush of the separators between control groups.</summary>
	public IBrush? SeparatorBrush { get => GetValue(SeparatorBrushProperty); set => SetValue(SeparatorBrushProperty, value); }

	/// <summary>Gets or sets the order (item indices) in which the items are placed in the three-row layout.</summary>
	public IList<int>? ThreeRowItemSortOrder { get => GetValue(ThreeRowItemSortOrderProperty); set => SetValue(ThreeRowItemSortOrderProperty, value); }

	/// <summary>
	/// Returns whether any item supports the variant size.
	/// </summary>
	internal bool IsVariantSizeSupported(IVariantSizeItemContainer? container, VariantSize variantSize)
	{
		if (this.Items.Count == 0)
			return true;
		for (var i = this.Items.Count - 1; i >= 0; i--)
		{
			var element = this.ContainerFromIndex(i) ?? this.Items[i] as Control;
			if (element switch
			{
				RibbonControlGroup controlGroup => controlGroup.IsVariantSizeSupported(container, variantSize),
				IVariantSizeItem item => item.IsVariantSizeSupported(container, variantSize),
				_ => true,
			})
				return true;
		}
		return false;
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonMultiRowControlGroupAutomationPeer(this);
}
