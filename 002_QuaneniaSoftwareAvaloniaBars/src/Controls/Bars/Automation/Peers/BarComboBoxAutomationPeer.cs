using System.Collections.Generic;
using System.Linq;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using QuaneniaSoftware.UI.Avalonia;
using Avalonia.Input.Raw;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes a <see cref="BarComboBox"/> to UI automation.
/// </summary>
public class BarComboBoxAutomationPeer : BarGalleryBaseAutomationPeer, IExpandCollapseProvider, IValueProvider {

	/// <summary>
	/// Gets a value indicating whether the value of the control is read-only.
	/// </summary>
	public bool IsReadOnly => (Owner as BarComboBox)?.IsReadOnly == true;

	/// <summary>
	/// Initializes a new instance of the <see cref="BarComboBoxAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="BarComboBox"/>.</param>
	public BarComboBoxAutomationPeer(BarComboBox owner) : base(owner) { }

	/// <summary>
	/// Hides all items in a selection container that have an ExpandCollapseState Property value of Expanded.
	/// </summary>
	void IExpandCollapseProvider.Collapse() {
		// Disabled controls throw instead of ignoring the request, and this check runs before the
		// owner type is examined.
		if (!IsEnabled())
			throw new ElementNotEnabledException();

		if (Owner is not BarComboBox comboBox)
      return;

		comboBox.IsPopupOpen = false;
  }

	/// <summary>
	/// Displays all items in a selection container that have an ExpandCollapseState Property value of Collapsed.
	/// </summary>
	void IExpandCollapseProvider.Expand() {
		if (!IsEnabled())
			throw new ElementNotEnabledException();

		if (Owner is BarComboBox comboBox)
			comboBox.IsPopupOpen = true;
	}

	/// <summary>
	/// Gets a value that indicates the state, expanded or collapsed, of the control.
	/// </summary>
	ExpandCollapseState IExpandCollapseProvider.ExpandCollapseState {
		get {
			// Any owner that is not a BarComboBox, and any popup state other than open, reports
			// Collapsed.
			if ((Owner as BarComboBox)?.IsPopupOpen == true)
      return ExpandCollapseState.Expanded;

    return ExpandCollapseState.Collapsed;
		}
	}

	/// <summary>
	/// Gets a value that indicates whether the UI Automation provider initiates a menu or shows a menu when it is expanded.
	/// </summary>
	bool IExpandCollapseProvider.ShowsMenu => true;

	/// <summary>
	/// Raises the event that notifies listeners of property changes
	/// that involve expand/collapse status.
	/// </summary>
	internal void RaiseExpandCollapseStatePropertyChangedAutomationEvent(bool isPopupOpen) {
		// Until automation peers are initialized, nothing is raised and the call is dropped, not
		// queued.
		if (!AutomationPeerExtensions.IsAutomationPeerInitialized)
      return;

    // The old value is taken as the opposite of the new one: opening reports Collapsed to
    // Expanded, closing reports Expanded to Collapsed.
    RaisePropertyChangedEvent(ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
			isPopupOpen ? ExpandCollapseState.Collapsed : ExpandCollapseState.Expanded,
			isPopupOpen ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed);
	}

	/// <summary>
	/// Called by <see cref="AutomationPeer.GetChildren" />.
	/// </summary>
	/// <returns>An element's child peers.</returns>
	protected override IReadOnlyList<AutomationPeer> GetChildrenCore() {
		// The base result may be null. ToList copies it into a mutable list so the drop-down
		// button can be appended without altering the base result.
		var children = base.GetChildrenCore()?.ToList();

		// Add the dropdown button
		if (Owner is BarComboBox comboBox) {
			var dropDownButton = comboBox.DropDownButton;
			// A hidden drop-down button is left out of the automation tree.
			if (dropDownButton?.IsVisible == true) {
				if (ControlAutomationPeer.CreatePeerForElement(dropDownButton) is { } automationPeer) {
					// A list is created only when there is a peer to add, so a combo box with no
					// base children and no visible button still returns null.
					children ??= [];
					children.Add(automationPeer);
				}
			}
		}

		return children;
	}

	/// <summary>
	/// When overridden in a derived class, is called by
	/// <see cref="AutomationPeer.GetAutomationControlType" />
	/// .
	/// </summary>
	/// <returns>
	/// The <see cref="AutomationControlType" />
	/// that is returned by <see cref="AutomationPeer.GetAutomationControlType" />
	/// .
	/// </returns>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.ComboBox;

	/// <summary>
	/// Gets the value that represents the type of control for the associated <see cref="BarComboBox"/>.
	/// </summary>
	protected override string GetLocalizedControlTypeCore() => "bar combobox";

	/// <summary>
	/// Sets the value of the control.
	/// </summary>
	/// <param name="value">The desired value.</param>
	public void SetValue(string value) {
		if (Owner is BarComboBox comboBox) {
			// Text is set before CommitText runs, so the commit acts on the new value.
			comboBox.Text = value;
			comboBox.CommitText();
		}
	}

	/// <summary>
	/// Gets the value of the control.
	/// </summary>
	public string Value => (Owner as BarComboBox)?.Text ?? default;

}
