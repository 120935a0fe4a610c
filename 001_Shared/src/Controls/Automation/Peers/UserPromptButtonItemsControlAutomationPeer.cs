using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers
{
	/// <summary>
	/// Represents the automation peer for the <see cref="UserPromptButtonItemsControl"/> control.
	/// </summary>
	public class UserPromptButtonItemsControlAutomationPeer : ItemsControlAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UserPromptButtonItemsControlAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The <see cref="UserPromptButtonItemsControl"/> to create the peer for.</param>
		public UserPromptButtonItemsControlAutomationPeer(UserPromptButtonItemsControl owner)
			: base(owner)
		{
		}

		
		/// <summary>
		/// Gets the localized control type that is associated with this UserPromptButtonItemsControlAutomationPeer.
		/// </summary>
		protected override string GetLocalizedControlTypeCore() =>
			"buttons";
	}
}
