using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Automation.Provider;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers
{
	/// <summary>
	/// Represents the automation peer for the <see cref="UserPromptControl"/> control.
	/// </summary>
	public class UserPromptControlAutomationPeer : ControlAutomationPeer, IExpandCollapseProvider, IToggleProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UserPromptControlAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The <see cref="UserPromptControl"/> to create the peer for.</param>
		public UserPromptControlAutomationPeer(UserPromptControl owner) 
			: base(owner)
		{
		}
	
		/// <summary>
		/// Collapses the UserPromptControl.
		/// </summary>
		/// <exception cref="ElementNotEnabledException">If the control is not in an enabled state.</exception>
		public void Collapse()
		{
			// Checked before touching the owner, so a disabled prompt throws and keeps its
			// IsExpanded value.
			if (!IsEnabled())
				throw new ElementNotEnabledException();

			// Does nothing if the owner is not a UserPromptControl. GetProviderCore offers this
			// pattern only when CanExpand is true, but this method does not check CanExpand
			// itself.
			if (Owner is UserPromptControl self)
				self.IsExpanded = false;
		}

		/// <summary>
		/// Expands the UserPromptControl.
		/// </summary>
		/// <exception cref="ElementNotEnabledException">If the control is not in an enabled state.</exception>
		public void Expand()
		{
			if (!IsEnabled())
				throw new ElementNotEnabledException();

			if (Owner is UserPromptControl self)
				self.IsExpanded = true;
		}

		/// <summary>
		/// Gets the expand/collapse state of the UserPromptControl.
		/// </summary>
		public ExpandCollapseState ExpandCollapseState
        {
			// Falls back to Collapsed for a foreign owner, while ToggleState reports Indeterminate
			// in that case.
			get =>
				Owner is UserPromptControl self ?
					(self.IsExpanded ?
						ExpandCollapseState.Expanded :
						ExpandCollapseState.Collapsed) :
					ExpandCollapseState.Collapsed;
		}

		/// <summary>
		/// Gets a value indicating whether a menu is displayed when the UserPromptControl is expanded.
		/// </summary>
		bool IExpandCollapseProvider.ShowsMenu => false;

		/// <summary>
		/// Toggles the state of the UserPromptControl. 
		/// </summary>
		/// <exception cref="ElementNotEnabledException">If the control is not in an enabled state.</exception>
		public void Toggle()
		{
			// Same enabled rule as Expand and Collapse: a disabled prompt throws and IsChecked
			// stays unchanged.
			if (!IsEnabled())
				throw new ElementNotEnabledException();

			// Flips IsChecked between true and false, so this peer never produces an indeterminate
			// state. GetProviderCore hides the toggle pattern unless HasCheckBoxContent is true.
			if (Owner is UserPromptControl self)
				self.IsChecked = !self.IsChecked;
		}

		/// <summary>
		/// Gets the toggle state of the UserPromptControl.
		/// </summary>
		public ToggleState ToggleState =>
			Owner is UserPromptControl self ?
				(self.IsChecked ?
					ToggleState.On :
					ToggleState.Off) :
				ToggleState.Indeterminate;

		/// <summary>
		/// Gets the AutomationControlType for the peer.
		/// </summary>
		/// <returns>The <see cref="AutomationControlType"/> for the peer.</returns>
		protected override AutomationControlType GetAutomationControlTypeCore() =>
			AutomationControlType.Pane;

		/// <summary>
		/// Gets the class name that is associated with this UserPromptControlAutomationPeer.
		/// </summary>
		protected override string GetClassNameCore() =>
			Owner.GetType().Name;

		/// <summary>
		/// Gets the localized control type that is associated with this UserPromptControlAutomationPeer.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
		protected override string GetLocalizedControlTypeCore() =>
            "user prompt control";

        /// <summary>
		/// Returns the object that supports the specified control peer pattern.
		/// </summary>
		/// <param name="providerType">Pattern interface type.</param>
		/// <returns>The object that supports the specified pattern, or null if unsupported.</returns>
		protected override object? GetProviderCore(System.Type providerType) =>
			(Owner is UserPromptControl self) &&
				((providerType == typeof(IExpandCollapseProvider) && !self.CanExpand) ||
					(providerType == typeof(IToggleProvider) && !self.HasCheckBoxContent)) ?
						null :
						base.GetProviderCore(providerType);
    }
}
