namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using System;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;

/// <summary>
/// Represents a toggle button with a check box appearance that can be used with a <see cref="Bar"/>, <see cref="Ribbon"/>, <see cref="BarMenu"/>, and related controls.
/// </summary>
public class BarCheckBox : BarToggleButton {
	///<inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() {
		// Returns a peer specific to the check box instead of the one inherited from
		// BarToggleButton.
		return new BarCheckBoxAutomationPeer(this);
	}

	/// <inheritdoc />
	protected override Type StyleKeyOverride => typeof(BarCheckBox);
}
