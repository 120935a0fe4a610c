using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Input {
	/// <summary>
	/// Provides helper methods for use when invoking <see cref="ICommand" />s.
	/// </summary>
	internal abstract class CommandHelper {

		/// <summary>
		/// Determines whether the specified command can be executed.
		/// </summary>
		/// <param name="command">
		/// The <see cref="ICommand" /> to check.
		/// </param>
		/// <param name="commandParameter">
		/// The command parameter to pass.
		/// </param>
		/// <returns>
		/// <see langword="true" /> if the specified command can be executed; otherwise, <see langword="false" />.
		/// </returns>
		public static bool CanExecute(ICommand command, object commandParameter) {
			// Check if the command can execute
			return (command?.CanExecute(commandParameter) ?? true);
		}
		
		/// <summary>
		/// Executes the specified command.
		/// </summary>
		/// <param name="command">
		/// The <see cref="ICommand" /> to use.
		/// </param>
		/// <param name="commandParameter">
		/// The command parameter to pass.
		/// </param>
		/// <param name="operation">
		/// The <see cref="CommandOperation" /> to perform.
		/// </param>
		/// <returns>
		/// <see langword="true" /> if the command succeeds; otherwise, <see langword="false" />.
		/// </returns>
		public static bool Invoke(ICommand command, object commandParameter, CommandOperation operation) {
			// A null command returns false here, while CanExecute above treats a null command as
			// executable.
			if (command != null) {
				// Check if the command can execute
				if (command.CanExecute(commandParameter)) {
					// Check if the command can preview
					if (operation == CommandOperation.Preview) {
						// Preview needs an IPreviewableCommand. A plain ICommand falls through and
						// returns false without running Execute.
						if (command is IPreviewableCommand previewableCommand) {
							previewableCommand.Preview(commandParameter);
							return true;
						}
					}
					else if (operation == CommandOperation.CancelPreview) {
						// CancelPreview has the same rule as Preview: without IPreviewableCommand
						// nothing runs and the result is false.
						if (command is IPreviewableCommand previewableCommand) {
							previewableCommand.CancelPreview(commandParameter);
							return true;
						}
					}
					else if (operation == CommandOperation.Execute) {
						// Only the Execute operation reaches ICommand.Execute. Any other operation
						// value returns false.
						command.Execute(commandParameter);
						return true;
					}
				}
			}

			// Nothing was performed
			return false;
		}
		
	}
}
