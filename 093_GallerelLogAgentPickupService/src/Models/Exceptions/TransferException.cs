using System;

namespace Gallerel.LogAgent.PickupService.Models.Exceptions
{
    /// <summary>
    /// A log event could not be handed on to the Log API or the log database; the message names the event's id.
    /// </summary>
    public class TransferException : Exception
    {
        public TransferException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
