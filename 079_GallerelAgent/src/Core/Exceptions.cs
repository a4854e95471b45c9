/*
 * Two serializable exception types, one for failing to protect a value and one for failing to
 * unprotect it. Each has the usual constructors: empty, message only, message with inner
 * exception, and serialization. Every one of them forwards straight to Exception.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Agent.Core;

/// <summary>
/// The coverage exclusion keeps these pass-through constructors out of coverage reports.
/// </summary>
[ExcludeFromCodeCoverage]
[Serializable]
public class FailedToProtectException : Exception
{
    public FailedToProtectException()
    {
    }

    public FailedToProtectException(string message)
        : base(message)
    {
    }

    public FailedToProtectException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Runtime serialization calls this when rebuilding the exception, which is why it sits
    /// alongside [Serializable].
    /// </summary>
    protected FailedToProtectException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
    {
    }
}
/// <summary>
/// Same constructor set as FailedToProtectException, used for the reverse operation.
/// </summary>
[ExcludeFromCodeCoverage]
[Serializable]
public class FailedToUnprotectException : Exception
{
    public FailedToUnprotectException()
    {
    }

    public FailedToUnprotectException(string message)
        : base(message)
    {
    }

    public FailedToUnprotectException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected FailedToUnprotectException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
    {
    }
}
