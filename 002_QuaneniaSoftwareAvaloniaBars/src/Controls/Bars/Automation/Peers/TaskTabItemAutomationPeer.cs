namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using System;
using System.Collections.Generic;
using System.Linq;

using global::Avalonia.Automation.Peers;

/// <summary>
/// Represents an automation peer of <see cref="TaskTabItem"/>.
/// </summary>
public class TaskTabItemAutomationPeer : ListItemAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="TaskTabItemAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The element associated with this automation peer.</param>
	public TaskTabItemAutomationPeer(TaskTabItem owner) : base(owner)
	{
	}

	/// <inheritdoc/>
	protected override string? GetAutomationIdCore() =>
		this.ResolveAutomationId(() => base.GetAutomationIdCore());

	/// <inheritdoc/>
	protected override IReadOnlyList<AutomationPeer>? GetChildrenCore() => null;

	/// <inheritdoc/>
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <inheritdoc/>
	protected override string GetLocalizedControlTypeCore() => "task tab";

	/// <inheritdoc/>
	protected override string? GetNameCore() =>
		this.ResolveName(() => base.GetNameCore());
}
