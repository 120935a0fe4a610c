using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents a <see cref="ContentControlAutomationPeer" /> implementation for <see cref="SegmentedBarItem" /> controls.
/// </summary>
public class SegmentedBarItemAutomationPeer : ContentControlAutomationPeer, ISelectionItemProvider
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SegmentedBarItemAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">The owner.</param>
	public SegmentedBarItemAutomationPeer(SegmentedBarItem owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets a value indicating whether the associated item is selected.
	/// </summary>
	public bool IsSelected => ((SegmentedBarItem)this.Owner).GetValue(SegmentedBarItem.IsSelectedProperty);

	/// <summary>
	/// Gets a UI item that represents the System.Windows.Automation.Provider.ISelectionProvider
	/// that is the container for this item in the UI Automation tree.
	/// </summary>
	ISelectionProvider? ISelectionItemProvider.SelectionContainer
	{
		// A parent that is not a Control yields no selection container.
		get
		{
			var parent = this.Owner.Parent as Control;
			if (parent is not null)
				return GetOrCreate(parent).GetProvider<ISelectionProvider>();

			return null;
		}
	}

	/// <summary>
	/// Adds the current element to the collection of selected items.
	/// </summary>
	void ISelectionItemProvider.AddToSelection()
	{
		// Adding to the selection is not supported. The call is a no-op when the item is already
		// selected and throws otherwise.
		if (IsSelected)
		{
			return;
		}
		throw new InvalidOperationException();
	}

	/// <summary>
	/// Removes the current element from the collection of selected items.
	/// </summary>
	void ISelectionItemProvider.RemoveFromSelection()
	{
		// Removing from the selection is only accepted when the item is not selected, as a no-op.
		// Otherwise it throws.
		if (!IsSelected)
		{
			return;
		}
		throw new InvalidOperationException();
	}

	/// <summary>
	/// Clears any selected items and then selects the current element.
	/// </summary>
	void ISelectionItemProvider.Select()
	{
		// Fails before any selection change if the element is disabled.
		this.EnsureEnabled();
		// Selection works only when the logical parent is the selecting control. Otherwise the
		// call does nothing.
		if (!(this.Owner.Parent is SelectingItemsControl selectingItemsControl))
		{
			return;
		}
		int index = selectingItemsControl.IndexFromContainer(this.Owner);
		// -1 means the parent does not know this container, so the current selection is left as it
		// is.
		if (index != -1)
		{
			selectingItemsControl.SelectedIndex = index;
		}
	}

	/// <summary>
	/// Gets the control type of the element that is associated with this object.
	/// </summary>
	/// <returns>The <see cref="T:Avalonia.Automation.Peers.AutomationControlType" />.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.ListItem;

	/// <summary>
	/// Gets the name of the class of the item that is associated with this object.
	/// </summary>
	/// <returns>The class name.</returns>
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <summary>
	/// Gets the UIA localized control type name for the type.
	/// </summary>
	/// <returns>The control name.</returns>
	protected override string GetLocalizedControlTypeCore()
		=> "segmented bar item";

	/// <summary>
	/// Gets a value indicating whether the element is a content element.
	/// </summary>
	/// <returns><c>true</c>.</returns>
	protected override bool IsContentElementCore() => true;

	/// <summary>
	/// Gets a value indicating whether the element is a control element.
	/// </summary>
	/// <returns><c>true</c>.</returns>
	protected override bool IsControlElementCore() => true;
}
