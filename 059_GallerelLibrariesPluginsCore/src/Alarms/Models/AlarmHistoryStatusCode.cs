namespace Gallerel.Libraries.Plugins.Core.Alarms.Models;

/// <summary>
/// Distribution status code
/// </summary>
public enum AlarmHistoryStatusCode
{
    /// <summary>
    /// Distribution completed successfully
    /// </summary>
    OK = 0,

    /// <summary>
    /// Warning events occured during distribution
    /// </summary>
    Warning = 1,

    /// <summary>
    /// Error occured during distribution
    /// </summary>
    Error = 2
}
