using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Automation.Provider;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents the automation peer for the <see cref="SettingsExpander"/> control.
/// </summary>
public class SettingsExpanderAutomationPeer : ItemsControlAutomationPeer, IExpandCollapseProvider
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SettingsExpanderAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="SettingsExpander"/> to create the peer for.</param>
	public SettingsExpanderAutomationPeer(SettingsExpander owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Collapses the <see cref="SettingsExpander"/>.
	/// </summary>
	/// <exception cref="ElementNotEnabledException">If the control is not in an enabled state.</exception>
	public void Collapse()
	{
		// Checked before touching the owner, so a disabled expander throws
		// ElementNotEnabledException and its IsExpanded value stays unchanged.
		if (!IsEnabled())
			throw new ElementNotEnabledException();

		// If the owner is not a SettingsExpander, this call does nothing instead of throwing.
		if (Owner is SettingsExpander self)
			self.IsExpanded = false;
	}

	/// <summary>
	/// Expands the <see cref="SettingsExpander"/>.
	/// </summary>
	/// <exception cref="ElementNotEnabledException">If the control is not in an enabled state.</exception>
	public void Expand()
	{
		if (!IsEnabled())
			throw new ElementNotEnabledException();

		if (Owner is SettingsExpander self)
			self.IsExpanded = true;
	}

	/// <summary>
	/// Gets the parent SettingsExpander's expand/collapse state.
	/// </summary>
	public ExpandCollapseState ExpandCollapseState
	{
		// Reports Collapsed when the owner is not a SettingsExpander, so clients always get either
		// Expanded or Collapsed.
		get =>
			Owner is SettingsExpander self
				? (self.IsExpanded ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed)
				: ExpandCollapseState.Collapsed;
	}

	/// <summary>
	/// Gets whether a menu shows when the SettingsExpander is expanded.
	/// </summary>
	bool IExpandCollapseProvider.ShowsMenu => false;

	/// <summary>
	/// Gets the AutomationControlType for the peer (Group).
	/// </summary>
	/// <returns>The <see cref="AutomationControlType"/> for the peer.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore() =>
		AutomationControlType.Group;

	/// <summary>
	/// Gets the localized control type that is associated with this SettingsExpanderAutomationPeer.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() =>
		"settings expander";
}
