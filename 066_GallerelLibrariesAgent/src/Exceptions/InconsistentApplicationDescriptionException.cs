using System;

namespace Gallerel.Libraries.Agent.Exceptions
{
    /// <summary>
    /// Exception thrown when application descriptions within the agent are inconsistent or conflicting.
    /// </summary>
    public class InconsistentApplicationDescriptionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InconsistentApplicationDescriptionException"/> class with default message.
        /// </summary>
        public InconsistentApplicationDescriptionException()
            : base("Inconsistent application descriptions detected.")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InconsistentApplicationDescriptionException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public InconsistentApplicationDescriptionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InconsistentApplicationDescriptionException"/> class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public InconsistentApplicationDescriptionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
