using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Lays out the tabs of an <see cref="AdvancedTabControl"/> in a row or column: pinned tabs first, then normal tabs, then
/// preview tabs; a dragged tab follows the pointer while the others slide aside, and tabs shrink when they overflow.
/// </summary>
public class AdvancedTabPanel : AnimatedPanelBase, IOrientedElement
{
	/// <summary>
	/// Identifies the <see cref="Orientation"/> property.
	/// </summary>
	public static readonly StyledProperty<Orientation> OrientationProperty =
		AvaloniaProperty.Register<AdvancedTabPanel, Orientation>(nameof(Orientation), Orientation.Horizontal);

	private readonly Dictionary<TabLayoutKind, (double Start, double End)> groupRanges = new();

	static AdvancedTabPanel()
	{
		AffectsMeasure<AdvancedTabPanel>(OrientationProperty);
	}

	/// <summary>
	/// Gets or sets the direction in which the tabs are laid out.
	/// </summary>
	public Orientation Orientation
	{
		get => GetValue(OrientationProperty);
		set => SetValue(OrientationProperty, value);
	}

	private AdvancedTabControl? Owner => TemplatedParent as AdvancedTabControl ?? this.FindAncestorOfType<AdvancedTabControl>();

	/// <summary>
	/// Returns the tabs of a layout kind (all tabs when <see langword="null"/>) in the order they are shown.
	/// </summary>
	internal IEnumerable<AdvancedTabItem> GetTabItemElements(TabLayoutKind? kind)
	{
		var tabs = GetOrderedTabs();
		return kind.HasValue ? tabs.Where(t => t.LayoutKind == kind.Value) : tabs;
	}

	/// <summary>
	/// Returns the start and end, along the orientation, of the slots of the tabs of a layout kind, within which a tab of that kind can be dragged.
	/// </summary>
	internal Tuple<double, double> GetDragRange(TabLayoutKind kind)
		=> groupRanges.TryGetValue(kind, out var range) ? Tuple.Create(range.Start, range.End) : Tuple.Create(0d, 0d);

	/// <inheritdoc/>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnAttachedToVisualTree(e);
		Register();
	}

	/// <inheritdoc/>
	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
	{
		if (Owner is { } owner && owner.TabPanel == this)
			owner.TabPanel = null;
		base.OnDetachedFromVisualTree(e);
	}

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size availableSize)
	{
		Register();
		var owner = Owner;
		var tabs = GetOrderedTabs();
		var spacing = owner?.TabSpacing ?? 0d;
		var maxExtent = owner?.MaxTabExtent ?? double.PositiveInfinity;
		var minExtent = owner?.MinTabExtent ?? 0d;
		var availableAscent = this.GetSizeAscent(availableSize);

		var extents = new double[tabs.Count];
		for (var i = 0; i < tabs.Count; i++)
		{
			tabs[i].Measure(this.CreateSize(double.PositiveInfinity, availableAscent));
			extents[i] = Math.Min(this.GetSizeExtent(tabs[i].DesiredSize), maxExtent);
		}

		var behavior = owner?.TabOverflowBehavior ?? TabOverflowBehavior.Shrink;
		if ((behavior == TabOverflowBehavior.Shrink) || (behavior == TabOverflowBehavior.ShrinkWithMenu))
			ShrinkExtents(extents, this.GetSizeExtent(availableSize) - spacing * Math.Max(0, tabs.Count - 1), minExtent);

		double extent = 0, ascent = 0;
		for (var i = 0; i < tabs.Count; i++)
		{
			// Only tabs that are cut get a narrower constraint; the others keep the open one, so that growing is noticed
			if (extents[i] < this.GetSizeExtent(tabs[i].DesiredSize))
				tabs[i].Measure(this.CreateSize(extents[i], availableAscent));
			extent += extents[i];
			ascent = Math.Max(ascent, this.GetSizeAscent(tabs[i].DesiredSize));
		}

		return this.CreateSize(extent + spacing * Math.Max(0, tabs.Count - 1), ascent);
	}

	/// <inheritdoc/>
	protected override Size ArrangeOverride(Size finalSize)
	{
		var owner = Owner;
		var spacing = owner?.TabSpacing ?? 0d;
		var dragged = owner?.DragController?.ActiveDraggedTab;
		var ascent = this.GetSizeAscent(finalSize);

		groupRanges.Clear();
		double offset = 0;
		foreach (var tab in GetOrderedTabs())
		{
			var extent = Math.Min(this.GetSizeExtent(tab.DesiredSize), this.GetSizeExtent(finalSize));
			var kind = tab.LayoutKind;
			groupRanges[kind] = (groupRanges.TryGetValue(kind, out var range) ? range.Start : offset, offset + extent);

			if (tab == dragged)
				ArrangeChildWithAnimation(tab, this.CreateRect(owner!.DragController!.GetDragOffset(), 0, extent, ascent), false);
			else
				ArrangeChildWithAnimation(tab, this.CreateRect(offset, 0, extent, ascent), true);
			offset += extent + spacing;
		}

		return finalSize;
	}

	/// <summary>
	/// Shrinks the widest extents first, not below the minimum, until their sum fits the available extent.
	/// </summary>
	internal static void ShrinkExtents(double[] extents, double available, double minExtent)
	{
		if (double.IsInfinity(available) || (extents.Sum() <= available))
			return;

		// Find the cap that the wider tabs share, so that the narrower ones keep their natural extent
		var sorted = extents.OrderBy(e => e).ToArray();
		var remaining = available;
		var cap = minExtent;
		for (var i = 0; i < sorted.Length; i++)
		{
			var share = remaining / (sorted.Length - i);
			if (sorted[i] > share)
			{
				cap = Math.Max(minExtent, share);
				break;
			}
			remaining -= sorted[i];
		}

		for (var i = 0; i < extents.Length; i++)
			extents[i] = Math.Min(extents[i], cap);
	}

	/// <summary>
	/// Returns the tabs grouped pinned, normal, preview; unless a drag is in progress, the drag sort order is first reset to the items order.
	/// </summary>
	private List<AdvancedTabItem> GetOrderedTabs()
	{
		var tabs = Children.OfType<AdvancedTabItem>().Where(t => t.IsVisible).ToList();
		if (Owner?.DragController?.IsDragInProgress() != true)
		{
			foreach (var group in tabs.GroupBy(t => t.LayoutKind))
			{
				var order = 0;
				foreach (var tab in group)
					tab.DragSortOrder = order++;
			}
		}

		return tabs.OrderBy(t => GetGroupOrder(t.LayoutKind)).ThenBy(t => t.DragSortOrder).ToList();
	}

	private static int GetGroupOrder(TabLayoutKind kind) => kind switch
	{
		TabLayoutKind.Pinned => 0,
		TabLayoutKind.Preview => 2,
		_ => 1,
	};

	private void Register()
	{
		if (Owner is { } owner && owner.TabPanel != this)
			owner.TabPanel = this;
	}
}
