namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies how a <see cref="Badge"/> is shown.
/// </summary>
public enum BadgeKind
{
	/// <summary>A dot when the badge has no content, otherwise its content.</summary>
	Default,

	/// <summary>A dot.</summary>
	Dot,

	/// <summary>The content.</summary>
	Content,
}
