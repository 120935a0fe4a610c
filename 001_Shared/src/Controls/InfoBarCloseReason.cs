namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies why an <see cref="InfoBar"/> closes.
/// </summary>
public enum InfoBarCloseReason
{
	/// <summary>The user clicked the close button.</summary>
	CloseButton,

	/// <summary>Code closed it (e.g. set <c>IsOpen</c> to <see langword="false"/>).</summary>
	Programmatic,
}
