using Avalonia.Automation.Peers;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers
{
	/// <summary>
	/// Represents the automation peer for the <see cref="WindowControl"/> control.
	/// </summary>
	public class WindowControlAutomationPeer : ContentControlAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WindowControlAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The <see cref="WindowControl"/> to create the peer for.</param>
		public WindowControlAutomationPeer(WindowControl owner)
			: base(owner)
        {
		}

		/// <summary>
		/// Gets the AutomationControlType for the peer.
		/// </summary>
		/// <returns>The <see cref="AutomationControlType"/> for the peer.</returns>
		protected override AutomationControlType GetAutomationControlTypeCore() =>
			AutomationControlType.Window;

		  
		/// <summary>
		/// Gets the class name that is associated with this WindowControlAutomationPeer.
		/// </summary>
		protected override string GetClassNameCore() =>
			Owner.GetType().Name;

		/// <summary>
		/// Gets the localized control type that is associated with this WindowControlAutomationPeer.
		/// </summary>
		protected override string GetLocalizedControlTypeCore() => 
			"windowcontrol";

		/// <summary>
		/// Gets the name that is associated with this WindowControlAutomationPeer, which is the window title when one is set.
		/// </summary>
		/// <returns>The name of the peer.</returns>
		protected override string? GetNameCore() =>
			(Owner as WindowControl)?.Title is { } title && !string.IsNullOrEmpty(title) ?
				title :
				base.GetNameCore();
    }
}
