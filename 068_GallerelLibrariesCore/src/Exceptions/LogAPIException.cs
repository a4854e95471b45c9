/*
 * Exception that forwards a message and an inner exception unchanged.
 */
namespace Gallerel.Libraries.Core.Exceptions
{
    public class LogAPIException : Exception
    {
        public LogAPIException(string msg, Exception ex) : base(msg, ex)
        {

        }
    }
}
