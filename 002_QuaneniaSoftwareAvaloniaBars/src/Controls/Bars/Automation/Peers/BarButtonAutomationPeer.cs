using System.Collections.Generic;
using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
///   Exposes <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.Bars.BarButton" /> types to UI automation.
/// </summary>
public class BarButtonAutomationPeer : ButtonAutomationPeer
{
	/// <summary>
	///   Initializes a new instance of the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers.BarButtonAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">The owner control.</param>
	public BarButtonAutomationPeer(BarButton owner)
		: base(owner)
	{
	}

	protected override string GetAutomationIdCore()
	{
		// The base id is only a fallback, used after the owner's automation id, name and
		// non-default bar key are all empty.
		return this.ResolveAutomationId(base.GetAutomationIdCore);
	}

	protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
	{
		// Null reports no children, so the button's content is not exposed as separate automation
		// elements.
		return null;
	}

	protected override string GetClassNameCore()
	{
		return base.Owner.GetType().Name;
	}

	protected override string GetLocalizedControlTypeCore()
	{
		return "bar button";
	}

	protected override string GetNameCore()
	{
		return this.ResolveName(base.GetNameCore);
	}
}
