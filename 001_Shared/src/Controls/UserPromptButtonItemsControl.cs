using System;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
	/// <summary>
	/// Represents a list of commonly used buttons for the <see cref="UserPromptControl"/> control.
	/// </summary>
	[ToolboxItem(false)]
	public class UserPromptButtonItemsControl : ItemsControl
	{
		/// <summary>
		/// Only buttons without a command are wired to the prompt. An existing CommandParameter is
		/// kept; otherwise the button's ButtonResult becomes the value written to Result.
		/// </summary>
		private void PrepareButton(Control container, object? item) {
			if (container is Button button) {
				if ((button.Command == null) && (TemplatedParent is UserPromptControl promptControl)) {
					if (button.CommandParameter == null) button.CommandParameter = UserPromptControl.GetButtonResult(button);

					button.Command = promptControl.SetResultCommand;
				}
			}
		}
		/// <summary>
		/// Undoes only what PrepareButton added. The command is cleared only when it is this
		/// prompt's SetResultCommand. The parameter is cleared only when it still parses to the
		/// button's own ButtonResult, so values set by the caller survive recycling.
		/// </summary>
		private void ClearButton(Control container, object? item) {
			if (container is Button button) {
				if ((TemplatedParent is UserPromptControl promptControl) && (button.Command == promptControl.SetResultCommand)) {
					button.Command = null;
					if ((Enum.TryParse(button.CommandParameter?.ToString(), out MessageBoxResult result)) && (result == UserPromptControl.GetButtonResult(button))) {
						button.CommandParameter = null;
					}
				}
			}
		}
		protected override void ClearContainerForItemOverride(Control container) {
			ClearButton(container, container.DataContext);
			base.ClearContainerForItemOverride(container);
		}
		/// <summary>
		/// Creates a container for the item.
		/// </summary>
		/// <remarks>If overriding, return an instance of your custom container.</remarks>
		/// <returns>An instance of the container to use.</returns>
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
			return new Button();
		}
		/// <summary>
		/// Items that already are Buttons serve as their own containers; any other item gets a new
		/// Button.
		/// </summary>
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
			return NeedsContainer<Button>(item, out recycleKey);
		}
		/// <summary>
		/// Creates the <see cref="AutomationPeer"/> (<see href="https://learn.microsoft.com/dotnet/api/system.windows.automation.peers.automationpeer">System.Windows.Automation.Peers.AutomationPeer</see>) for the <see cref="UserPromptButtonItemsControl"/>.
		/// </summary>
		/// <returns>The <see cref="AutomationPeer"/> (<see href="https://learn.microsoft.com/dotnet/api/system.windows.automation.peers.automationpeer">System.Windows.Automation.Peers.AutomationPeer</see>) for the <see cref="UserPromptButtonItemsControl"/>.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new UserPromptButtonItemsControlAutomationPeer(this);
		}
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
			PrepareButton(container, item);
			base.PrepareContainerForItemOverride(container, item, index);
		}
	}
}
