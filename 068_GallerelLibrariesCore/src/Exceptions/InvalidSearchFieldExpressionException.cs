/*
 * Exception that only forwards a message and an inner exception to Exception.
 */
namespace Gallerel.Libraries.Core.Exceptions
{
    public class InvalidSearchFieldExpressionException : Exception
    {
        public InvalidSearchFieldExpressionException(string msg, Exception ex) : base(msg, ex)
        {
        }
    }
}
