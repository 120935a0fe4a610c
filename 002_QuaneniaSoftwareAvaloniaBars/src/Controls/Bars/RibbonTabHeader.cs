using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents the selectable header of a <see cref="RibbonTabItem"/> in the tab row of a <see cref="Ribbon"/>.
/// </summary>
[TemplatePart(Name = "PART_SelectionElement", Type = typeof(Control))]
[PseudoClasses(":selected")]
public class RibbonTabHeader : TemplatedControl, Primitives.ISupportsCoerceKeyTipText
{
	#region Properties

	/// <summary>Identifies the <see cref="ContextualTabGroup"/> property.</summary>
	public static readonly StyledProperty<RibbonContextualTabGroup?> ContextualTabGroupProperty =
		AvaloniaProperty.Register<RibbonTabHeader, RibbonContextualTabGroup?>(nameof(ContextualTabGroup));

	/// <summary>Identifies the <see cref="IsContentTruncated"/> property.</summary>
	public static readonly StyledProperty<bool> IsContentTruncatedProperty =
		AvaloniaProperty.Register<RibbonTabHeader, bool>(nameof(IsContentTruncated));

	/// <summary>Identifies the <see cref="IsFirstTabInContextualTabGroup"/> property.</summary>
	public static readonly StyledProperty<bool> IsFirstTabInContextualTabGroupProperty =
		AvaloniaProperty.Register<RibbonTabHeader, bool>(nameof(IsFirstTabInContextualTabGroup));

	/// <summary>Identifies the <see cref="IsLastTabInContextualTabGroup"/> property.</summary>
	public static readonly StyledProperty<bool> IsLastTabInContextualTabGroupProperty =
		AvaloniaProperty.Register<RibbonTabHeader, bool>(nameof(IsLastTabInContextualTabGroup));

	/// <summary>Identifies the <see cref="IsSelected"/> property.</summary>
	public static readonly StyledProperty<bool> IsSelectedProperty =
		SelectingItemsControl.IsSelectedProperty.AddOwner<RibbonTabHeader>();

	/// <summary>Identifies the <see cref="Key"/> property.</summary>
	public static readonly StyledProperty<string?> KeyProperty =
		AvaloniaProperty.Register<RibbonTabHeader, string?>(nameof(Key));

	/// <summary>Identifies the <see cref="KeyTipText"/> property.</summary>
	public static readonly StyledProperty<string?> KeyTipTextProperty = KeyTipService.KeyTipTextProperty.AddOwner<RibbonTabHeader>();

	/// <summary>Identifies the <see cref="SeparatorOpacity"/> property.</summary>
	public static readonly StyledProperty<double> SeparatorOpacityProperty =
		AvaloniaProperty.Register<RibbonTabHeader, double>(nameof(SeparatorOpacity));

	/// <summary>Gets or sets the contextual tab group of the tab.</summary>
	public RibbonContextualTabGroup? ContextualTabGroup { get => GetValue(ContextualTabGroupProperty); set => SetValue(ContextualTabGroupProperty, value); }

	/// <summary>Gets or sets whether the label is shown shorter than it wants (the panel sets it).</summary>
	public bool IsContentTruncated { get => GetValue(IsContentTruncatedProperty); set => SetValue(IsContentTruncatedProperty, value); }

	/// <summary>Gets or sets whether the tab is the first of its contextual tab group.</summary>
	public bool IsFirstTabInContextualTabGroup { get => GetValue(IsFirstTabInContextualTabGroupProperty); set => SetValue(IsFirstTabInContextualTabGroupProperty, value); }

	/// <summary>Gets or sets whether the tab is the last of its contextual tab group.</summary>
	public bool IsLastTabInContextualTabGroup { get => GetValue(IsLastTabInContextualTabGroupProperty); set => SetValue(IsLastTabInContextualTabGroupProperty, value); }

