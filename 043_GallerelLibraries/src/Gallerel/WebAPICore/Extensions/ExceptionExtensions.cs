/*
 * Appends the message of every nested inner exception, from outermost to innermost, to a
 * caller-supplied message. The outer exception's own Message is not included.
 */
using System;

namespace Gallerel.WebAPICore.Extensions;

public static class ExceptionExtensions
{
    public static string GetInnerExceptionMessages(this Exception exception, string initialMessage)
    {
        return GetInnerException(initialMessage, exception);
    }

    private static string GetInnerException(string exceptionMessage, Exception exception)
    {
        var innerException = exception.InnerException;

        if (innerException != null)
        {
            // For example, initial "Failed" with inner "A" whose inner is "B" gives "Failed,
            // InnerException: 'A', InnerException: 'B'".
            exceptionMessage += $", InnerException: '{innerException.Message}'";

            exceptionMessage = GetInnerException(exceptionMessage, innerException);
        }

        return exceptionMessage;
    }
}
