namespace Gallerel.Libraries.Agent.Dtos.Logging;

/// <summary>
/// Represents the status code of the reciept.
/// </summary>
public enum LogReceiptStatusDto
{
    /// <summary>
    /// Ok
    /// </summary>
    Ok = 0,

    /// <summary>
    /// Error
    /// </summary>
    Error = 1
}
