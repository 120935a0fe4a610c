namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using System;
using System.Collections.Generic;
using System.Linq;

using global::Avalonia.Automation.Peers;

/// <summary>
/// Represents a UI Automation peer for <see cref="RibbonQuickAccessToolBar"/>.
/// </summary>
public class RibbonQuickAccessToolBarAutomationPeer : ItemsControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonQuickAccessToolBarAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="AvaloniaObject"/> instance that owns this <see cref="AutomationPeer"/>.</param>
	public RibbonQuickAccessToolBarAutomationPeer(RibbonQuickAccessToolBar owner) : base(owner)
	{
	}

	/// <inheritdoc />
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.ToolBar;

	/// <inheritdoc />
	protected override IReadOnlyList<AutomationPeer>? GetChildrenCore()
	{
		var children = base.GetChildrenCore()?.ToList();

		if (children is not null && this.Owner is RibbonQuickAccessToolBar ribbonQuickAccessToolBar)
		{
			// Walks backwards so that removing an entry never shifts the entries still to be
			// visited.
			for (var i = children.Count - 1; i >= 0; i--)
			{
				var child = children[i];
				// Hide the Customize button if it's not needed
				if (child is RibbonQuickAccessToolBarCustomizeButtonAutomationPeer)
				{
					// A missing inline button does not count as disabled; the customize peer then
					// depends only on IsCustomizeButtonVisible.
					if (ribbonQuickAccessToolBar.InlineCustomizeButton?.IsEnabled == false ||
							!ribbonQuickAccessToolBar.IsCustomizeButtonVisible)
					{
						children.Remove(child);
					}
				}

				// Hide when the overflow button is not needed
				if (child is RibbonQuickAccessToolBarOverflowButtonAutomationPeer)
				{
					// The overflow peer is removed only when its inline button exists and is
					// disabled.
					if (ribbonQuickAccessToolBar.InlineOverflowButton?.IsEnabled == false)
					{
						children.Remove(child);
					}
				}
			}
		}

		return children;
	}

	/// <inheritdoc />
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "ribbon quick-access toolbar";
}
