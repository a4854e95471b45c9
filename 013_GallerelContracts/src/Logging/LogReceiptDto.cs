namespace Gallerel.Contracts.Logging
{
    /// <summary>
    /// Contains information about successful or unsuccessful log event.
    /// </summary>
    public class LogReceiptDto
    {
        /// <summary>
        /// Event Identifier.
        /// </summary>
        public Guid EventId { get; set; }

        /// <summary>
        /// Event Number.
        /// </summary>
        public long EventNumber { get; set; }

        /// <summary>
        /// Status of the receipt.
        /// </summary>
        public LogReceiptStatusDto Status { get; set; }

        /// <summary>
        /// Error detail for the receipt. Nothing shown here fills it when Status is Ok.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
