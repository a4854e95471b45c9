/*
 * Gives callers a distinct exception type to catch for failed LogEvent JSON parsing, and it can
 * keep the underlying exception as the inner cause.
 */
using System;

namespace Gallerel.LogApiCore.v1.Exceptions
{
    /// <summary>
    /// Exception thrown when LogEvent JSON parsing or deserialization fails.
    /// </summary>
    public class LogEventJsonException : Exception
    {
        public LogEventJsonException() { }

        public LogEventJsonException(string message) : base(message)
        {
        }

        public LogEventJsonException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
