using System;

using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;
/// <summary>
/// Represents a <see cref="RibbonGroup"/> header/label and the group control items.
/// </summary>
[TemplatePart(Name = "PART_ExternalHeaderHostPanel", Type = typeof(Panel))]
public class RibbonControlGroup : ItemsControl, IOrientedElement, ISupportsStarSizing
{
	private Panel? m_externalHeaderHostPanel;

	// Registered Properties

	/// <summary>
	/// Identifies the <see cref="CanArrangeVertically"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> CanArrangeVerticallyProperty = AvaloniaProperty.Register<RibbonControlGroup, bool>("CanArrangeVertically", false, false, BindingMode.OneWay, null, null);
	/// <summary>
	/// Identifies the <see cref="HorizontalContentAlignment"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<HorizontalAlignment> HorizontalContentAlignmentProperty = AvaloniaProperty.Register<RibbonControlGroup, HorizontalAlignment>("HorizontalContentAlignment", HorizontalAlignment.Left, false, BindingMode.OneWay);
	/// <summary>
	/// Identifies the <see cref="ItemVariantBehavior"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<ItemVariantBehavior> ItemVariantBehaviorProperty = AvaloniaProperty.Register<RibbonControlGroup, ItemVariantBehavior>("ItemVariantBehavior", ItemVariantBehavior.All, false, BindingMode.OneWay);
	/// <summary>
	/// Identifies the <see cref="ItemVariantSize"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<VariantSize> ItemVariantSizeProperty = AvaloniaProperty.Register<RibbonControlGroup, VariantSize>("ItemVariantSize", VariantSize.Small, false, BindingMode.OneWay);
	/// <summary>
	/// Identifies the <see cref="LayoutMode"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<RibbonLayoutMode> LayoutModeProperty = Ribbon.LayoutModeProperty.AddOwner<RibbonControlGroup>(null);
	/// <summary>
	/// Identifies the <see cref="Orientation"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<global::Avalonia.Layout.Orientation> OrientationProperty = AvaloniaProperty.Register<RibbonControlGroup, global::Avalonia.Layout.Orientation>("Orientation", global::Avalonia.Layout.Orientation.Horizontal, false, BindingMode.OneWay);
	/// <summary>
	/// Identifies the <see cref="SeparatorMode"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<RibbonControlGroupSeparatorMode> SeparatorModeProperty = AvaloniaProperty.Register<RibbonControlGroup, RibbonControlGroupSeparatorMode>("SeparatorMode", RibbonControlGroupSeparatorMode.Default, false, BindingMode.OneWay);
	/// <summary>
	/// Identifies the <see cref="VariantSize"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<VariantSize> VariantSizeProperty = BarControlService.VariantSizeProperty.AddOwner<RibbonControlGroup>(null);

	private bool m_isChangingLayoutMode;

	static RibbonControlGroup()
	{
		// Class handlers run for every instance, and each one forwards to the instance method of
		// the control that changed.
		CanArrangeVerticallyProperty.Changed.AddClassHandler<RibbonControlGroup>((control, e) => control.OnCanArrangeVerticallyChanged(control, e));
		ItemVariantBehaviorProperty.Changed.AddClassHandler<RibbonControlGroup>((control, e) => control.OnItemVariantBehaviorChanged(control, e));
		ItemVariantSizeProperty.Changed.AddClassHandler<RibbonControlGroup>((control, e) => control.OnItemVariantSizeChanged(control, e));
		LayoutModeProperty.Changed.AddClassHandler<RibbonControlGroup>((control, e) => control.OnLayoutModeChanged(control, e));
		OrientationProperty.Changed.AddClassHandler<RibbonControlGroup>((control, e) => control.OnOrientationChanged(control, e));
		SeparatorModeProperty.Changed.AddClassHandler<RibbonControlGroup>((control, e) => control.OnSeparatorModeChanged(control, e));
		VariantSizeProperty.Changed.AddClassHandler<RibbonControlGroup>((control, e) => control.OnVariantSizeChanged(control, e));
	}

	/// <summary>
	/// True when at least one child container allows star sizing. With no children it is false.
	/// </summary>
	bool ISupportsStarSizing.IsStarSizingAllowed { get { var result = false; BarsHelper.ExecuteOnItemsControlChildren<Control>(this, e => result |= (e is ISupportsStarSizing supportsStarSizingElement && supportsStarSizingElement.IsStarSizingAllowed)); return result; } }

