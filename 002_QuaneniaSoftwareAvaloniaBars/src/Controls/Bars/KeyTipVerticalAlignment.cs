namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies the vertical alignment of a key tip relative to its target.
/// </summary>
public enum KeyTipVerticalAlignment
{
	/// <summary>The bottom of the key tip at the bottom of the target.</summary>
	KeyTipBottomAtTargetBottom,

	/// <summary>The bottom of the key tip at the center of the target.</summary>
	KeyTipBottomAtTargetCenter,

	/// <summary>The bottom of the key tip at the top of the target.</summary>
	KeyTipBottomAtTargetTop,

	/// <summary>The center of the key tip at the bottom of the target.</summary>
	KeyTipCenterAtTargetBottom,

	/// <summary>The center of the key tip at the center of the target.</summary>
	KeyTipCenterAtTargetCenter,

	/// <summary>The center of the key tip at the top of the target.</summary>
	KeyTipCenterAtTargetTop,

	/// <summary>The top of the key tip at the bottom of the target.</summary>
	KeyTipTopAtTargetBottom,

	/// <summary>The top of the key tip at the center of the target.</summary>
	KeyTipTopAtTargetCenter,

	/// <summary>The top of the key tip at the top of the target.</summary>
	KeyTipTopAtTargetTop,
}
