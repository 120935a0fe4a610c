using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Base class of the items panels that realize a container for every item and move the containers that do not fit
/// into the overflow panel of their <see cref="IOverflowingItemsControl"/>.
/// </summary>
public abstract class OverflowingItemsControlPanelBase : VirtualizingPanel
{
	/// <summary>
	/// Identifies the <c>OverflowedItemCount</c> attached property, which the panel sets on its items control.
	/// </summary>
	public static readonly AttachedProperty<int> OverflowedItemCountProperty =
		AvaloniaProperty.RegisterAttached<OverflowingItemsControlPanelBase, Control, int>("OverflowedItemCount");

	// The containers of all items, in item order (null = not realized yet)
	private readonly List<Control?> containers = new();
	// The containers made by the generator (the others are items that are their own container)
	private readonly HashSet<Control> generatedContainers = new();

	#region Overflow

	/// <summary>
	/// Sets the value of the <see cref="OverflowedItemCountProperty"/> attached property.
	/// </summary>
	public static void SetOverflowedItemCount(Control obj, int value) => obj.SetValue(OverflowedItemCountProperty, value);

	/// <summary>
	/// Gets whether the items control can overflow and has an overflow panel.
	/// </summary>
	protected bool IsOverflowSupported => this.ItemsControl is IOverflowingItemsControl { CanOverflow: true, OverflowPanel: not null };

	/// <summary>
	/// Moves a realized container to the overflow panel, at the specified index.
	/// </summary>
	/// <param name="index">The index within the overflow panel.</param>
	/// <param name="child">The container.</param>
	protected void MoveChildToOverflowPanel(int index, Control child)
	{
		var overflowPanel = (this.ItemsControl as IOverflowingItemsControl)?.OverflowPanel;
		if (overflowPanel is not null && child.GetVisualParent() == overflowPanel)
		{
			MoveWithinPanel(overflowPanel, index, child);
			return;
		}

		if (child.GetVisualParent() == this)
			this.RemoveInternalChild(child);
		overflowPanel?.Children.Insert(Math.Min(index, overflowPanel.Children.Count), child);
	}

	/// <summary>
	/// Moves a realized container to this panel, at the specified index.
	/// </summary>
	/// <param name="index">The index within this panel.</param>
	/// <param name="child">The container.</param>
	protected void MoveChildToThisPanel(int index, Control child)
	{
		if (child.GetVisualParent() == this)
		{
			MoveWithinPanel(this, index, child);
			return;
		}

		(child.GetVisualParent() as Panel)?.Children.Remove(child);
		// The overflow popup gave its content the items control (whose template holds it) as templated parent: an item is no template part
		if (child.TemplatedParent == this.ItemsControl)
			typeof(StyledElement).GetProperty(nameof(this.TemplatedParent))!.SetValue(child, null);
		this.InsertInternalChild(Math.Min(index, this.Children.Count), child);
	}

	private static void MoveWithinPanel(Panel panel, int index, Control child)
	{
		var oldIndex = panel.Children.IndexOf(child);
		index = Math.Min(index, panel.Children.Count - 1);
		if (oldIndex != index)
			panel.Children.Move(oldIndex, index);
	}

	#endregion

	#region Containers

	/// <summary>
	/// Creates and prepares a container for every item that has none yet, and adds it to this panel.
	/// </summary>
	protected void RealizeAllContainers()
	{
		var generator = this.ItemContainerGenerator;
		if (generator is null)
			return;

		var items = this.Items;
		for (var index = 0; index < items.Count; index++)
		{
			if (index < this.containers.Count && this.containers[index] is not null)
				continue;

			var item = items[index];
			Control container;
			if (generator.NeedsContainer(item, index, out var recycleKey))
			{
				container = generator.CreateContainer(item, index, recycleKey);
				this.generatedContainers.Add(container);
			}
			else
				container = (Control)item!;

			generator.PrepareItemContainer(container, item, index);
			this.AddInternalChild(container);
			generator.ItemContainerPrepared(container, item, index);

			if (index < this.containers.Count)
				this.containers[index] = container;
			else
				this.containers.Add(container);
		}
	}

	private void UnrealizeContainers(int index, int count)
	{
		count = Math.Min(count, this.containers.Count - index);
		for (var i = index; i < index + count; i++)
		{
			if (this.containers[i] is not { } container)
				continue;

			if (container.GetVisualParent() == this)
				this.RemoveInternalChild(container);
			else
				(container.GetVisualParent() as Panel)?.Children.Remove(container);

			if (this.generatedContainers.Remove(container))
				this.ItemContainerGenerator?.ClearItemContainer(container);
		}

		if (count > 0)
			this.containers.RemoveRange(index, count);
	}

	/// <inheritdoc/>
	protected override Control? ContainerFromIndex(int index)
		=> index >= 0 && index < this.containers.Count ? this.containers[index] : null;

	/// <inheritdoc/>
	protected override IEnumerable<Control>? GetRealizedContainers() => this.containers.OfType<Control>();

	/// <inheritdoc/>
	protected override int IndexFromContainer(Control container) => this.containers.IndexOf(container);

	/// <inheritdoc/>
	protected override void OnItemsChanged(IReadOnlyList<object?> items, NotifyCollectionChangedEventArgs e)
	{
		base.OnItemsChanged(items, e);

		switch (e.Action)
		{
			case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0:
				// Realized on the next measure
				if (e.NewStartingIndex <= this.containers.Count)
					this.containers.InsertRange(e.NewStartingIndex, new Control?[e.NewItems!.Count]);
				break;
			case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0:
				this.UnrealizeContainers(e.OldStartingIndex, e.OldItems!.Count);
				break;
			default:
				this.UnrealizeContainers(0, this.containers.Count);
				break;
		}

		this.InvalidateMeasure();
	}

	/// <inheritdoc/>
	protected override void OnItemsControlChanged(ItemsControl? oldValue)
	{
		base.OnItemsControlChanged(oldValue);

		// Take the containers back from the old overflow panel; this panel's own children are cleared when it detaches
		foreach (var container in this.containers)
		{
			if (container?.GetVisualParent() is Panel panel && panel != this)
				panel.Children.Remove(container);
		}
		this.containers.Clear();
		this.generatedContainers.Clear();
	}

	/// <inheritdoc/>
	protected override Control? ScrollIntoView(int index)
	{
		this.RealizeAllContainers();
		var container = this.ContainerFromIndex(index);
		container?.BringIntoView();
		return container;
	}

	#endregion

	/// <summary>
	/// Gets the next child of this panel in the specified direction, in child order.
	/// </summary>
	/// <param name="direction">The movement direction.</param>
	/// <param name="from">The element from which movement begins.</param>
	/// <param name="wrap">Whether to wrap around at the first or last child.</param>
	/// <returns>The child, or <see langword="null"/> if there is none.</returns>
	protected override IInputElement? GetControl(NavigationDirection direction, IInputElement? from, bool wrap)
	{
		var count = this.Children.Count;
		var index = from is Control control ? this.Children.IndexOf(control) : -1;
		index = direction switch
		{
			NavigationDirection.First => 0,
			NavigationDirection.Last => count - 1,
			NavigationDirection.Next or NavigationDirection.Right or NavigationDirection.Down => index + 1,
			NavigationDirection.Previous or NavigationDirection.Left or NavigationDirection.Up when index >= 0 => index - 1,
			_ => -1,
		};

		if (wrap && count > 0)
			index = index < 0 ? count - 1 : index >= count ? 0 : index;
		return index >= 0 && index < count ? this.Children[index] : null;
	}
}
