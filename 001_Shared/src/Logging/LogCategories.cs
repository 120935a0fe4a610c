namespace QuaneniaSoftware.Logging;

/// <summary>
/// Specifies the categories of log messages.
/// </summary>
public enum LogCategories
{
	/// <summary>Messages about controls.</summary>
	Controls,
}