	/// <summary>Gets or sets whether the tab is selected.</summary>
	public bool IsSelected { get => GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

	/// <summary>Gets or sets the key of the tab.</summary>
	public string? Key { get => GetValue(KeyProperty); set => SetValue(KeyProperty, value); }

	/// <summary>Gets or sets the key tip text of the tab.</summary>
	public string? KeyTipText { get => GetValue(KeyTipTextProperty); set => SetValue(KeyTipTextProperty, value); }

	/// <summary>Gets or sets the opacity of the separator after the header (the panel sets it when headers are squeezed).</summary>
	public double SeparatorOpacity { get => GetValue(SeparatorOpacityProperty); set => SetValue(SeparatorOpacityProperty, value); }

	/// <summary>Gets the horizontal padding used when there is room.</summary>
	public double MaxPaddingExtent => 12;

	/// <summary>Gets the horizontal padding used when room is short.</summary>
	public double MinPaddingExtent => 4;

	/// <summary>Gets the template part that marks the selected tab.</summary>
	public Control? SelectionElement { get; private set; }

	#endregion

	static RibbonTabHeader()
	{
		FocusableProperty.OverrideDefaultValue<RibbonTabHeader>(true);
		KeyTipService.KeyTipInvokedEvent.AddClassHandler<RibbonTabHeader>((x, e) => x.OnKeyTipInvoked(e));
	}

	private Ribbon? Ribbon => this.FindAncestorOfType<Ribbon>();

	/// <summary>
	/// Measures the header with the given left and right padding.
	/// </summary>
	/// <param name="availableSize">The available size.</param>
	/// <param name="paddingExtent">The left and right padding.</param>
	/// <returns>The desired size.</returns>
	public Size MeasureWithHorizontalPadding(Size availableSize, double paddingExtent)
	{
		var padding = this.Padding;
		if (padding.Left != paddingExtent || padding.Right != paddingExtent)
			this.SetCurrentValue(PaddingProperty, new Thickness(paddingExtent, padding.Top, paddingExtent, padding.Bottom));
		this.Measure(availableSize);
		return this.DesiredSize;
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);
		this.SelectionElement = e.NameScope.Find<Control>("PART_SelectionElement");
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonTabHeaderAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnGotFocus(GotFocusEventArgs e)
	{
		base.OnGotFocus(e);
		this.Ribbon?.NotifyTabHeaderFocused(this);
	}

	/// <summary>
	/// Selects the tab (opening the minimized popup) and moves the key tips into its groups.
	/// </summary>
	/// <param name="e">The event data.</param>
	private void OnKeyTipInvoked(KeyTipInvokedEventArgs e)
	{
		if (e.Source != this || this.Ribbon is not { } ribbon)
			return;

		ribbon.NotifyTabHeaderFocused(this);
		if (ribbon.IsMinimized)
		{
			ribbon.SetCurrentValue(Ribbon.IsMinimizedPopupOpenProperty, true);
			e.PopScopeAction = () => ribbon.SetCurrentValue(Ribbon.IsMinimizedPopupOpenProperty, false);
		}

		e.Handled = true;
		e.TargetScope = ribbon.SelectedTabItem!;
	}

	/// <inheritdoc/>
	protected override void OnKeyDown(KeyEventArgs e)
	{
		base.OnKeyDown(e);
		if (!e.Handled && (e.Key == global::Avalonia.Input.Key.Enter || e.Key == global::Avalonia.Input.Key.Space))
		{
			this.Ribbon?.NotifyTabHeaderSelected(this, 0);
			e.Handled = true;
		}
	}

	/// <inheritdoc/>
	protected override void OnPointerPressed(PointerPressedEventArgs e)
	{
		base.OnPointerPressed(e);
		if (!e.Handled && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
		{
			this.Ribbon?.NotifyTabHeaderSelected(this, e.ClickCount);
			e.Handled = true;
		}
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);
		if (change.Property == IsSelectedProperty)
		{
			this.PseudoClasses.Set(":selected", this.IsSelected);
			if (this.IsSelected)
				this.Ribbon?.NotifyTabHeaderFocused(this);
		}
	}
}
