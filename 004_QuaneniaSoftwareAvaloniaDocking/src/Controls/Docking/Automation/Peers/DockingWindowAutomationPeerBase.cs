using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Automation.Provider;

#pragma warning disable 1591 // Ignore missing XML comments

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers
{
	/// <summary>
	/// Provides a base class for docking window peers.
	/// </summary>
	public abstract class DockingWindowAutomationPeerBase : ContentControlAutomationPeer, IInvokeProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DockingWindowAutomationPeerBase"/> class.
		/// </summary>
		/// <param name="owner">The owner <see cref="DockingWindow"/>.</param>
		protected DockingWindowAutomationPeerBase(DockingWindow owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Invoking activates the window only when it belongs to a dock site. A window with no
		/// DockSite is left as is and no error is raised.
		/// </summary>
		void IInvokeProvider.Invoke()
		{
			// Raise the ElementNotEnabledException if the peer is not in an enabled state
			if (!this.IsEnabled())
				throw new ElementNotEnabledException();
			if (this.Owner is DockingWindow dockingWindow && dockingWindow.DockSite != null)
				dockingWindow.Activate(true);
		}

		/// <summary>
		/// Gets the control type for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The control type.</returns>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.Pane;
		}

		/// <summary>
		/// Gets the class name for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The class name.</returns>
		protected override string GetClassNameCore()
		{
			return Owner.GetType().Name;
		}

		/// <summary>
		/// Gets the text label of the <see cref="DockingWindow"/> that is associated with this peer.
		/// </summary>
		/// <returns>The text label.</returns>
		protected override string? GetNameCore()
		{
			// A null or empty Title falls back to the base name, so an untitled window still gets
			// a label.
			var title = this.Owner is DockingWindow dockingWindow
				? dockingWindow.Title
				: null;
			if (string.IsNullOrEmpty(title))
				return base.GetNameCore();
			return title;
		}
	}
}
