namespace Gallerel.Libraries.Contracts.LogRestApi;

/// <summary>
/// Enumration of Log Receipt Status
/// </summary>
public enum LogReceiptStatus
{
    /// <summary>
    /// The ok status
    /// </summary>
    Ok,

    /// <summary>
    /// The error action
    /// </summary>
    Error
}
