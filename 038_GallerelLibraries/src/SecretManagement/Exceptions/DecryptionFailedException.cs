/*
 * Exception for a failed decryption, carrying a message and, optionally, the exception that caused
 * it.
 */
namespace Gallerel.Libraries.SecretManagement.Exceptions;

public class DecryptionFailedException : Exception
{
    public DecryptionFailedException(string message)
        : base(message)
    {
    }

    public DecryptionFailedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