	private void AttachAllExternalHeaderPresenters()
	{
		if (m_externalHeaderHostPanel == null)
			return;
		BarsHelper.ExecuteOnItemsControlChildren<Control>(this, x => AttachExternalHeaderPresenter(x));
	}

	/// <summary>
	/// Attaches the specified <see cref="ExternalHeaderPresenter"/> within the <see cref="ExternalHeaderHostPanel"/>.
	/// </summary>
	private void AttachExternalHeaderPresenter(AvaloniaObject containerElement)
	{
		if (m_externalHeaderHostPanel == null)
			return;
		// External header presenters exist only in Classic layout with Medium items, so any other
		// combination leaves the panel without them.
		if (LayoutMode != RibbonLayoutMode.Classic)
			return;

		if (ItemVariantSize != VariantSize.Medium)
			return;

		var control = containerElement as Control;
		if (control == null)
			return;
		if (!ExternalHeaderPresenter.ShouldAttachPresenter(control))
			return;

		// If one already exists (meaning we already have a reference to it), exit
		if (ContainsPresenterForContentControl(containerElement))
			return;

		var externalHeaderPresenter = new ExternalHeaderPresenter();
		externalHeaderPresenter.CanIndentContent = true;
		// The control was checked for null above, and the host panel was checked at the top of the
		// method.
		externalHeaderPresenter.Attach(m_externalHeaderHostPanel!, control!);
	}

	private void DetachAllExternalHeaderPresenters()
	{
		if (m_externalHeaderHostPanel == null)
			return;

		// Walks backwards so the loop stays valid if Detach removes the presenter from the panel's
		// Children.
		for (var i = m_externalHeaderHostPanel.Children.Count - 1; i >= 0; i--)
			if (m_externalHeaderHostPanel.Children[i] is ExternalHeaderPresenter presenter)
				presenter.Detach();
	}

	private Panel? ExternalHeaderHostPanel
	{
		get => m_externalHeaderHostPanel;
		set
		{
			// Presenters are detached while the field still points at the old panel, because
			// DetachAllExternalHeaderPresenters reads the field. Only then is the new panel stored
			// and populated.
			if (m_externalHeaderHostPanel == value)
				return;

			if (m_externalHeaderHostPanel != null)
				DetachAllExternalHeaderPresenters();

			m_externalHeaderHostPanel = value;

			if (m_externalHeaderHostPanel != null)
				AttachAllExternalHeaderPresenters();
		}
	}

	internal void InvalidateAllExternalHeaderMeasure()
	{
		// Resetting the requested size to default makes each presenter size itself again.
		if (m_externalHeaderHostPanel != null)
			for (var i = m_externalHeaderHostPanel.Children.Count - 1; i >= 0; i--)
				if (m_externalHeaderHostPanel.Children[i] is ExternalHeaderPresenter presenter)
					presenter.SetRequestedSize(default);
	}

	internal void InvalidateItemsHostPanelLayout()
	{
		// Does nothing until the items panel is a RibbonControlGroupPanel.
		if (this.ItemsHostPanel is { } itemsHostPanel)
			VisualExtensions.InvalidateMeasureForVisualAncestorPath<RibbonGroupPanel>(itemsHostPanel, true);
	}

	internal bool IsChangingLayoutMode {
		get => m_isChangingLayoutMode;
		private set
		{
			if (m_isChangingLayoutMode == value)
				return;

			m_isChangingLayoutMode = value;
		}
	}

	/// <summary>
	/// Returns whether a <see cref="ExternalHeaderPresenter"/> has been attached for the specified item.
	/// </summary>
	private bool ContainsPresenterForContentControl(AvaloniaObject container)
	{
		var panel = m_externalHeaderHostPanel;
		if (panel == null)
			return false;

		// Presenters are matched to items by reference through SourceElement.
		return panel.Children.OfType<ExternalHeaderPresenter>().Any(p => p.SourceElement == container);
	}

