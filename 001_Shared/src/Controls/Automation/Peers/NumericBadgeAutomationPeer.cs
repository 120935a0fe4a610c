using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents a <see cref="BadgeAutomationPeer" /> implementation for <see cref="NumericBadge" /> controls.
/// </summary>
public class NumericBadgeAutomationPeer : BadgeAutomationPeer, IValueProvider
{
	/// <summary>
	/// Initializes a new instance of the <see cref="NumericBadgeAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">The owner.</param>
	public NumericBadgeAutomationPeer(NumericBadge owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets a value indicating whether the value of the control is read-only.
	/// </summary>
	public bool IsReadOnly => true;

	/// <summary>
	/// Sets the value of a control.
	/// </summary>
	/// <param name="value">The value to set.</param>
	void IValueProvider.SetValue(string value) => throw new InvalidOperationException();

	/// <summary>
	/// Gets the localized control type.
	/// </summary>
	/// <returns>The type.</returns>
	protected override string GetLocalizedControlTypeCore()
		=> "numeric badge";

	/// <summary>
	/// Gets the value.
	/// </summary>
	public string Value => ((NumericBadge)this.Owner).Count.ToString();
}
