namespace QuaneniaSoftware.UI.Avalonia.Controls;

using global::Avalonia;
using global::Avalonia.Interactivity;

/// <summary>
/// Provides event data for an <see cref="InfoBar.Closing"/> event.
/// </summary>
public class InfoBarClosingEventArgs : CancelRoutedEventArgs {
	/// <summary>
	/// Gets the reason the <see cref="PopupInfoBar"/> closed.
	/// </summary>
	public InfoBarCloseReason Reason { get; }

	/// <summary>
	/// Initializes a new instance of the <see cref="InfoBarClosingEventArgs"/> class.
	/// </summary>
	/// <param name="reason">The <see cref="InfoBarCloseReason"/> enumeration value that specifies the reason the <see cref="PopupInfoBar"/> closed.</param>
	public InfoBarClosingEventArgs(InfoBarCloseReason reason) {
		// Reason is set only here and has no setter, so handlers can cancel the close but cannot
		// change why it happened.
		this.Reason = reason;
	}
}
