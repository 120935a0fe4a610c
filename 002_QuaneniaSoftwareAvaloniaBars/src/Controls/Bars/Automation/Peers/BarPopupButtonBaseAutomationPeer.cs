using System.Collections.Generic;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using Avalonia.Input.Raw;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes a <see cref="BarPopupButtonBase"/> to UI automation.
/// </summary>
public class BarPopupButtonBaseAutomationPeer : ControlAutomationPeer, IExpandCollapseProvider {

	/// <summary>
	/// Initializes a new instance of the <see cref="BarPopupButtonBaseAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="BarPopupButtonBase"/>.</param>
	public BarPopupButtonBaseAutomationPeer(BarPopupButtonBase owner) : base(owner) { }

	/// <summary>
	/// Hides all items in a selection container that have an ExpandCollapseState Property value of Expanded.
	/// </summary>
	void IExpandCollapseProvider.Collapse() {
		// Disabled buttons throw before the owner type is checked, for both Collapse and Expand.
		if (!IsEnabled())
			throw new ElementNotEnabledException();

        if (Owner is not BarPopupButtonBase popupButtonBase)
      return;

		// Collapse and Expand go through the button's Close and Open methods rather than setting
		// IsOpen directly.
		popupButtonBase.Close();
  }

	/// <summary>
	/// Displays all items in a selection container that have an ExpandCollapseState Property value of Collapsed.
	/// </summary>
	void IExpandCollapseProvider.Expand() {
		if (!IsEnabled())
			throw new ElementNotEnabledException();

        if (Owner is not BarPopupButtonBase popupButtonBase)
      return;

		popupButtonBase.Open();
	}

	/// <summary>
	/// Gets a value that indicates the state, expanded or collapsed, of the control.
	/// </summary>
	ExpandCollapseState IExpandCollapseProvider.ExpandCollapseState {
		get {
            // An owner of another type reports Collapsed.
            if (Owner is not BarPopupButtonBase button)
        return ExpandCollapseState.Collapsed;

			return button.IsOpen ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;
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
	internal void RaiseExpandCollapseStatePropertyChangedAutomationEvent(bool isOpen) {
		// Until automation peers are initialized, nothing is raised and the call is dropped, not
		// queued.
		if (!AutomationPeerExtensions.IsAutomationPeerInitialized)
      return;

    // The old value is inferred as the opposite of the new one, e.g. isOpen true reports Collapsed
    // to Expanded.
    RaisePropertyChangedEvent(ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
			isOpen ? ExpandCollapseState.Collapsed : ExpandCollapseState.Expanded,
			isOpen ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed);
	}

	/// <summary>
	/// Resets the cached children cache.
	/// </summary>
	internal void ResetChildrenCache() => RaiseChildrenChangedEvent();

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
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Button;

	/// <summary>
	/// Returns the string that uniquely identifies the <see cref="Avalonia.Automation.Automation.AutomationIdProperty" />. Overrides <see cref="AutomationPeer.GetAutomationIdCore" />.
	/// </summary>
	/// <returns>The string that identifies the element.</returns>
	protected override string GetAutomationIdCore() => AutomationPeerExtensions.ResolveAutomationId(this, base.GetAutomationIdCore);

	/// <summary>
	/// Called by <see cref="AutomationPeer.GetChildren" />.
	/// </summary>
	/// <returns>An element's child peers.</returns>
	protected override IReadOnlyList<AutomationPeer> GetChildrenCore() {
        // Here default is a null list, which means no children.
        if (Owner is not BarPopupButtonBase popupButtonBase)
      return default;

    // Only populate children whenever owner popup is open and contains any current items
    if (popupButtonBase.IsOpen && popupButtonBase.Items.Count > 0) {
			// Add children
			List<AutomationPeer> children = new List<AutomationPeer>(popupButtonBase.Items.Count);

			// Items without a realized container, or whose container yields no peer, are skipped.
			// The result can therefore be shorter than Items.Count; for example, 5 items with 3
			// realized containers give 3 children.
			for (int index = 0; index < popupButtonBase.Items.Count; index++) {
				if (popupButtonBase.ContainerFromIndex(index) is { } itemContainer
					&& ControlAutomationPeer.CreatePeerForElement(itemContainer) is { } itemAutomationPeer)
					children.Add(itemAutomationPeer);
			}

			// The list is rebuilt on every call. ResetChildrenCache only raises the
			// children-changed event so that clients query again.
			return children;
		}

		// A closed popup, or one with no items, exposes no children even if containers still
		// exist.
		return default;
	}

	/// <summary>
	/// Gets the class name for this <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>The class name.</returns>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <summary>
	/// Gets the string representing the name for the associated
	/// <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>
	/// The string that contains the label.
	/// </returns>
	protected override string GetNameCore() => AutomationPeerExtensions.ResolveName(this, base.GetNameCore);

}
