using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents a <see cref="SelectingItemsControlAutomationPeer" /> implementation for <see cref="SegmentedBar" /> controls.
/// </summary>
public class SegmentedBarAutomationPeer : SelectingItemsControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SegmentedBarAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">The owner.</param>
	public SegmentedBarAutomationPeer(SegmentedBar owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the control type of the element that is associated with this object.
	/// </summary>
	/// <returns>The UIA type.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.List;

	/// <summary>
	/// Gets the UIA localized control type name for the type.
	/// </summary>
	/// <returns>The control name.</returns>
	protected override string GetLocalizedControlTypeCore()
		=> "segmented bar";
}
