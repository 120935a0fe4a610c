using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers
{
	/// <summary>
	/// Represents the automation peer for the <see cref="UserPromptWindow"/> class.
	/// </summary>
	public class UserPromptWindowAutomationPeer : WindowAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UserPromptWindowAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The owner of the <see cref="UserPromptWindowAutomationPeer"/>.</param>
		public UserPromptWindowAutomationPeer(UserPromptWindow owner)
			: base(owner)
        {
		}

		/// <summary>
		/// Gets the class name that is associated with this UserPromptWindowAutomationPeer.
		/// </summary>
		protected override string GetClassNameCore() =>
			Owner.GetType().Name;
    }
}
