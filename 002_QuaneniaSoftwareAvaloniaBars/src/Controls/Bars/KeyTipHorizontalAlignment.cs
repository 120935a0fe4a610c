namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies the horizontal alignment of a key tip relative to its target.
/// </summary>
public enum KeyTipHorizontalAlignment
{
	/// <summary>The center of the key tip at the center of the target.</summary>
	KeyTipCenterAtTargetCenter,

	/// <summary>The center of the key tip at the left of the target.</summary>
	KeyTipCenterAtTargetLeft,

	/// <summary>The center of the key tip at the right of the target.</summary>
	KeyTipCenterAtTargetRight,

	/// <summary>The left of the key tip at the center of the target.</summary>
	KeyTipLeftAtTargetCenter,

	/// <summary>The left of the key tip at the left of the target.</summary>
	KeyTipLeftAtTargetLeft,

	/// <summary>The left of the key tip at the right of the target.</summary>
	KeyTipLeftAtTargetRight,

	/// <summary>The right of the key tip at the center of the target.</summary>
	KeyTipRightAtTargetCenter,

	/// <summary>The right of the key tip at the left of the target.</summary>
	KeyTipRightAtTargetLeft,

	/// <summary>The right of the key tip at the right of the target.</summary>
	KeyTipRightAtTargetRight,
}
