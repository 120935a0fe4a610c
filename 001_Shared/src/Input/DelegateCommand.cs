using System;
using System.Globalization;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// An <see cref="ICommand"/> that calls delegates to execute and to query whether it can execute.
/// </summary>
/// <typeparam name="T">The type of the command parameter.</typeparam>
public class DelegateCommand<T> : ICommand {
	private readonly Action<T> _execute;
	private readonly Func<T, bool>? _canExecute;

	/// <summary>
	/// Initializes a new instance of the <see cref="DelegateCommand{T}"/> class.
	/// </summary>
	/// <param name="execute">The action run when the command executes.</param>
	/// <param name="canExecute">The function that returns whether the command can execute; <c>null</c> means always.</param>
	public DelegateCommand(Action<T> execute, Func<T, bool>? canExecute = null) {
		_execute = execute ?? throw new ArgumentNullException(nameof(execute));
		_canExecute = canExecute;
	}

	/// <inheritdoc/>
	public event EventHandler? CanExecuteChanged;

	/// <inheritdoc/>
	public bool CanExecute(object? parameter) => _canExecute?.Invoke(ConvertParameter(parameter)) ?? true;

	/// <inheritdoc/>
	public void Execute(object? parameter) => _execute(ConvertParameter(parameter));

	/// <summary>
	/// Raises the <see cref="CanExecuteChanged"/> event.
	/// </summary>
	public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

	/// <summary>
	/// Converts a command parameter to <typeparamref name="T"/>; strings (as set in XAML) are parsed, anything else gives the default value.
	/// </summary>
	private static T ConvertParameter(object? parameter) {
		if (parameter is T value)
			return value;

		var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
		if (parameter is string text) {
			if (type.IsEnum && Enum.TryParse(type, text, true, out var enumValue))
				return (T)enumValue!;
			if (typeof(IConvertible).IsAssignableFrom(type) && !type.IsEnum) {
				try {
					return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
				} catch (Exception ex) when (ex is FormatException or OverflowException) {
				}
			}
		}
		return default!;
	}
}
