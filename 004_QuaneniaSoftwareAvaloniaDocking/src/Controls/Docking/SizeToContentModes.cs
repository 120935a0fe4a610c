namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>Where a window sizes to its content.</summary>
[System.Flags]
public enum SizeToContentModes
{
	/// <summary>Nowhere.</summary>
	None,
	/// <summary>When floating.</summary>
	Floating = 1,
}
