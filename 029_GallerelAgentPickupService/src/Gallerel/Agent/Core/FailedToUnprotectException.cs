using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Gallerel.Agent.Core;

/// <summary>
/// Failed to Unprotect, Exception
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage]
public class FailedToUnprotectException : Exception
{
    /// <summary>
    /// Failed to Unprotect, Exception
    /// </summary>
    public FailedToUnprotectException() { }

    /// <summary>
    /// Failed to Unprotect, Exception
    /// </summary>
    /// <param name="message">Message</param>
    public FailedToUnprotectException(string message) : base(message) { }

    /// <summary>
    /// Failed to Unprotect, Exception
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="innerException">inner exception</param>
    public FailedToUnprotectException(string message, Exception innerException) : base(message, innerException) { }

    /// <summary>
    /// Failed to Unprotect, Exception
    /// </summary>
    /// <param name="info">info</param>
    /// <param name="context">context</param>
    protected FailedToUnprotectException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }

}
