using System;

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
	public Logger CreateLogger<T>() => this.CreateLogger(typeof(T));

	/// <summary>
	/// Creates a logger of the <see cref="LogCategories.Controls"/> category for the type.
	/// </summary>
	public Logger CreateLogger(Type type) => Logger.Get(LogCategories.Controls, type, type.Name);

	/// <summary>
	/// Creates a logger of the <see cref="LogCategories.Controls"/> category with the name.
	/// </summary>
	public Logger CreateLogger(string name) => Logger.Get(LogCategories.Controls, typeof(LoggerFactory), name);
}