	internal bool IsVariantSizeSupported(IVariantSizeItemContainer? container, VariantSize variantSize)
	{
		var result = false;

		if (this.LayoutMode != RibbonLayoutMode.Classic)
		{
			// Count zero items in group
			if (this.Items.Count == 0)
				result = true;
			else
				for (var i = this.Items.Count - 1; i >= 0; i--)
				{
					// An unrealised item has no container, so the item itself is used when it is a
					// Control. Anything that is not an IVariantSizeItem counts as supporting every
					// size.
					var element = this.ContainerFromIndex(i) ?? this.Items[i] as Control;
					result |= element is IVariantSizeItem item ? item.IsVariantSizeSupported(container, variantSize) : true;
					// The result is true once any one item supports the size, so the remaining
					// items need not be queried.
					if (result)
						break;
				}
		}
		else
		{
			// In Classic mode only ItemVariantBehavior decides and the container is ignored. For
			// example, NeverSmall rejects Small, and the default All accepts every size.
			var itemVariantBehavior = this.ItemVariantBehavior;
			result = itemVariantBehavior switch
			{
				ItemVariantBehavior.NeverSmall => variantSize != VariantSize.Small,
				ItemVariantBehavior.NeverMedium => variantSize != VariantSize.Medium,
				ItemVariantBehavior.NeverLarge => variantSize != VariantSize.Large,
				ItemVariantBehavior.AlwaysLarge => (variantSize == VariantSize.Large),
				ItemVariantBehavior.AlwaysMedium => (variantSize == VariantSize.Medium),
				ItemVariantBehavior.AlwaysSmall => (variantSize == VariantSize.Small),
				_ => true,
			};
		}

		return result;
	}

	/// <summary>
	/// Gets the panel used to host the items of this control.
	/// </summary>
	internal RibbonControlGroupPanel? ItemsHostPanel => base.ItemsPanelRoot as RibbonControlGroupPanel;

	private void OnCanArrangeVerticallyChanged(RibbonControlGroup sender, AvaloniaPropertyChangedEventArgs e)
	{
		this.UpdateProperties();
	}

	private void OnItemVariantBehaviorChanged(RibbonControlGroup sender, AvaloniaPropertyChangedEventArgs e)
	{
		this.UpdateProperties();
	}

	private void OnItemVariantSizeChanged(RibbonControlGroup sender, AvaloniaPropertyChangedEventArgs e)
	{
		// Rebuild the external headers and invalidate the items' layout when chosen item size changes
		RebuildExternalHeaders();
		InvalidateItemsHostPanelLayout();
	}

	private void OnLayoutModeChanged(RibbonControlGroup sender, AvaloniaPropertyChangedEventArgs e)
	{
		// Ribbon is changing layout modes

		try
		{
			// The flag stays raised while every child's VariantSize is cleared or rebound, and the
			// finally block lowers it even if a child throws.
			this.IsChangingLayoutMode = true;

			// To another layout - clear variant size
			if (this.LayoutMode != RibbonLayoutMode.Classic)
			{
				BarsHelper.ExecuteOnItemsControlChildren<Control>(this, control =>
				{
					control.ClearValue(BarControlService.VariantSizeProperty);
				});
			}

			// To classic layout - bind variant size
			else
			{
				BarsHelper.ExecuteOnItemsControlChildren<Control>(this, control =>
				{
					control.BindToProperty(BarControlService.VariantSizeProperty, this, RibbonControlGroup.ItemVariantSizeProperty, BindingMode.OneWay);
				});
			}
		}
		finally
		{
			this.IsChangingLayoutMode = false;
		}

		// Runs after the rebinding, so the headers are rebuilt against the new LayoutMode. Leaving
		// Classic detaches them all, and returning to Classic reattaches them.
		RebuildExternalHeaders();
	}

	private void OnOrientationChanged(RibbonControlGroup sender, AvaloniaPropertyChangedEventArgs e)
	{
		// Invalidate items' measure when orientation changes
		InvalidateItemsHostPanelLayout();
	}

	private void OnSeparatorModeChanged(RibbonControlGroup sender, AvaloniaPropertyChangedEventArgs e)
	{
		// Invalidate items' measure when separator mode changes
		InvalidateItemsHostPanelLayout();
	}

