namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

using System;
using System.Collections.Generic;
using System.Linq;

using global::Avalonia.Automation.Peers;
using global::Avalonia.Automation.Provider;

/// <summary>
/// Represents a UI Automation peer for <see cref="RibbonTabItem"/>.
/// </summary>
public class RibbonTabItemAutomationPeer : ControlAutomationPeer, IScrollProvider
{
	/// <summary>
	/// Source of the scroll pattern; null means nothing to scroll. The fallbacks below follow the
	/// UI Automation convention: -1 percent for no scrolling, and a view size of 100 for fully
	/// visible content.
	/// </summary>
	private readonly IScrollProvider? scrollProvider;

	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonTabItemAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner control.</param>
	public RibbonTabItemAutomationPeer(RibbonTabItem owner) : base(owner)
	{
		// Owner is the RibbonTabItem just passed in, so this check only narrows its type.
		if (this.Owner is not RibbonTabItem ribbonTabItem)
			return;

		// A tab without a scrollable overflow presenter keeps a null scrollProvider, and every
		// scroll member returns its fallback.
		if (ribbonTabItem.OverflowPresenter is not ScrollableOverflowPresenter overflowPresenter)
			return;

		// Scrolling is delegated to the presenter's own peer, resolved once when this peer is
		// constructed.
		this.scrollProvider = ((AutomationPeer?)CreatePeerForElement(overflowPresenter))?.GetProvider<IScrollProvider>();
	}

	/// <inheritdoc cref="IScrollProvider.HorizontallyScrollable"/>
	bool IScrollProvider.HorizontallyScrollable =>
		this.scrollProvider?.HorizontallyScrollable ?? false;

	/// <inheritdoc cref="IScrollProvider.HorizontalScrollPercent"/>
	double IScrollProvider.HorizontalScrollPercent =>
		this.scrollProvider?.HorizontalScrollPercent ?? -1;

	/// <inheritdoc cref="IScrollProvider.HorizontalViewSize"/>
	double IScrollProvider.HorizontalViewSize =>
		this.scrollProvider?.HorizontalViewSize ?? 100;

	/// <inheritdoc cref="IScrollProvider.VerticallyScrollable"/>
	bool IScrollProvider.VerticallyScrollable =>
		this.scrollProvider?.VerticallyScrollable ?? false;

	/// <inheritdoc cref="IScrollProvider.VerticalScrollPercent"/>
	double IScrollProvider.VerticalScrollPercent =>
		this.scrollProvider?.VerticalScrollPercent ?? -1;

	/// <inheritdoc cref="IScrollProvider.VerticalViewSize"/>
	double IScrollProvider.VerticalViewSize =>
		this.scrollProvider?.VerticalViewSize ?? 100;

	/// <inheritdoc cref="IScrollProvider.Scroll(ScrollAmount,ScrollAmount)"/>
	void IScrollProvider.Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount)
	{
		// Scroll requests are ignored, not rejected, when nothing can scroll.
		if (this.scrollProvider is null)
			return;

		this.scrollProvider.Scroll(horizontalAmount, verticalAmount);
	}

	/// <inheritdoc cref="IScrollProvider.SetScrollPercent(double,double)"/>
	void IScrollProvider.SetScrollPercent(double horizontalPercent, double verticalPercent)
	{
		if (this.scrollProvider is null)
			return;

		this.scrollProvider.SetScrollPercent(horizontalPercent, verticalPercent);
	}

	/// <summary>
	/// When implemented by a class, returns the <see cref="AutomationControlType"/>.
	/// </summary>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Pane;

	/// <summary>
	/// When implemented by a class, gets the automation identifier of the control that is represented by the associated automation peer.
	/// </summary>
	protected override string? GetAutomationIdCore() =>
		this.ResolveAutomationId(() => base.GetAutomationIdCore());

	/// <summary>
	/// When implemented by a class, gets the class name that is associated with the automation peer.
	/// </summary>
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <summary>
	/// When overridden in a derived class, gets the human-readable control type string.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "ribbon content";

	/// <summary>
	/// When implemented by a class, gets the name of the control that is represented by the associated automation peer.
	/// </summary>
	protected override string? GetNameCore() =>
		this.ResolveName(() => base.GetNameCore());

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
