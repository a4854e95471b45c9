namespace Gallerel.Libraries.Contracts.LogRestApi;

/// <summary>
/// Log statuses the agents set in LogEvent.LogStatus (an int); the numbers are the Log API's.
/// </summary>
public enum LogEventStatus
{
    ExceptionCaught = -2
}
