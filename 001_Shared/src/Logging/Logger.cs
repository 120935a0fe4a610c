using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Avalonia.Logging;
using AvaloniaLogger = Avalonia.Logging.Logger;

namespace QuaneniaSoftware.Logging;

/// <summary>
/// Writes log messages through Avalonia's logging sink.
/// </summary>
public sealed class Logger
{
	private const string MessageTemplate = "{Logger}: {Message}";
	private readonly string area;
	private readonly string name;

	private Logger(string area, string name)
	{
		this.area = area;
		this.name = name;
	}

	/// <summary>
	/// Gets a logger.
	/// </summary>
	/// <param name="category">The category, used as the Avalonia log area.</param>
	/// <param name="type">The type whose messages are logged; its namespace qualifies <paramref name="name"/>.</param>
	/// <param name="name">The logger name.</param>
	/// <returns>The logger.</returns>
	public static Logger Get(LogCategories category, Type type, string name) => new(category.ToString(), $"{type.Namespace}.{name}");

	/// <summary>
	/// Begins a scope: verbose messages are logged when it begins and when it is disposed.
	/// </summary>
	/// <param name="scopeName">The scope name (the calling member).</param>
	/// <returns>The scope to dispose when it ends.</returns>
	public IDisposable BeginScope([CallerMemberName] string scopeName = "")
	{
		this.Log(LogEventLevel.Verbose, "Begin " + scopeName);
		return new Scope(this, scopeName);
	}

	/// <summary>
	/// Logs an error.
	/// </summary>
	/// <param name="exception">The exception.</param>
	/// <param name="message">The message.</param>
	public void LogError(Exception exception, string message) =>
		AvaloniaLogger.TryGet(LogEventLevel.Error, area)?.Log(null, MessageTemplate + " {Exception}", name, message, exception);

	/// <summary>
	/// Logs a warning.
	/// </summary>
	/// <param name="format">The composite format string of the message.</param>
	/// <param name="args">The objects to format.</param>
	public void LogWarning(string format, params object?[] args) =>
		this.Log(LogEventLevel.Warning, string.Format(CultureInfo.InvariantCulture, format, args));

	private void Log(LogEventLevel level, string message) => AvaloniaLogger.TryGet(level, area)?.Log(null, MessageTemplate, name, message);

	private sealed class Scope(Logger logger, string scopeName) : IDisposable
	{
		public void Dispose() => logger.Log(LogEventLevel.Verbose, "End " + scopeName);
	}
}
