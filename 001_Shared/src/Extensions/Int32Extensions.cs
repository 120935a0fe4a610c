namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Provides extension methods for <see cref="int"/>.
/// </summary>
public static class Int32Extensions
{
	/// <summary>
	/// Returns whether the value is greater than zero.
	/// </summary>
	public static bool IsPositive(this int value) => value > 0;
}
