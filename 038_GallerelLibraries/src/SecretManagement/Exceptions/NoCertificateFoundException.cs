/*
 * Exception carrying only a message, raised when no certificate can be found.
 */
namespace Gallerel.Libraries.SecretManagement.Exceptions;

public class NoCertificateFoundException : Exception
{
    public NoCertificateFoundException(string message) : base(message)
    {
    }
}
