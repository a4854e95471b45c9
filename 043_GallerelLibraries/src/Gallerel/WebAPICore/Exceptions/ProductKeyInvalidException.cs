/*
 * Exception type for an invalid product key, with the three standard constructors forwarding
 * message and inner exception.
 */
using System;

namespace Gallerel.WebAPICore.Exceptions;

public class ProductKeyInvalidException : Exception
{
    public ProductKeyInvalidException()
    {
    }

    public ProductKeyInvalidException(string message)
        : base(message)
    {
    }

    public ProductKeyInvalidException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
