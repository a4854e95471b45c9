using System;

namespace Gallerel.Agent.FileFolder.Abstractions.Logging;

/// <summary>
/// Thrown when a sanitized logger's <c>Log</c> formatter callback fails.
/// </summary>
public sealed class SanitizedFormatException : Exception
{
    /// <summary>
    /// The formatter's original exception travels as InnerException for the caller.
    /// </summary>
    public SanitizedFormatException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
