namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Specifies how a value is rounded.
/// </summary>
public enum RoundMode
{
	/// <summary>Rounds only a value that is within a tiny tolerance of an integer, removing floating-point noise; other values are kept.</summary>
	Passive,
}
