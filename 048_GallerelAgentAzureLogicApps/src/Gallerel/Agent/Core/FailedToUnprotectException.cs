/*
 * Defines a serializable exception with the four usual exception constructors, each passing its
 * arguments unchanged to the base Exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Gallerel.Agent.Core
{
    /// <summary>
    /// Exception when the Data Protection API fails to Unprotect (Decrypt).
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class FailedToUnprotectException : Exception
    {
        public FailedToUnprotectException()
        {
        }

        public FailedToUnprotectException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying cause reachable through InnerException.
        /// </summary>
        public FailedToUnprotectException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from SerializationInfo during formatter-based deserialization,
        /// which the Serializable attribute enables.
        /// </summary>
        protected FailedToUnprotectException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
