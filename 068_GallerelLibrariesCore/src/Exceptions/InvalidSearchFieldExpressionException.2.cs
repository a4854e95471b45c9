/*
 * Exception that carries a caller-supplied message and keeps the underlying exception as inner.
 */
using System;

namespace Gallerel.Libraries.Core.Exceptions
{
    public class InvalidSearchFieldExpressionException : Exception
    {
        public InvalidSearchFieldExpressionException(string msg, Exception ex) : base(msg, ex)
        {
        }
    }
}
