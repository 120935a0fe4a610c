namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using System;
using System.Collections.Generic;
using System.Linq;

using global::Avalonia.Automation;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Automation.Provider;

/// <summary>
/// Represents a UI Automation peer for <see cref="RibbonTabHeaderItemsControl"/>.
/// </summary>
public class RibbonTabHeaderItemsControlAutomationPeer : ItemsControlAutomationPeer, IScrollProvider, ISelectionProvider
{
	/// <summary>
	/// Source of the scroll pattern; null means nothing to scroll. The fallbacks below follow the
	/// UI Automation convention: -1 percent for no scrolling, and a view size of 100 for fully
	/// visible content.
	/// </summary>
	private readonly IScrollProvider? scrollProvider;

	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonTabHeaderItemsControlAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="AvaloniaObject"/> instance that owns this <see cref="AutomationPeer"/>.</param>
	public RibbonTabHeaderItemsControlAutomationPeer(RibbonTabHeaderItemsControl owner)
		: base(owner)
	{
		// Without a scrollable overflow presenter, scrollProvider stays null and every
		// IScrollProvider member reports those fallbacks.
		if (owner.OverflowPresenter is not ScrollableOverflowPresenter overflowPresenter)
			return;

		// Scrolling is delegated to the presenter's own peer. It is resolved once here, when the
		// peer is constructed.
		this.scrollProvider = ((AutomationPeer?)CreatePeerForElement(overflowPresenter))?.GetProvider<IScrollProvider>();
	}

	/// <inheritdoc/>
	bool IScrollProvider.HorizontallyScrollable => this.scrollProvider?.HorizontallyScrollable ?? false;

	/// <inheritdoc/>
	double IScrollProvider.HorizontalScrollPercent => this.scrollProvider?.HorizontalScrollPercent ?? -1;

	/// <inheritdoc/>
	double IScrollProvider.HorizontalViewSize => this.scrollProvider?.HorizontalViewSize ?? 100;

	/// <inheritdoc/>
	bool IScrollProvider.VerticallyScrollable => this.scrollProvider?.VerticallyScrollable ?? false;

	/// <inheritdoc/>
	double IScrollProvider.VerticalScrollPercent => this.scrollProvider?.VerticalScrollPercent ?? -1;

	/// <inheritdoc/>
	double IScrollProvider.VerticalViewSize => this.scrollProvider?.VerticalViewSize ?? 100;

	/// <inheritdoc/>
	void IScrollProvider.Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount)
	{
		// Scroll requests are ignored, not rejected, when nothing can scroll.
		if (this.scrollProvider is null)
			return;

		this.scrollProvider.Scroll(horizontalAmount, verticalAmount);
	}

	/// <inheritdoc/>
	void IScrollProvider.SetScrollPercent(double horizontalPercent, double verticalPercent)
	{
		if (this.scrollProvider is null)
			return;

		this.scrollProvider.SetScrollPercent(horizontalPercent, verticalPercent);
	}

	/// <inheritdoc/>
	bool ISelectionProvider.CanSelectMultiple => false;

	/// <inheritdoc/>
	IReadOnlyList<AutomationPeer> ISelectionProvider.GetSelection() =>
		base.GetChildren().Where(x => x is ISelectionItemProvider { IsSelected: true }).ToList();

	/// <inheritdoc/>
	bool ISelectionProvider.IsSelectionRequired => true;

	/// <summary>
	/// Notifies the peer that the selection has changed.
	/// </summary>
	internal void NotifySelectionChanged() =>
		base.RaisePropertyChangedEvent(SelectionPatternIdentifiers.SelectionProperty, null, null);

	/// <inheritdoc />
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Tab;

	/// <summary>
	/// When implemented by a class, gets the class name that is associated with the automation peer.
	/// </summary>
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <summary>
	/// When overridden in a derived class, gets the human-readable control type string.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "ribbon tabs";

	/// <inheritdoc />
	protected override object? GetProviderCore(Type providerType)
	{
		// Returning null hides the scroll pattern from clients when there is nothing to scroll,
		// instead of exposing a pattern that only reports fallbacks.
		if (providerType == typeof(IScrollProvider) && this.scrollProvider is null)
		{
			return null;
		}

		return base.GetProviderCore(providerType);
	}
}
