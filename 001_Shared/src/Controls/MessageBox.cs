namespace QuaneniaSoftware.UI.Avalonia.Controls;

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Layout;
using global::Avalonia.Media;
using global::Avalonia.Threading;
using System;
using System.Threading.Tasks;

/// <summary>
/// Provides a <see cref="MessageBox"/> which is equivalent to the one in Avalonia 11.2+.
/// </summary>
/// <remarks>It may be deprecated in the future.</remarks>
public abstract class MessageBox {
	/// <summary>
	/// Starts as a no-op delegate so it is never null and can be invoked without a check.
	/// Registered callbacks are appended with +=, run in registration order, and are never removed.
	/// </summary>
	private static Action<UserPromptBuilder> globalConfigureCallback = static c => { };
	/// <summary>
	/// Wrapping lets long messages grow in height rather than widening the box.
	/// </summary>
	private static TextBlock CreateMessageTextBlock(string messageBoxText) => new() { Text = messageBoxText, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 10, 0) };

	/// <summary>
	/// Show a <see cref="MessageBox"/>,
	/// which will be centered on the same <see cref="Window"/> which the transform happens to occur in,
	/// with the specified title, buttons, icon and default result.
	/// </summary>
	/// <param name="owner">The owner Window, which the message box will be centered on top of.</param>
	/// <param name="messageBoxText">A <see cref="string"/> that specifies the text to display.</param>
	/// <param name="caption">A <see cref="string" /> that specifies the title bar caption to display.</param>
	/// <param name="button">A <see cref="MessageBoxButtons"/> value that specifies which button or buttons to display.</param>
	/// <param name="image">A <see cref="MessageBoxImage"/> value that specifies the icon to display.</param>
	/// <param name="defaultResult">A <see cref="MessageBoxResult"/> value that specifies the default result of the messagebox.</param>
	private static async Task<MessageBoxResult> ShowCore(TopLevel owner, string messageBoxText, string? caption = null, MessageBoxButtons button = MessageBoxButtons.OK, MessageBoxImage image = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None, Action<UserPromptBuilder>? configure = null) {
		// Every call gets a fresh builder, so settings from one message box never carry over to
		// the next.
		UserPromptBuilder builder = UserPromptBuilder.Configure();
		// Global callbacks run before any of the chained settings below are applied to the
		// builder.
		globalConfigureCallback(builder);
		// The per-call configure callback is handed to AfterInitialize rather than invoked here,
		// unlike the global callbacks above.
		return await builder.AfterInitialize(configure)
			.WithOwner(owner)
			.WithTitle(caption)
			.WithStatusIcon(image)
			.WithContent(CreateMessageTextBlock(messageBoxText))
			.WithStandardButtons(button)
			.WithDefaultResult(defaultResult)
			.WithAutoSize(true, 400)
			.Show()
			;
	}

	/// <summary>
	/// Registers a callback to configure a <see cref="UserPromptBuilder"/> for any <see cref="MessageBox"/> that is shown.
	/// </summary>
	public static void RegisterGlobalBuilderConfigureCallback(Action<UserPromptBuilder> callback) => globalConfigureCallback += callback;

	/// <summary>
	/// Show a <see cref="MessageBox"/>,
	/// with the specified title, buttons, icon and default result.
	/// </summary>
	/// <param name="messageBoxText">A <see cref="string"/> that specifies the text to display.</param>
	/// <param name="caption">A <see cref="string" /> that specifies the title bar caption to display.</param>
	/// <param name="button">A <see cref="MessageBoxButtons"/> value that specifies which button or buttons to display.</param>
	/// <param name="image">A <see cref="MessageBoxImage"/> value that specifies the icon to display.</param>
	/// <param name="defaultResult">A <see cref="MessageBoxResult"/> value that specifies the default result of the messagebox.</param>
	public static Task<MessageBoxResult> Show(string messageBoxText, string? caption = null, MessageBoxButtons button = MessageBoxButtons.OK, MessageBoxImage image = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None, Action<UserPromptBuilder>? configure = null)
		=> ShowCore(null!, messageBoxText, caption, button, image, defaultResult, configure);

	/// <summary>
	/// Show a <see cref="MessageBox"/>,
	/// which will be centered on the same <see cref="Window"/> which the transform happens to occur in,
	/// with the specified title, buttons, icon and default result.
	/// </summary>
	/// <param name="owner">The owner Window, which the message box will be centered on top of.</param>
	/// <param name="messageBoxText">A <see cref="string"/> that specifies the text to display.</param>
	/// <param name="caption">A <see cref="string" /> that specifies the title bar caption to display.</param>
	/// <param name="button">A <see cref="MessageBoxButtons"/> value that specifies which button or buttons to display.</param>
	/// <param name="image">A <see cref="MessageBoxImage"/> value that specifies the icon to display.</param>
	/// <param name="defaultResult">A <see cref="MessageBoxResult"/> value that specifies the default result of the messagebox.</param>
	public static Task<MessageBoxResult> Show(TopLevel owner, string messageBoxText, string? caption = null, MessageBoxButtons button = MessageBoxButtons.OK, MessageBoxImage image = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None, Action<UserPromptBuilder>? configure = null)
		=> ShowCore(owner, messageBoxText, caption, button, image, defaultResult, configure);
}
