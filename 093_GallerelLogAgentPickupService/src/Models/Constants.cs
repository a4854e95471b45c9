namespace Gallerel.LogAgent.PickupService.Models
{
    public static class Constants
    {
        /// <summary>
        /// Ends the name of a file or blob that could not be logged and stays beside the others; sources skip such names.
        /// </summary>
        public static readonly string PostfixForBackoutFile = "FailedLogEvent";

        /// <summary>
        /// Message property that tells why a message was moved to a dead letter queue.
        /// </summary>
        public static readonly string DeadLetterReasonProperty = "PickupService DLQ reason";
    }
}