	private void OnVariantSizeChanged(RibbonControlGroup sender, AvaloniaPropertyChangedEventArgs e)
	{
		this.UpdateProperties();
	}

	private void RebuildExternalHeaders()
	{
		// Without a host panel there are no presenters to rebuild.
		if (m_externalHeaderHostPanel == null)
			return;

		DetachAllExternalHeaderPresenters();
		AttachAllExternalHeaderPresenters();
	}

	/// <summary>
	/// Updates the properties based on the <see cref="VariantSize"/> and <see cref="ItemVariantBehavior"/>.
	/// </summary>
	private void UpdateProperties()
	{
		// Starts from the group's own VariantSize and adjusts it by ItemVariantBehavior. For
		// example, Large with NeverLarge gives Medium, Medium with NeverMedium gives Small, and
		// Small with NeverSmall gives Medium.
		var itemVariantSize = this.VariantSize;

		// Calculate the size of each item based on the local variant size, if possible
		switch (this.ItemVariantBehavior)
		{
			case ItemVariantBehavior.AlwaysLarge: itemVariantSize = VariantSize.Large; break;
			case ItemVariantBehavior.AlwaysMedium: itemVariantSize = VariantSize.Medium; break;
			case ItemVariantBehavior.AlwaysSmall: itemVariantSize = VariantSize.Small; break;

			case ItemVariantBehavior.NeverLarge:
				if (itemVariantSize == VariantSize.Large)
					itemVariantSize = VariantSize.Medium;
				break;
			case ItemVariantBehavior.NeverMedium:
				if (itemVariantSize == VariantSize.Medium)
					itemVariantSize = VariantSize.Small;
				break;
			case ItemVariantBehavior.NeverSmall:
				if (itemVariantSize == VariantSize.Small)
					itemVariantSize = VariantSize.Medium;
				break;
		}

		// Change the orientation and store the calculated size
		if (itemVariantSize == VariantSize.Medium)
		{
			// If the group can be arranged vertically, then items are stacked vertically within the group
			this.Orientation = (CanArrangeVertically ? global::Avalonia.Layout.Orientation.Vertical : global::Avalonia.Layout.Orientation.Horizontal);
			// Setting ItemVariantSize raises OnItemVariantSizeChanged when the value actually
			// changes, which rebuilds the external headers.
			this.ItemVariantSize = VariantSize.Medium;
		}
		else if (itemVariantSize == VariantSize.Large)
		{
			// Large items always lay out horizontally, whatever CanArrangeVertically says.
			this.Orientation = (global::Avalonia.Layout.Orientation.Horizontal);
			this.ItemVariantSize = VariantSize.Large;
		}
		else
		{
			this.Orientation = (CanArrangeVertically ? global::Avalonia.Layout.Orientation.Vertical : global::Avalonia.Layout.Orientation.Horizontal);
			this.ItemVariantSize = VariantSize.Small;
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether the groups can arrange their items vertically, if the <see cref="ItemVariantSize"/> is not <see cref="VariantSize.Large"/>.
	/// </summary>
	/// <value>
	/// <c>true</c> if groups can arrange items vertically; otherwise, <c>false</c>.
	/// </value>
	public bool CanArrangeVertically {
		get => GetValue(CanArrangeVerticallyProperty);
		set => SetValue(CanArrangeVerticallyProperty, value);
	}

	/// <inheritdoc />
	protected override void ClearContainerForItemOverride(Control container)
	{
		// The presenter is detached before the container is released, so a recycled container does
		// not keep a header from its previous item.
		var presenter = ExternalHeaderPresenter.GetExternalHeaderPresenter(container);
		presenter?.Detach();

		BarsHelper.ClearCommonParentElementPropertyBindings(container, Ribbon.LayoutModeProperty);

		// Removes the ItemVariantSize binding set in PrepareContainerForItemOverride, so a reused
		// container is not left following this group.
		container.ClearValue(BarControlService.VariantSizeProperty);

		base.ClearContainerForItemOverride(container);
	}

	/// <inheritdoc />
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
	{
		var itemContainerTemplateSelector = BarControlService.GetItemContainerTemplateSelector(this);
		// A template selector may supply a custom container. When there is no selector, or it
		// yields null, the default container is created.
		Control? result = (itemContainerTemplateSelector == null ? null : BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, item));

		return result ?? base.CreateContainerForItemOverride(item, index, recycleKey);
	}

	/// <summary>
	/// Gets or sets the horizontal alignment of the content within the Ribbon Control Group.
	/// </summary>
	public HorizontalAlignment HorizontalContentAlignment {
		get => GetValue(HorizontalContentAlignmentProperty);
		set => SetValue(HorizontalContentAlignmentProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the size behavior of the items contained in the group.
	/// </summary>
	public ItemVariantBehavior ItemVariantBehavior {
		get => GetValue(ItemVariantBehaviorProperty);
		set => SetValue(ItemVariantBehaviorProperty, value);
	}

	/// <summary>
	/// Gets or sets the effective size of the items contained in the group.
	/// </summary>
	public VariantSize ItemVariantSize {
		get => GetValue(ItemVariantSizeProperty);
		// Only UpdateProperties sets this, from VariantSize, ItemVariantBehavior and
		// CanArrangeVertically.
		private set => SetValue(ItemVariantSizeProperty, value);
	}

	/// <summary>
	/// Gets the effective layout mode of the ribbon, per inheritance.
	/// </summary>
	public RibbonLayoutMode LayoutMode {
		get => GetValue(LayoutModeProperty);
		private set => SetValue(LayoutModeProperty, value);
	}

	/// <inheritdoc />
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
	{
		// Visual items act as their own containers. Every other item gets a container that shares
		// the default recycle key.
		if (item is Visual)
		{
			recycleKey = null;
			return false;
		}

		recycleKey = DefaultRecycleKey;
		return true;
	}

	/// <inheritdoc />
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);
		// Assigning through the property moves existing presenters from any previous panel to this
		// one.
		this.ExternalHeaderHostPanel = e.NameScope.Get<Panel>("PART_ExternalHeaderHostPanel");
	}

	/// <inheritdoc />
	protected override AutomationPeer? OnCreateAutomationPeer()
	{
		return new RibbonControlGroupAutomationPeer(this);
	}

	/// <summary>
	/// Gets the orientation of the contained items.
	/// </summary>
	/// <value>
	/// The orientation of the contained items.
	/// </value>
	public global::Avalonia.Layout.Orientation Orientation {
		get => GetValue(OrientationProperty);
		// Only UpdateProperties sets this. Changing it invalidates the items' layout through
		// OnOrientationChanged.
		private set => SetValue(OrientationProperty, value);
	}

	/// <summary>
	/// Prepares the specified element to display the specified item.
	/// </summary>
	/// <param name="container">Element used to display the specified item.</param>
	/// <param name="item">Specified item.</param>
	/// <param name="index">Index of specified item.</param>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
	{
		BarsHelper.ValidateContainerForDefaultContext(container);

		// LayoutMode is bound before the Classic check below. Containers prepared outside Classic
		// are rebound later by OnLayoutModeChanged.
		BarsHelper.BindToCommonPropertiesFromParentElement(container, this, Ribbon.LayoutModeProperty);

		// The item size is re-localized based on the layout in the group
		if (this.LayoutMode == RibbonLayoutMode.Classic)
		{
			container.BindToProperty(BarControlService.VariantSizeProperty, this, RibbonControlGroup.ItemVariantSizeProperty, BindingMode.OneWay);
			// Attaching after the binding keeps the header in step with the container's variant
			// size.
			AttachExternalHeaderPresenter(container);
		}
		base.PrepareContainerForItemOverride(container, item, index);
	}

	/// <summary>
	/// Gets or sets whether the separators are displayed.
	/// </summary>
	public RibbonControlGroupSeparatorMode SeparatorMode {
		get => GetValue(SeparatorModeProperty);
		set => SetValue(SeparatorModeProperty, value);
	}

	/// <inheritdoc/>
	public override string ToString()
	{
		// For example, a group holding three items prints its full type name followed by "[3
		// items]".
		return $"{this.GetType().FullName}[{this.Items.Count} items]";
	}

	/// <summary>
	/// Gets or sets the variant size to display the contents of the Ribbon Control Group.
	/// </summary>
	public VariantSize VariantSize {
		get => GetValue(VariantSizeProperty);
		set => SetValue(VariantSizeProperty, value);
	}
}
