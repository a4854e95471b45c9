using Microsoft.Extensions.Logging;
using Gallerel.Agent.FileFolder.Abstractions.Logging;
using System;

namespace Gallerel.Agent.FileFolder.Logging;

/// <summary>
/// A structured-logger decorator that wraps <see cref="ILogger{T}"/> so that every rendered message is passed through
/// <see cref="LogSanitizer.SanitizeForLogging"/> before being forwarded to the underlying sink. Use this type in place
/// of <see cref="ILogger{T}"/> wherever user-supplied input could flow into log messages.
/// </summary>
/// <typeparam name="T">The category type for the wrapped logger (e.g. the controller or service type).</typeparam>
public sealed class SanitizedLogger<T> : ISanitizedLogger<T>
{
    private readonly ILogger<T> _logger;

    public SanitizedLogger(ILogger<T> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Runs <paramref name="message"/> through <see cref="LogSanitizer.SanitizeForLogging"/>.
    /// </summary>
    private static string SanitizeRenderedMessage(string message) =>
        LogSanitizer.SanitizeForLogging(message, 0);

    /// <inheritdoc />
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull =>
        _logger.BeginScope(state);

    /// <inheritdoc />
    public bool IsEnabled(LogLevel logLevel) => _logger.IsEnabled(logLevel);

    /// <inheritdoc />
    public void Log<TState>(
        LogLevel logLevel,
        EventId eventId,
        TState state,
        Exception? exception,
        Func<TState, Exception?, string> formatter)
    {
        string rendered;
        try
        {
            rendered = formatter(state, exception) ?? string.Empty;
        }
        catch (Exception synthesisException)
        {
            // Fallback text prefers the state's own string, then the caller's exception message,
            // then empty, so a failed formatter still leaves a record.
            string fallbackRaw = state?.ToString() ?? exception?.Message ?? string.Empty;
            string fallbackSanitized = SanitizeRenderedMessage(fallbackRaw);
            // Logged at Error whatever the requested level, keeping the event id, with the
            // formatter's exception attached.
            _logger.Log(
                LogLevel.Error,
                eventId,
                fallbackSanitized,
                synthesisException,
                (s, e) => s?.ToString() ?? string.Empty);

            // Thrown only after the fallback entry is written.
            throw new SanitizedFormatException(
                "Log message formatter threw an exception; see InnerException for details.",
                synthesisException);
        }

        string sanitized = SanitizeRenderedMessage(rendered);

        // The sanitized string replaces the original state, so sinks receive only cleaned text and
        // no structured properties from TState; the formatter just returns it.
        _logger.Log(
            logLevel,
            eventId,
            sanitized,
            exception,
            (s, e) => s?.ToString() ?? string.Empty);
    }
}
