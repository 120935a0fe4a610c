namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using System;
using System.Collections.Generic;
using System.Linq;

using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using global::Avalonia.Automation.Provider;

/// <summary>
/// Represents the automation peer for the <see cref="RibbonTabHeader"/> control.
/// </summary>
public class RibbonTabHeaderAutomationPeer : ControlAutomationPeer, ISelectionItemProvider
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonTabHeaderAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner.</param>
	public RibbonTabHeaderAutomationPeer(
		RibbonTabHeader owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets a value indicating whether the <see cref="RibbonTabHeader"/> is selected.
	/// </summary>
	public bool IsSelected =>
		(this.Owner as RibbonTabHeader)?.IsSelected == true;

	/// <inheritdoc />
	ISelectionProvider? ISelectionItemProvider.SelectionContainer
		=> (this.Owner.Parent as Control) is Control parent
			? this.GetOrCreate(parent).GetProvider<ISelectionProvider>()
			: null;

	/// <inheritdoc />
	void ISelectionItemProvider.AddToSelection()
	{
		((ISelectionItemProvider)this).Select();
	}

	/// <inheritdoc />
	void ISelectionItemProvider.RemoveFromSelection()
	{
		// An unselected tab makes this a no-op. Deselecting the selected tab is refused; selection
		// can only move by selecting another tab.
		if (this.IsSelected)
			throw new InvalidOperationException();
	}

	/// <inheritdoc />
	void ISelectionItemProvider.Select()
	{
		// Throws when the tab is disabled, before the selection changes.
		this.EnsureEnabled();

		if (this.Owner is RibbonTabHeader ribbonTabHeader)
			ribbonTabHeader.IsSelected = true;
	}

	/// <summary>
	/// When implemented by a class, returns the <see cref="AutomationControlType"/>.
	/// </summary>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.TabItem;

	/// <summary>
	/// When implemented by a class, gets the automation identifier of the control that is represented by the associated automation peer.
	/// </summary>
	protected override string? GetAutomationIdCore() =>
		this.ResolveAutomationId(() => base.GetAutomationIdCore());

	/// <summary>
	/// When overridden in a derived class, returns the collection of child elements of
	/// the <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// A list of child <see cref="AutomationPeer"/> elements.
	/// </returns>
	protected override IReadOnlyList<AutomationPeer>? GetChildrenCore()
	{
		var children = base.GetChildrenCore()?.ToList();

		// The selected tab's content peers are appended after the header's own children, so the
		// content appears beneath the tab in the automation tree. Unselected tabs, and headers
		// whose DataContext is not a RibbonTabItem, expose only their own children.
		if (this.Owner is RibbonTabHeader ribbonTabHeader &&
				ribbonTabHeader.DataContext is RibbonTabItem ribbonTabItem &&
				ribbonTabItem.IsSelected &&
				CreatePeerForElement(ribbonTabItem) is RibbonTabItemAutomationPeer ribbonTabItemAutomationPeer &&
				ribbonTabItemAutomationPeer.GetChildren()?.ToList() is List<AutomationPeer> rtiChildren)
		{
			// The base may return null when the header has no children of its own.
			if (children is null)
			{
				children = rtiChildren;
			}
			else
			{
				children.AddRange(rtiChildren);
			}
		}

		return children;
	}

	/// <summary>
	/// When implemented by a class, gets the class name that is associated with the automation peer.
	/// </summary>
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <summary>
	/// When overridden in a derived class, gets the human-readable control type string.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "ribbon tab";

	/// <summary>
	/// When implemented by a class, gets the name of the control that is represented by the associated automation peer.
	/// </summary>
	protected override string? GetNameCore() =>
		this.ResolveName(() => base.GetNameCore());
}
