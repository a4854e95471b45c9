namespace Gallerel.Libraries.Contracts.LogRestApi;

/// <summary>
/// Returned Event Receipt
/// </summary>
public class LogReceipt
{
    /// <summary>
    /// Gets or sets the event identifier.
    /// </summary>
    /// <value>The event identifier.</value>
    public Guid EventId { get; set; }

    /// <summary>
    /// Gets or sets the event number.
    /// </summary>
    /// <value>The event number.</value>
    public long EventNumber { get; set; }

    /// <summary>
    /// Gets or sets the status.
    /// </summary>
    /// <value>The status.</value>
    public LogReceiptStatus Status { get; set; }

    /// <summary>
    /// Gets or sets the error message.
    /// </summary>
    /// <value>The error message.</value>
    public string ErrorMessage { get; set; }
}
