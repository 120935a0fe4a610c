namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// Specifies how a <see cref="ComparisonConverter"/> compares the value.
/// </summary>
public enum ComparisonConverterOperator
{
	/// <summary>The value equals the compared value.</summary>
	Equal,

	/// <summary>The value does not equal the compared value.</summary>
	NotEqual,
}
