/*
 * Exception that passes a message and inner exception straight to Exception.
 */
using System;

namespace Gallerel.Libraries.Core.Exceptions
{
    public class LogAPIException : Exception
    {
        public LogAPIException(string msg, Exception ex) : base(msg, ex)
        {
        }
    }
}
