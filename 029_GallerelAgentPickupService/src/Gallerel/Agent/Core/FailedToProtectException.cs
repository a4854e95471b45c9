using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security.Cryptography;


namespace Gallerel.Agent.Core;

/// <summary>
/// Failed to Protect, Exception
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage]
public class FailedToProtectException : Exception
{
    /// <summary>
    /// Failed to Protect, Exception
    /// </summary>
    public FailedToProtectException() { }

    /// <summary>
    /// Failed to Protect, Exception
    /// </summary>
    /// <param name="message">Message</param>
    public FailedToProtectException(string message) : base(message) { }

    /// <summary>
    /// Failed to Protect, Exception
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="innerException">inner exception</param>
    public FailedToProtectException(string message, Exception innerException) : base(message, innerException) { }

    /// <summary>
    /// Failed to Protect, Exception
    /// </summary>
    /// <param name="info">info</param>
    /// <param name="context">context</param>
    protected FailedToProtectException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
