namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Specifies how a value is rounded.
/// </summary>
public enum RoundMode
{
	/// <summary>Rounds only a value that is within a tiny tolerance of an integer, removing floating-point noise; other values are kept.</summary>
	Passive,

	/// <summary>Rounds to the nearest integer; a value midway between two integers goes away from zero.</summary>
	AwayFromZero,

	/// <summary>Rounds up to the next even integer.</summary>
	CeilingToEven,

	/// <summary>Rounds to the nearest value; a value midway goes to the even one.</summary>
	Normal,

	/// <summary>The same as <see cref="Normal"/>.</summary>
	Round = Normal,
}
