namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies what an <see cref="AvatarGroup"/> does with the items that do not fit.
/// </summary>
public enum AvatarGroupOverflowKind
{
	/// <summary>The items do not overflow.</summary>
	None,

	/// <summary>The items overflow into a popup.</summary>
	Popup,
}
