namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the severity of an <see cref="InfoBar"/>.
/// </summary>
public enum InfoBarSeverity
{
	/// <summary>Informational.</summary>
	Information,

	/// <summary>A success.</summary>
	Success,

	/// <summary>A warning.</summary>
	Warning,

	/// <summary>An error.</summary>
	Error,
}
