/*
 * Exception family for message transformation. The base type covers failures while the transform
 * runs, and the two subclasses separate faults in the stylesheet from faults in the message body,
 * each carrying a parser line and position. Catching the base type handles all three.
 */
using System;

namespace Gallerel.Libraries.AspNetCore.Helpers;
public class TransformMessageException : Exception
{
    public TransformMessageException() { }

    public TransformMessageException(string message) : base(message) { }

    public TransformMessageException(string message, Exception inner) : base(message, inner) { }
}

public class TransformMessageStylesheetException : TransformMessageException
{
    /// <summary>
    /// Line and position stay 0 when the thrower has no parser location to copy.
    /// </summary>
    public int LineNumber { get; set; }
    public int LinePosition { get; set; }

    public TransformMessageStylesheetException() { }

    public TransformMessageStylesheetException(string message) : base(message) { }

    public TransformMessageStylesheetException(string message, Exception inner) : base(message, inner) { }
}

public class TransformMessageBodyException : TransformMessageException
{
    public int LineNumber { get; set; }
    public int LinePosition { get; set; }

    public TransformMessageBodyException() { }

    public TransformMessageBodyException(string message) : base(message) { }

    public TransformMessageBodyException(string message, Exception inner) : base(message, inner) { }
}
