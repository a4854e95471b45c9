namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Exceptions
{
    using System;

    /// <summary>
    /// Implicit exception parent class for all ServiceBus bad request exceptions.
    /// </summary>
    public class ServiceBusBadRequestException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceBusBadRequestException"/> class.
        /// </summary>
        public ServiceBusBadRequestException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceBusBadRequestException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public ServiceBusBadRequestException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceBusBadRequestException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="e">The inner exception part.</param>
        public ServiceBusBadRequestException(string message, Exception e)
            : base(message, e)
        {
        }
    }
}
