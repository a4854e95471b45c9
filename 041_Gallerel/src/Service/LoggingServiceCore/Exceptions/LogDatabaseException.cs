/*
 * Exception for log database failures. It can carry the related LogDatabase through a settable
 * property that callers fill in.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Service.LoggingServiceCore.Exceptions;

public class LogDatabaseException : Exception {
    public LogDatabase LogDatabase { get; set; }

    public LogDatabaseException() { }

    public LogDatabaseException(string message) : base(message) { }

    public LogDatabaseException(string message, Exception inner) : base(message, inner) { }
}
