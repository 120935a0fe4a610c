namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>Why a window closes.</summary>
public enum CloseOptions
{
	/// <summary>No particular reason.</summary>
	Default,
	/// <summary>The user closed it.</summary>
	UserInitiated,
	/// <summary>Code closed it.</summary>
	Programmatic,
	/// <summary>The window is discarded from the site.</summary>
	Discard,
}
