/*
 * An exception type that carries no data beyond Exception's own, with the usual empty, message,
 * and message-plus-inner-exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Gallerel.MonitoringAgent.WindowsServer
{
    [Serializable]
    public class PowerShellPasswordReentryRequiredException : Exception
    {
        public PowerShellPasswordReentryRequiredException()
        {
        }

        public PowerShellPasswordReentryRequiredException(string message) : base(message)
        {
        }

        public PowerShellPasswordReentryRequiredException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which the Serializable attribute needs when
        /// the exception is serialized.
        /// </summary>
        protected PowerShellPasswordReentryRequiredException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
