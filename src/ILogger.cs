/// <summary>
/// Severity of a log message, from the most verbose to the most severe.
/// </summary>
public enum ErrorLevel
{
	debug,
	trace,
	info,
	warning,
	error,
	exception,
	fatal
}

/// <summary>
/// Base of the log backends (CommonLogger, SosLogger, SentryLogger, UnityLogger). Init runs once the
/// config is read; untitled messages default to debug level.
/// </summary>
abstract class ILogger
{
	public abstract void Init();

	public abstract void Send(string message);

	public abstract void Send(string message, ErrorLevel logPriority);

	public abstract void Send(string title, string message, ErrorLevel logPriority = ErrorLevel.debug);

	public abstract void AddExtra(string title, string value);

	public abstract void AddTag(string title, string value);
}
