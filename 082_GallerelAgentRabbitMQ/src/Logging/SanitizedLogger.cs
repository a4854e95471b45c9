using Microsoft.Extensions.Logging;
using Gallerel.Agent.RabbitMQ.Abstractions.Logging;

namespace Gallerel.Agent.RabbitMQ.Logging;

/// <summary>
/// Provides a sanitized logging wrapper that ensures all rendered log entries are passed through LogSanitizer.SanitizeForLogging 
/// before being written by the underlying logger.
/// </summary>
public sealed class SanitizedLogger<T> : ISanitizedLogger<T>
{
    /// <summary>
    /// Wraps an existing logger and sanitizes the rendered message inside the Log method.
    /// </summary>
    private readonly ILogger<T> _logger;

    /// <summary>
    /// The wrapped logger is required; null fails at construction and not at the first log call.
    /// </summary>
    public SanitizedLogger(ILogger<T> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Begins a logical operation scope and returns an IDisposable that ends the scope when disposed.
    /// </summary>
    public IDisposable BeginScope<TState>(TState state)
    {
        // Scope state is passed through unsanitized.
        return _logger.BeginScope(state);
    }

    /// <summary>
    /// Determines whether logging is enabled for the specified log level.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel)
    {
        return _logger.IsEnabled(logLevel);
    }

    /// <summary>
    /// Writes a log entry with sanitized message content to prevent log injection attacks.
    /// </summary>
    /// <remarks>
    /// This method ensures that formatter execution and final rendered output are sanitized.
    /// If the formatter throws, a <see cref="SanitizedFormatException"/> is thrown and an error log is emitted with sanitized content.
    /// </remarks>
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
        // Execute formatter separately to handle formatter exceptions (log injection mitigation)
        string msgFull;
        // The formatter runs here, not inside the inner logger, so its failure can be caught and
        // reported separately.
        try
        {
            // A formatter returning null is treated as an empty message.
            msgFull = formatter(state, exception) ?? string.Empty;
        }
        catch (Exception fex)
        {
            // Sanitize intermediate representation used to report formatter failure
            var intermediate = SanitizeRenderedMessage(
                state?.ToString() ?? exception?.Message ?? string.Empty);

            // Log that formatting failed with sanitized content
            _logger.Log(LogLevel.Error, eventId, intermediate, fex, static (s, e) => s?.ToString() ?? string.Empty);

            // Surface the formatter failure as a distinct exception type
            throw new SanitizedFormatException("Log message formatter threw an exception; see InnerException for details.", fex);
        }

        // Sanitization is applied once, to the fully rendered text, so placeholder values and the
        // template are both stripped of newlines and encoded.
        var msgToLog = SanitizeRenderedMessage(msgFull);

        // IMPORTANT: Pass the sanitized string directly as the state.
        // This ensures the underlying ILogger does not re-render the formatter.
        _logger.Log(logLevel, eventId, msgToLog, exception, static (s, e) => s?.ToString() ?? string.Empty);
    }

    /// <summary>
    /// Sanitizes a rendered log message to prevent log injection attacks.
    /// Uses LogSanitizer to ensure a single canonical sanitization implementation.
    /// </summary>
    /// <remarks>
    /// LogSanitizer.SanitizeForLogging performs newline removal, HTML encoding, and optional truncation.
    /// </remarks>
    private static string SanitizeRenderedMessage(string message)
    {
        // No length limit is passed, so rendered messages are never truncated here.
        return LogSanitizer.SanitizeForLogging(message);
    }
}
