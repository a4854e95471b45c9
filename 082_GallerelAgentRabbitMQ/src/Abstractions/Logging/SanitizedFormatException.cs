namespace Gallerel.Agent.RabbitMQ.Abstractions.Logging;

/// <summary>
/// Wraps an exception whose <see cref="System.Exception.Message"/> has been
/// trimmed of any substring that matched a Gallerel redaction pattern. Original exception identity
/// (type, hierarchy, stack trace) is preserved as the <see cref="Exception.InnerException"/>, so
/// telemetry exporters and crash-report UIs that inspect exception type still see the truth. Only
/// the rendered <c>Message</c> string is scrubbed.
/// </summary>
public sealed class SanitizedFormatException : Exception
{
    /// <summary>
    /// Creates a sanitized wrapper.
    /// </summary>
    /// <param name="message">Sanitized message that replaces the original.</param>
    /// <param name="innerException">Original exception (preserved for diagnostics).</param>
    public SanitizedFormatException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
