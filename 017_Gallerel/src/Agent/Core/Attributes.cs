/*
 * Declares marker attributes for classes and properties, plus two serializable exception types for
 * failures to protect or unprotect values. None of the attributes keeps data on its instance.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Gallerel.Agent.Core;

/// Additional Parameters for Mustache Processing
[AttributeUsage(AttributeTargets.Class)]
public class AdditionalParametersAttribute : Attribute
{
    /// <summary>
    /// templateName is not stored, so it cannot be read back from an attribute instance.
    /// </summary>
    public AdditionalParametersAttribute(string templateName)
    {
    }
}

[AttributeUsage(AttributeTargets.Class)]
public class AgentSettingsAttribute : Attribute
{
}

/// <summary>
/// Allowed on properties only, unlike the two class-level markers above.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ProtectAttribute : Attribute
{
}

/// <summary>
/// Keeps the usual four exception constructors, including the serialization one.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage]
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
    /// The base Exception constructor restores the message and inner exception from the serialized
    /// data.
    /// </summary>
    protected FailedToProtectException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}

/// <summary>
/// Mirrors FailedToProtectException for the unprotect direction.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage]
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

    protected FailedToUnprotectException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
