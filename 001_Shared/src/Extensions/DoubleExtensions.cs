using System;

namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Provides extension methods for <see cref="double"/> values.
/// </summary>
public static class DoubleExtensions
{
	private const double PassiveRoundTolerance = 1e-6;

	/// <summary>
	/// Clamps the value to the range 0 to 1.
	/// </summary>
	public static double ClampToPercentage(this double value) => value.ClampToRange(0, 1);

	/// <summary>
	/// Clamps the value so that it is not negative.
	/// </summary>
	public static double ClampToNonnegative(this double value) => Math.Max(0, value);

	/// <summary>
	/// Clamps the value to a range; <paramref name="minimum"/> wins if it exceeds <paramref name="maximum"/>.
	/// </summary>
	public static double ClampToRange(this double value, double minimum, double maximum) => Math.Max(minimum, Math.Min(maximum, value));

	/// <summary>
	/// Returns whether the value is zero or more (and not NaN).
	/// </summary>
	public static bool IsNonnegative(this double value) => value >= 0;

	/// <summary>
	/// Rounds the value to a number of fractional digits, midpoints away from zero.
	/// </summary>
	public static double Round(this double value, int digits) => Math.Round(value, digits, MidpointRounding.AwayFromZero);

	/// <summary>
	/// Rounds the value to an integer in the specified mode.
	/// </summary>
	public static double Round(this double value, RoundMode mode = RoundMode.Normal)
	{
		var rounded = Math.Round(value);
		return mode switch
		{
			RoundMode.Passive => Math.Abs(value - rounded) < PassiveRoundTolerance ? rounded : value,
			RoundMode.AwayFromZero => Math.Round(value, MidpointRounding.AwayFromZero),
			RoundMode.CeilingToEven => Math.Ceiling(value / 2) * 2,
			RoundMode.Normal => rounded,
			_ => throw new ArgumentOutOfRangeException(nameof(mode)),
		};
	}

	/// <summary>
	/// Rounds the value to the number of fractional digits in the specified mode.
	/// </summary>
	public static double Round(this double value, int digits, RoundMode mode)
	{
		var scale = Math.Pow(10, digits);
		return (value * scale).Round(mode) / scale;
	}

	/// <summary>
	/// Returns whether two values are equal within a tiny tolerance.
	/// </summary>
	public static bool IsCloseTo(this double value, double other)
		=> value == other || Math.Abs(value - other) < PassiveRoundTolerance * Math.Max(1, Math.Max(Math.Abs(value), Math.Abs(other)));
}
