using System;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Exception thrown when Mermaid C4 markup cannot be parsed into a C4ImportModel.
/// </summary>
public class C4MermaidParseException : Exception
{
    /// <summary>Line number (1-based) where the error occurred, if available.</summary>
    public int? LineNumber { get; }

    /// <summary>Column number (1-based) where the error occurred, if available.</summary>
    public int? ColumnNumber { get; }

    /// <summary>The offending token that caused the error, if available.</summary>
    public string OffendingToken { get; }

    /// <summary>
    /// Creates an exception with a simple message (e.g. empty input, invalid markup).
    /// </summary>
    public C4MermaidParseException(string message) : base(message)
    {
    }

    /// <summary>
    /// Creates an exception with location context (line, column, token).
    /// </summary>
    public C4MermaidParseException(string message, int lineNumber, int columnNumber, string offendingToken)
        : base(message)
    {
        // Set only by this constructor; the message-only and inner-exception constructors leave
        // line, column and token null, so callers must check for null before showing a location.
        LineNumber = lineNumber;
        ColumnNumber = columnNumber;
        OffendingToken = offendingToken;
    }

    /// <summary>
    /// Creates an exception wrapping an inner exception.
    /// </summary>
    public C4MermaidParseException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
