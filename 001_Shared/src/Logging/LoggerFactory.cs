namespace QuaneniaSoftware.Logging;

/// <summary>
/// Creates <see cref="Logger"/> instances.
/// </summary>
public sealed class LoggerFactory
{
	private LoggerFactory() { }

	/// <summary>
	/// Gets the default factory.
	/// </summary>
	public static LoggerFactory DefaultInstance { get; } = new();

	/// <summary>
	/// Creates a logger of the <see cref="LogCategories.Controls"/> category for the type <typeparamref name="T"/>.
	/// </summary>
	/// <typeparam name="T">The type whose messages are logged.</typeparam>
	/// <returns>The logger.</returns>
	public Logger CreateLogger<T>() => Logger.Get(LogCategories.Controls, typeof(T), typeof(T).Name);
}
